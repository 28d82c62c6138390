using System.Windows.Controls;

namespace App.Controls
{
    /// <summary>
    /// Interaction logic for ReadinessCheckView.xaml
    /// </summary>
    public sealed partial class ReadinessCheckView : UserControl
    {
        public ReadinessCheckView()
        {
            InitializeComponent();
        }
    }
}
