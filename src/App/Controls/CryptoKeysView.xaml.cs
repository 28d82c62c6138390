using System.Windows.Controls;

namespace App.Controls
{
    /// <summary>
    /// Interaction logic for CryptoKeysView.xaml
    /// </summary>
    public sealed partial class CryptoKeysView : UserControl
    {
        public CryptoKeysView()
        {
            InitializeComponent();
        }
    }
}
