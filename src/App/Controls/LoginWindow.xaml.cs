using System;
using System.Windows;

namespace App.Controls
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public sealed partial class LoginWindow : Window
    {
        public LoginWindow()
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
