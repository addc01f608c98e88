// Stand-in for the cloud's client-release service: the release list the update check reads, kept in
// memory and filled by a test's own POST, and the endpoint record that tells clients their base URL.
using System.Text.Json;

namespace CloudStandIn;

internal static class UpdateEndpoints
{
    public static void Map(WebApplication app)
    {
        var releases = new List<JsonElement>();
        app.MapGet("/api/client/releases", () =>
        {
            lock (releases) return Results.Json(releases.ToArray());
        });
        app.MapPost("/api/client/releases", (JsonElement release) =>
        {
            lock (releases) releases.Add(release.Clone());
            return Results.NoContent();
        });
        app.MapGet("/api/client/endpoint", (HttpRequest request) =>
            Results.Json(new { baseUrl = $"{request.Scheme}://{request.Host}{request.PathBase}/" }));
    }
}
