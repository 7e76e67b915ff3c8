using Galvetro.Api;
using Galvetro.Api.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

// Every host binds the fixed port 5200, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galvetro.Api.Tests;

/// <summary>The shape of AlarmStatusUpdate that the desktop's TrayManager reads.</summary>
public record AlarmStatusUpdate(int OverdueCount, int DueSoonCount, int OkCount);

/// <summary>
/// The app as Program.Main builds it, with its data folder in a fresh temporary folder.
/// </summary>
public sealed class ApiHost : IAsyncDisposable
{
    public const string BaseUrl = "http://localhost:5200";

    private readonly string _configHome;

    public WebApplication App { get; }
    public HttpClient Client { get; } = new() { BaseAddress = new Uri(BaseUrl) };
    public string DataDir => Path.Combine(_configHome, "Galvetro");

    private ApiHost(string configHome, WebApplication app)
    {
        _configHome = configHome;
        App = app;
    }

    public static async Task<ApiHost> StartAsync(params string[] args)
    {
        var configHome = Path.Combine(Path.GetTempPath(), "galvetro-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(configHome);
        // ApplicationData resolves to XDG_CONFIG_HOME on Linux.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
        var app = ApiBootstrap.CreateApp(args.Append("--Logging:LogLevel:Default=Warning").ToArray());
        await app.StartAsync();
        return new ApiHost(configHome, app);
    }

    public AlarmLogDbContext NewDb() =>
        App.Services.CreateScope().ServiceProvider.GetRequiredService<AlarmLogDbContext>();

    public static async Task<HubConnection> ConnectHubAsync()
    {
        var hub = new HubConnectionBuilder().WithUrl(BaseUrl + "/hubs/alarm").Build();
        await hub.StartAsync();
        return hub;
    }

    /// <summary>
    /// The first AlarmStatusUpdate with data; the empty one from the checker's run at start may
    /// still be in flight when a test connects.
    /// </summary>
    public static Task<AlarmStatusUpdate> NextStatusUpdate(HubConnection hub)
    {
        var update = new TaskCompletionSource<AlarmStatusUpdate>();
        hub.On<AlarmStatusUpdate>("AlarmStatusUpdate", s =>
        {
            if (s != new AlarmStatusUpdate(0, 0, 0)) update.TrySetResult(s);
        });
        return update.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    public async ValueTask DisposeAsync()
    {
        Client.Dispose();
        await App.StopAsync();
        await App.DisposeAsync();
        SqliteConnection.ClearAllPools();
        Directory.Delete(_configHome, recursive: true);
    }
}
