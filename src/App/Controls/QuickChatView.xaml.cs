using System.Windows.Controls;

namespace App.Controls
{
    /// <summary>
    /// Interaction logic for QuickChatView.xaml
    /// </summary>
    public sealed partial class QuickChatView : UserControl
    {
        public QuickChatView()
        {
            InitializeComponent();
        }
    }
}
