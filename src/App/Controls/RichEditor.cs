using System.Windows.Controls;

namespace App.Controls
{
    public sealed class RichEditor : RichTextBox
    {
        public RichEditor()
        {
        }
    }
}
