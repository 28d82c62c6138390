using System.Windows.Controls;

namespace App.Controls
{
    public sealed class BindableRichTextBox : RichTextBox
    {
        public BindableRichTextBox()
        {
        }
    }
}
