namespace App.Controls
{
    /// <summary>
    /// Interaction logic for InviteContactView.xaml
    /// </summary>
    public sealed partial class EmptyView
    {
        public EmptyView()
        {
            InitializeComponent();
        }
    }
}
