// Stand-in for the cloud's action library packs (action-library-packs): each pack is a zip of blank
// pose images in one folder named for the pack. Only signed-in sessions of the account stand-in are served.
using System.IO.Compression;

namespace CloudStandIn;

internal static class ActionLibraryEndpoints
{
    private static readonly Dictionary<string, string> Folders = new() { ["female"] = "女装", ["male"] = "男装" };

    public static void Map(WebApplication app)
    {
        var book = AccountBook.Of(app);
        app.MapGet("/action-library-packs/{packId}", (HttpRequest request, string packId) =>
        {
            if (book.Principal(request) is null) return AccountEndpoints.Fail(401, "请先登录。");
            if (!Folders.TryGetValue(packId, out var folder)) return AccountEndpoints.Fail(404, "没有这个动作库。");
            using var zipBytes = new MemoryStream();
            using (var zip = new ZipArchive(zipBytes, ZipArchiveMode.Create, true))
                for (var pose = 1; pose <= 3; pose++)
                {
                    using var entry = zip.CreateEntry($"{folder}/{packId}-{pose}.png").Open();
                    entry.Write(GarmentEndpoints.BlankPng(600, 800));
                }
            return Results.Bytes(zipBytes.ToArray(), "application/zip");
        });
    }
}
