namespace App.Controls
{
    /// <summary>
    /// Interaction logic for EmptyView.xaml
    /// </summary>
    public sealed partial class EmptyView
    {
        public EmptyView()
        {
            InitializeComponent();
        }
    }
}
