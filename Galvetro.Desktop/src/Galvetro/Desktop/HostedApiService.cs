/*
 * Hosts the ApiBootstrap web app in-process: it starts with no arguments, and later stops and is
 * disposed only if it was started.
 */
using Microsoft.AspNetCore.Builder;
using Galvetro.Api;

namespace Galvetro.Desktop;

public class HostedApiService
{
    private WebApplication? _app;

    public async Task StartAsync()
    {
        _app = ApiBootstrap.CreateApp(Array.Empty<string>());
        await _app.StartAsync();
    }

    public async Task StopAsync()
    {
        if (_app is not null)
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}
