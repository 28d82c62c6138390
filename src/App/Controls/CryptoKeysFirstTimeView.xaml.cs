using System.Windows.Controls;

namespace App.Controls
{
    /// <summary>
    /// Interaction logic for CryptoKeysFirstTimeView.xaml
    /// </summary>
    public sealed partial class CryptoKeysFirstTimeView : UserControl
    {
        public CryptoKeysFirstTimeView()
        {
            InitializeComponent();
        }
    }
}
