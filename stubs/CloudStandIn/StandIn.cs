// Stand-in for the app's cloud backend: an in-memory ASP.NET Core minimal API with only the
// endpoints that the core's cloud clients call, one file per domain (<Domain>Endpoints.cs).
using System.Net;
using System.Net.Sockets;

namespace CloudStandIn;

public sealed class StandIn : IAsyncDisposable
{
    private readonly WebApplication _app;

    private StandIn(WebApplication app, string baseUrl)
    {
        _app = app;
        BaseUrl = baseUrl;
    }

    /// <summary>The stand-in's address, such as http://127.0.0.1:18444/.</summary>
    public string BaseUrl { get; }

    public StandInState State => _app.Services.GetRequiredService<StandInState>();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateSlimBuilder(args);
        builder.Logging.ClearProviders();
        builder.Services.AddSingleton<StandInState>();
        var app = builder.Build();
        Endpoints.Map(app);
        return app;
    }

    /// <summary>Starts the stand-in in this process on a free loopback port.</summary>
    public static async Task<StandIn> StartAsync()
    {
        var url = "http://127.0.0.1:" + FreePort();
        var app = Build(["--urls", url]);
        await app.StartAsync();
        return new StandIn(app, url + "/");
    }

    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
