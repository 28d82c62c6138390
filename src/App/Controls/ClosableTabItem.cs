/*
 * A tab item whose template close button raises a bubbling CloseTab routed event, so a handler on
 * any ancestor element can react to the close request.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace App.Controls
{
    public sealed class ClosableTabItem : TabItem
    {
        public static readonly RoutedEvent CloseTabEvent;

        static ClosableTabItem()
        {
            CloseTabEvent = EventManager.RegisterRoutedEvent(EncryptedStrings.GetString(844943077), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ClosableTabItem));
            // WPF then looks up a style keyed on ClosableTabItem instead of TabItem's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ClosableTabItem), new FrameworkPropertyMetadata(typeof(ClosableTabItem)));
        }

        public event RoutedEventHandler CloseTab
        {
            add { AddHandler(CloseTabEvent, value); }
            remove { RemoveHandler(CloseTabEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The background is reset every time the template is applied, which replaces any value
            // set earlier.
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(EncryptedStrings.GetString(844943082)));
            Button closeButton = GetTemplateChild(EncryptedStrings.GetString(844943071)) as Button;
            // If the template has no button of that name, this tab never raises CloseTab.
            if (closeButton != null)
            {
                closeButton.Click += (sender, args) => RaiseEvent(new RoutedEventArgs(CloseTabEvent, this));
            }
        }
    }
}
