using System.Windows.Controls;

namespace App.Controls
{
    /// <summary>
    /// Interaction logic for CryptoKeysDistributionView.xaml
    /// </summary>
    public sealed partial class CryptoKeysDistributionView : UserControl
    {
        public CryptoKeysDistributionView()
        {
            InitializeComponent();
        }
    }
}
