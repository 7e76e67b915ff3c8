/*
 * Builds the web application: a listener on local port 5200, a SQLite database in the user's
 * application data folder, controllers with JSON options, SignalR, an HTTP client factory, the
 * deadline background service and a CORS policy for localhost origins. After building, it applies
 * pending migrations. It then maps middleware and endpoints. When the browser bundle folder
 * exists, any unmatched route is served its index.html. The caller runs the returned app.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Net.Http.Headers;
using Galvetro.Api.Data;
using Galvetro.Api.Hubs;
using Galvetro.Api.Services;
using System.Text.Json.Serialization;

namespace Galvetro.Api;

public static class ApiBootstrap
{
    public static WebApplication CreateApp(string[] args)
    {
        // Static files and the single-page fallback both come from this folder under the
        // executable's directory, so it is set as the web root when the builder is created.
        var browserRoot = Path.Combine(AppContext.BaseDirectory, "wwwroot", "browser");
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            WebRootPath = browserRoot
        });

        builder.WebHost.UseUrls("http://localhost:5200");

        var appDataDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
            "Galvetro"
        );
        // CreateDirectory does nothing when the folder already exists, so it is safe on every
        // start, and SQLite needs the folder before it can create the database file.
        Directory.CreateDirectory(appDataDir);
        var dbPath = Path.Combine(appDataDir, "alarm-log.db");

        builder.Services.AddDbContext<AlarmLogDbContext>(opt =>
            opt.UseSqlite($"Data Source={dbPath}"));

        builder.Services.AddControllers()
            .AddApplicationPart(typeof(ApiBootstrap).Assembly)
            .AddJsonOptions(o =>
        {
            // Writes null where a reference would loop back, for example entry to type to its
            // entries to the same entry, so entities loaded with navigations in both directions
            // still serialize.
            o.JsonSerializerOptions.ReferenceHandler = ReferenceHandler.IgnoreCycles;
            // Enums are written and read as their names instead of numbers.
            o.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
        });

        builder.Services.AddSignalR();

        builder.Services.AddHttpClient();

        builder.Services.AddHostedService<DeadlineCheckerService>();

        builder.Services.AddCors(options =>
        {
            options.AddPolicy("AllowLocal", policy =>
            {
                policy.SetIsOriginAllowed(origin => Uri.TryCreate(origin, UriKind.Absolute, out var uri) && uri.Host == "localhost")
                      .AllowAnyHeader()
                      .AllowAnyMethod()
                      .AllowCredentials(); // Required for SignalR
            });
        });

        var app = builder.Build();

        // Ensure database is created and migrations are applied
        using (var scope = app.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AlarmLogDbContext>();
            db.Database.Migrate();
        }

        // CORS is added before endpoints are mapped so controller and hub negotiation responses
        // carry the headers.
        app.UseCors("AllowLocal");
        app.UseStaticFiles();
        app.MapControllers();
        app.MapHub<AlarmHub>("/hubs/alarm");

        if (Directory.Exists(browserRoot)) {
            var indexPath = Path.Combine(browserRoot, "index.html");
            // The fallback only matches paths no other endpoint matched. The file is read on each
            // request, so a replaced index.html is served without a restart.
            app.MapFallback(() => Microsoft.AspNetCore.Http.Results.File(File.ReadAllBytes(indexPath), "text/html; charset=utf-8"));
        }

        return app;
    }
}
