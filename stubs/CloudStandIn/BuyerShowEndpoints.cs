// Stand-in for the cloud's buyer-show packs: published photo batches (buyer-show-photo-batches) and
// template packs (buyer-show-template-packs). An account publishes a pack's zip as a new version and
// switches it public or off, a subaccount for its main account (the app decides which subaccount may);
// a signed-in caller lists and downloads the enabled packs that are public or its own main account's
// (a private template pack reaches subaccounts only with include_children). Packs are kept in memory
// for the run.
using System.IO.Compression;
using System.Text.Json.Nodes;
using static CloudStandIn.AccountEndpoints;

namespace CloudStandIn;

internal static class BuyerShowEndpoints
{
    private sealed class Pack
    {
        public required string Id { get; init; }
        public required AccountBook.Account Owner { get; init; }
        public string Name { get; set; } = "";
        public bool Public { get; set; }
        public bool Enabled { get; set; } = true;
        public bool IncludeChildren { get; set; }
        public JsonObject Manifest { get; set; } = [];
        public Dictionary<int, byte[]> Versions { get; } = [];
        public int Version => Versions.Keys.Max();
    }

    private sealed record Change(bool? Public, bool? Enabled);

    public static void Map(WebApplication app)
    {
        var book = AccountBook.Of(app);
        MapPacks(app, book, "/buyer-show-photo-batches", "photo-batch.json", (pack, manifest) => new
        {
            packId = pack.Id, name = pack.Name, version = pack.Version, @public = pack.Public,
            autoStyle = manifest["autoStyle"]?.GetValue<bool>() ?? false,
            actionMode = manifest["actionMode"]?.GetValue<string>() ?? "keep",
            sortOrder = manifest["sortOrder"]?.GetValue<int>() ?? 0,
        });
        MapPacks(app, book, "/buyer-show-template-packs", "template.json", (pack, _) => new
        {
            packId = pack.Id, name = pack.Name, version = pack.Version, @public = pack.Public, includeChildren = pack.IncludeChildren,
        });
    }

    private static void MapPacks(WebApplication app, AccountBook book, string root, string manifestName, Func<Pack, JsonObject, object> listed)
    {
        var packs = new List<Pack>();
        IEnumerable<Pack> Visible(AccountBook.Who who) => packs
            .Where(pack => pack.Enabled && (pack.Public || pack.Owner == who.Account && (who.Sub is null || pack.IncludeChildren)))
            .OrderBy(pack => pack.Manifest["sortOrder"]?.GetValue<int>() ?? 0).ThenBy(pack => pack.Id, StringComparer.Ordinal);

        app.MapGet(root, (HttpRequest request, int? limit, int? offset) => book.Locked(() =>
        {
            if (book.Principal(request) is not { } who) return Fail(401, "请先登录。");
            var visible = Visible(who).Select(pack => listed(pack, pack.Manifest)).ToList();
            return limit is null
                ? Results.Json(visible)
                : Results.Json(new { items = visible.Skip(offset ?? 0).Take(limit.Value), total = visible.Count });
        }));
        app.MapPost(root, async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var file = form.Files["file"];
            byte[] zip;
            await using (var stream = new MemoryStream())
            {
                if (file is not null) await file.CopyToAsync(stream);
                zip = stream.ToArray();
            }
            return book.Locked(() =>
            {
                if (book.Principal(request) is not { } who) return Fail(401, "请先登录。");
                var id = form["pack_id"].ToString();
                if (id.Length == 0 || zip.Length == 0) return Fail(400, "缺少 pack_id 或文件。");
                JsonObject manifest;
                try
                {
                    using var archive = new ZipArchive(new MemoryStream(zip));
                    using var entry = (archive.GetEntry(manifestName) ?? throw new InvalidDataException()).Open();
                    manifest = JsonNode.Parse(entry) as JsonObject ?? throw new InvalidDataException();
                }
                catch (Exception ex) when (ex is InvalidDataException or System.Text.Json.JsonException)
                {
                    return Fail(400, $"包里缺少可读的 {manifestName}。");
                }
                var pack = packs.FirstOrDefault(p => p.Id == id);
                if (pack is not null && pack.Owner != who.Account) return Fail(403, "这个包属于别的账号。");
                var current = pack?.Version ?? 0;
                var version = int.TryParse(form["version"], out var asked) ? asked : current + 1;
                if (version <= current) return Fail(409, $"版本 {version} 不比已发布的 v{current} 新。");
                if (pack is null) packs.Add(pack = new Pack { Id = id, Owner = who.Account });
                pack.Name = form["name"].ToString();
                pack.Public = form["public"] == "true";
                pack.Enabled = form["enabled"] != "false";
                pack.IncludeChildren = form["include_children"] == "true";
                pack.Manifest = manifest;
                pack.Versions[version] = zip;
                return Results.Json(new { packId = id, version });
            });
        });
        app.MapMethods(root + "/{id}", ["PATCH"], (HttpRequest request, string id, Change change) => book.Locked(() =>
        {
            if (book.Principal(request) is not { } who) return Fail(401, "请先登录。");
            if (packs.FirstOrDefault(p => p.Id == id && p.Owner == who.Account) is not { } pack) return Fail(404, "没有这个包。");
            pack.Public = change.Public ?? pack.Public;
            pack.Enabled = change.Enabled ?? pack.Enabled;
            return Results.NoContent();
        }));
        app.MapGet(root + "/{id}/download", (HttpRequest request, string id, int? version) => book.Locked(() =>
        {
            if (book.Principal(request) is not { } who) return Fail(401, "请先登录。");
            return Visible(who).FirstOrDefault(p => p.Id == id) is { } pack && pack.Versions.TryGetValue(version ?? pack.Version, out var zip)
                ? Results.File(zip, "application/zip") : Fail(404, "没有这个包。");
        }));
    }
}
