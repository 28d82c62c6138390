/*
 * Code-behind for a WPF window that only loads its markup.
 */
using System.Windows;

namespace App.Controls
{
    public sealed partial class LocalLicManagerWindow : Window
    {
        public LocalLicManagerWindow()
        {
            InitializeComponent();
        }
    }
}
