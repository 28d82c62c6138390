/*
 * A note editor panel whose text-changed handler keeps the end of the edited text visible.
 */
using System.Windows.Controls;


namespace App.Controls
{
    /// <summary>
    /// Interaction logic for NoteEditorPanel.xaml
    /// </summary>
    public sealed partial class NoteEditorPanel
    {
        public NoteEditorPanel()
        {
            InitializeComponent();
        }

        #region Callback Handlers

        /// <summary>
        /// After every change the box scrolls to its final line and moves the caret after the last
        /// character; the guard skips senders that are not TextBoxes and boxes with no computed
        /// lines.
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

        #endregion

    }
}
