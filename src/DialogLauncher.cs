internal sealed class DialogLauncher : IFlagProvider
{
    public DialogLauncher()
    {
    }

    bool? IFlagProvider.GetFlag()
    {
        App.Controls.KeyEntryWindow window = new App.Controls.KeyEntryWindow();
        return window.ShowDialog();
    }
}
