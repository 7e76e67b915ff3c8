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
        // Waits for the API to stop before Main ends; Task.Run keeps its continuations off the UI
        // thread, which is blocked here.
        Application.ApplicationExit += (_, _) => Task.Run(apiService.StopAsync).GetAwaiter().GetResult();
        Application.Run();
    }
}
