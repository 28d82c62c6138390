/*
 * A profile editor panel that keeps each wired text box scrolled to its latest text.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Controls
{
    /// <summary>
    /// Interaction logic for ProfileEditorPanel.xaml
    /// </summary>
    public sealed partial class ProfileEditorPanel
    {
        public ProfileEditorPanel()
        {
            InitializeComponent();
        }
        
        
        /// <summary>
        /// Moves the view to the last line and the caret to the end of the text, and only for a
        /// TextBox that already reports at least one line.
        /// </summary>
        private void textChangedHandler(object sender, TextChangedEventArgs e)
        {
            var textbox = sender as TextBox;
            if (textbox != null && textbox.LineCount > 0)
            {
                textbox.ScrollToLine(textbox.LineCount - 1);
                textbox.CaretIndex = textbox.Text.Length;
            }
        }
    }
}
