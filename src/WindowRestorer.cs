using System.Windows;

/// <summary>
/// Brings the application's minimized main window back
/// </summary>
public sealed class WindowRestorer
{
    private readonly Application app;

    public WindowRestorer(Application app)
    {
        this.app = app;
    }

    public void Restore()
    {
        Window window = app.MainWindow;
        window.WindowState = WindowState.Normal;
        window.Activate();
    }
}
