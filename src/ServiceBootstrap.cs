/// <summary>
/// Registers the services the view models look up
/// </summary>
internal static class ServiceBootstrap
{
    public static void RegisterServices()
    {
        ServiceLocator.Instance.Register<IRecordProvider>(new ReportLayoutFactory());
        ServiceLocator.Instance.Register<IMessageDialog>(new MessageBoxService());
        ServiceLocator.Instance.Register<IFlagProvider>(new DialogLauncher());
    }
}
