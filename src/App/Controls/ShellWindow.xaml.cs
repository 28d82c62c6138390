using System;
using System.Windows;

namespace App.Controls
{
    /// <summary>
    /// Interaction logic for ShellWindow.xaml
    /// </summary>
    public sealed partial class ShellWindow : Window
    {
        public ShellWindow()
        {
            InitializeComponent();
        }

        private void OnCloseTab(object sender, RoutedEventArgs e)
        {
            ClosableTabItem tab = (ClosableTabItem)e.OriginalSource;
            ((MainViewModel)DataContext).CloseWorkspace((ViewModelBase)tab.DataContext);
        }

        private void OnClosed(object sender, EventArgs e)
        {
            ((IDisposable)DataContext).Dispose();
        }
    }
}
