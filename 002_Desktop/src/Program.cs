using Galvetro.Desktop;

internal class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        var apiService = new HostedApiService();
        // Started synchronously so the API is listening before the window and hub connect to it.
        apiService.StartAsync().GetAwaiter().GetResult();

        using var tray = new TrayManager();
        Application.ApplicationExit += async (_, _) => { await apiService.StopAsync(); };
        Application.Run();
    }
}
