namespace DALTEDOR.Desktop.PrivateMessenger.ViewModel
{
    /// <summary>
    /// View model whose constructor fixes its display name.
    /// </summary>
    public class LoginAdmin : ViewModelBase
    {
        public LoginAdmin()
            : base()
        {
            // Runs after the base constructor, so it replaces any display name set there.
            base.DisplayName = "Administration";
        }

        public void Init()
        {

        }
    }
}
