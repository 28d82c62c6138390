using System.Windows.Controls;

namespace App.Controls
{
    /// <summary>
    /// Interaction logic for ResolverAdminView.xaml
    /// </summary>
    public sealed partial class ResolverAdminView : UserControl
    {
        public ResolverAdminView()
        {
            InitializeComponent();
        }
    }
}
