// Stand-in for the cloud's list of the outfit boards generated for a style (api/style-library/…
// generated-outfits): a style's boards are the look boards archived in the caller's garment library
// under looks made from that style, read through this host's own garment API with the caller's token;
// their thumbnails and originals are the archived board files.
using System.Net.Http.Headers;
using System.Text.Json.Nodes;

namespace CloudStandIn;

internal static class OutfitEndpoints
{
    private static readonly HttpClient Http = new();

    public static void Map(WebApplication app)
    {
        app.MapGet("/api/style-library/styles/{styleId}/generated-outfits", async (HttpRequest request, string styleId) =>
        {
            var outfits = new List<JsonObject>();
            foreach (var garment in (await ReadAsync(request, "api/v3/garments"))?["items"]?.AsArray() ?? [])
            {
                var id = S(garment, "garment_id");
                var records = (await ReadAsync(request, $"api/v3/garments/{Uri.EscapeDataString(id)}/records"))?["items"]?.AsArray() ?? [];
                var looks = records.Where(r => S(r, "kind") == "LOOK" && S(r, "style_id") == styleId).Select(r => S(r, "record_id")).ToHashSet();
                outfits.AddRange(records.Where(r => S(r, "kind") == "ASSET" && S(r, "asset_type") == "LOOK_BOARD" && looks.Contains(S(r, "parent_id")))
                    .Select(r => new JsonObject
                    {
                        ["garment_id"] = id, ["garment_name"] = S(garment, "name"), ["asset_id"] = S(r, "record_id"),
                        ["look_id"] = S(r, "parent_id"), ["created_at"] = (long.TryParse(S(r, "created_at_ms"), out var ms) ? ms : 0) / 1000,
                    }));
            }
            var offset = int.TryParse(request.Query["offset"], out var start) ? start : 0;
            var limit = int.TryParse(request.Query["limit"], out var size) ? size : 20;
            var page = outfits.OrderByDescending(o => (long)o["created_at"]!).Skip(offset).Take(limit).ToArray();
            return Results.Json(new JsonObject
            {
                ["items"] = new JsonArray(page), ["next_offset"] = offset + page.Length, ["total"] = outfits.Count,
            });
        });
        app.MapGet("/api/style-library/generated-outfits/{garment}/{asset}/{kind}", async (HttpRequest request, string garment, string asset, string kind) =>
        {
            using var call = Call(request, $"api/v3/garments/{Uri.EscapeDataString(garment)}/records/{Uri.EscapeDataString(asset)}/content");
            using var response = await Http.SendAsync(call);
            return response.IsSuccessStatusCode && kind is "thumbnail" or "original"
                ? Results.Bytes(await response.Content.ReadAsByteArrayAsync(), response.Content.Headers.ContentType?.ToString() ?? "image/jpeg")
                : Results.Json(new { message = "搭配图不存在。" }, statusCode: 404);
        });
    }

    private static HttpRequestMessage Call(HttpRequest request, string path)
    {
        var call = new HttpRequestMessage(HttpMethod.Get, $"{request.Scheme}://{request.Host}/{path}");
        if (request.Headers.Authorization.Count > 0) call.Headers.Authorization = AuthenticationHeaderValue.Parse(request.Headers.Authorization.ToString());
        return call;
    }

    private static async Task<JsonNode?> ReadAsync(HttpRequest request, string path)
    {
        using var call = Call(request, path);
        using var response = await Http.SendAsync(call);
        return response.IsSuccessStatusCode ? JsonNode.Parse(await response.Content.ReadAsStringAsync()) : null;
    }

    private static string S(JsonNode? node, string key) => node?[key] is JsonValue value ? value.ToString() : "";
}
