/*
 * Builds the configured app and runs it until shutdown.
 */
using Galvetro.Api;

static class Program
{
    static void Main(string[] args)
    {
        var app = ApiBootstrap.CreateApp(args);
        app.Run();
    }
}
