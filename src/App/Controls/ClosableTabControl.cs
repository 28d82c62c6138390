using System.Windows;
using System.Windows.Controls;

namespace App.Controls
{
    /// <summary>
    /// TabControl whose generated tabs are ClosableTabItems
    /// </summary>
    public sealed class ClosableTabControl : TabControl
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ClosableTabItem();
        }
    }
}
