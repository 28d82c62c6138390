/*
 * Code-behind for a WPF user control. The constructor loads its markup, and a text-changed handler
 * scrolls the log text box to its last line and puts the caret after the text.
 */
using System.Windows.Controls;

namespace App.Controls
{
    public sealed partial class ActivationAdminView : UserControl
    {
        public ActivationAdminView()
        {
            InitializeComponent();
        }

        //! keeps the last line of the log visible
        private void LogTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null && textBox.LineCount > 0)
            {
                textBox.ScrollToLine(textBox.LineCount - 1);
                textBox.CaretIndex = textBox.Text.Length;
            }
        }
    }
}
