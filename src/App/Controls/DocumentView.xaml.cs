/*
 * A user control exposing a string Document dependency property, so that XAML can set or bind the
 * document text.
 */
namespace App.Controls
{
    /// <summary>
    /// Interaction logic for DocumentView.xaml
    /// </summary>
    public sealed partial class DocumentView
    {
        public DocumentView()
        {
            InitializeComponent();
        }

        private static readonly System.Windows.DependencyProperty DocumentProperty =
            System.Windows.DependencyProperty.Register(EncryptedStrings.GetString(844929111), typeof(string), typeof(DocumentView));
        
        public string Document
        {
            // The wrapper only forwards to the dependency property store, so bindings and this
            // property share one value.
            get { return (string)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }
    }
}
