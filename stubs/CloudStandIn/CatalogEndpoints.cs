// Stand-in for the cloud's supplier import, outfit catalog and group-style endpoints (api/v3): the AI
// classification of a supplier's pictures (built from the file names and the request), the outfit
// catalog's styles and products by group, a group's style boards and their trash, and group-style
// batches that apply one board's style to a product group. Data lives in the garment library of
// GarmentEndpoints (same signed-in sessions). A batch's queued items are finished when the batch is
// read: each item whose product is still there, not archived, with its photos, gets a board; the
// others fail and can be retried. A batch takes 50 a queued row from the balance, a retry 50 a row again,
// refused when it is short.
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace CloudStandIn;

internal static class CatalogEndpoints
{
    private static readonly ConditionalWeakTable<GarmentEndpoints.Account, List<JsonObject>> Batches = new();
    private static readonly string[] ColorNames = ["白色", "黑色", "灰色", "米色", "红色", "粉色", "蓝色", "绿色", "黄色", "紫色", "棕色"];

    private static string S(JsonNode? node, string name) => node?[name]?.ToString() ?? "";
    private static bool B(JsonNode? node, string name) => node?[name] is JsonValue v && v.TryGetValue<bool>(out var b) && b;
    private static string[] A(JsonNode? node, string name) => node?[name] is JsonArray array ? [.. array.Select(x => x?.ToString() ?? "")] : [];
    private static JsonArray Arr(IEnumerable<string> values) => new([.. values.Select(v => (JsonNode?)JsonValue.Create(v))]);
    private static IResult Json(JsonNode node) => Results.Content(node.ToJsonString(), "application/json");
    private static IResult Items(IEnumerable<JsonNode> items) => Json(new JsonObject { ["items"] = new JsonArray([.. items.Select(i => i.DeepClone())]) });
    private static IResult NotFound(string what) => Results.Json(new { message = what + "不存在。" }, statusCode: 404);
    private static IResult Conflict(string message) => Results.Json(new { message }, statusCode: 409);
    private static async Task<JsonNode?> Body(HttpRequest request) => request.ContentLength is 0 ? null : await JsonNode.ParseAsync(request.Body);
    private static bool Has(string text, params string[] words) => words.Any(text.Contains);
    private static string Fingerprint(IEnumerable<string> parts) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("\n", parts)))).ToLowerInvariant();

    public static void Map(WebApplication app)
    {
        var api = app.MapGroup("/api/v3");
        MapSupplierImport(api);
        MapCatalog(api);
        MapGroupStyle(api);
    }

    // Supplier import: what each picture is, read from its name; the style's facts from its names.

    private static void MapSupplierImport(RouteGroupBuilder api) => api.MapPost("/supplier-imports/classify", async (HttpRequest r) =>
    {
        var form = await r.ReadFormAsync();
        var request = JsonNode.Parse(form["request"].ToString());
        var files = request?["files"] as JsonArray ?? [];
        var received = form.Files.Count;
        return GarmentEndpoints.With(r, _ =>
        {
            if (received == 0 || received != files.Count) return Conflict("收到的图片与清单不符。");
            var images = new JsonArray();
            int fronts = 0, backs = 0;
            foreach (var file in files)
            {
                var name = S(file, "file_name");
                var lower = name.ToLowerInvariant();
                var kind = Has(lower, "尺码", "size") ? "SIZE_CHART" : Has(lower, "成分", "洗标", "label") ? "COMPOSITION_LABEL"
                    : Has(lower, "细节", "detail") ? "DETAIL" : Has(lower, "合集", "色卡") ? "COLOR_COLLECTION" : "PRODUCT_SOURCE";
                var view = kind != "PRODUCT_SOURCE" ? "UNKNOWN" : Has(lower, "背", "back") ? "BACK" : Has(lower, "正", "front") || fronts == 0 ? "FRONT" : "UNKNOWN";
                if (view == "FRONT") fronts++;
                if (view == "BACK") backs++;
                images.Add(new JsonObject
                {
                    ["index"] = file?["index"]?.DeepClone(), ["kind"] = kind, ["view"] = view,
                    ["color"] = ColorNames.FirstOrDefault(name.Contains) ?? "", ["description"] = $"{kind} · {view} · {name}",
                });
            }
            var words = S(request, "style_no") + S(request, "name") + string.Concat(files.Select(f => S(f, "file_name")));
            var (category, scope) = Has(words, "连衣裙", "套装") ? ("连衣裙", "FULL_BODY") : Has(words, "半裙") ? ("半裙", "LOWER")
                : Has(words, "裤") ? ("裤子", "LOWER") : Has(words, "外套") ? ("外套", "UPPER") : ("上衣", "UPPER");
            var style = new JsonObject
            {
                ["name"] = S(request, "name") is { Length: > 0 } given ? given : S(request, "style_no"), ["category"] = category, ["target_scope"] = scope,
                ["summary"] = $"依据 {files.Count} 张图片识别：正面 {fronts} 张，背面 {backs} 张。", ["product_code"] = S(request, "style_no"),
                ["warnings"] = Arr(fronts == 0 ? ["未识别到正面图"] : []),
            };
            return Json(new JsonObject { ["style"] = style, ["images"] = images });
        });
    });

    // The outfit catalog and a group's style boards.

    private static IEnumerable<JsonObject> Boards(GarmentEndpoints.Account a, string group) =>
        a.Records.Where(x => S(x, "kind") == "ASSET" && S(x["payload"], "asset_type") == "LOOK_BOARD" && !B(x, "deleted") && S(x, "style_id").Length > 0
                             && a.Garments.Any(p => S(p, "garment_id") == S(x, "garment_id") && (group.Length == 0 || S(p, "group_id") == group)));

    private static string StyleName(GarmentEndpoints.Account a, string style) =>
        a.Records.FirstOrDefault(x => S(x, "record_id") == style) is { } record && S(record["payload"], "name") is { Length: > 0 } name ? name : style;

    private static JsonObject[] StyleBoards(GarmentEndpoints.Account a, string group, string[] styles) =>
        [.. Boards(a, group).Where(x => styles.Contains(S(x, "style_id"))).OrderBy(x => S(x, "record_id"), StringComparer.Ordinal)];

    private static void MapCatalog(RouteGroupBuilder api)
    {
        api.MapGet("/garments/outfit-catalog/styles", (HttpRequest r) => GarmentEndpoints.With(r, a =>
            Items(Boards(a, r.Query["group_id"].ToString()).GroupBy(x => S(x, "style_id")).Select(g => new JsonObject
            {
                ["style_key"] = g.Key, ["name"] = StyleName(a, g.Key), ["product_count"] = g.Select(x => S(x, "garment_id")).Distinct().Count(),
            }))));
        api.MapGet("/garments/outfit-catalog/products", (HttpRequest r) => GarmentEndpoints.With(r, a =>
        {
            var style = r.Query["style_key"].ToString();
            var ids = Boards(a, r.Query["group_id"].ToString()).Where(x => S(x, "style_id") == style).Select(x => S(x, "garment_id")).ToHashSet();
            var offset = int.TryParse(r.Query["offset"], out var o) ? o : 0;
            var limit = int.TryParse(r.Query["limit"], out var l) ? l : int.MaxValue;
            return Items(a.Garments.Where(p => ids.Contains(S(p, "garment_id"))).Skip(offset).Take(limit));
        }));
        api.MapGet("/garment-groups/{group}/style-boards", (HttpRequest r, string group) => GarmentEndpoints.With(r, a =>
            Items(Boards(a, group).GroupBy(x => S(x, "style_id")).Select(g => new JsonObject
            {
                ["style_key"] = g.Key, ["name"] = StyleName(a, g.Key), ["board_count"] = g.Count(),
            }))));
        api.MapPost("/garment-groups/{group}/style-boards/preview", async (HttpRequest r, string group) =>
        {
            var styles = A(await Body(r), "style_keys");
            return GarmentEndpoints.With(r, a =>
            {
                var boards = StyleBoards(a, group, styles);
                return Json(new JsonObject { ["board_count"] = boards.Length, ["fingerprint"] = Fingerprint(boards.Select(x => S(x, "record_id"))) });
            });
        });
        api.MapPost("/garment-groups/{group}/style-boards/trash", async (HttpRequest r, string group) =>
        {
            var body = await Body(r);
            return GarmentEndpoints.With(r, a =>
            {
                var boards = StyleBoards(a, group, A(body, "style_keys"));
                if (Fingerprint(boards.Select(x => S(x, "record_id"))) != S(body, "fingerprint")) return Conflict("所选风格的搭配图已变化。");
                foreach (var board in boards) board["deleted"] = true;
                return Json(new JsonObject { ["trashed_count"] = boards.Length });
            });
        });
    }

    // Group-style batches.

    private static List<JsonObject> BatchesOf(GarmentEndpoints.Account a) => Batches.GetValue(a, _ => []);

    /// <summary>The photos of each colour of a product: its attributes' colours, or all its product photos as one colour.</summary>
    internal static List<(string Color, string[] Sources)> Colors(GarmentEndpoints.Account a, string garment)
    {
        bool Live(string id) => a.Records.Any(x => S(x, "record_id") == id && S(x, "garment_id") == garment && !B(x, "deleted"));
        var colors = a.Attributes.GetValueOrDefault(garment)?["attributes"]?["colors"] as JsonArray ?? [];
        if (colors.Count > 0) return [.. colors.Select(c => (S(c, "name"), A(c, "sourceIds").Where(Live).ToArray()))];
        return [("默认颜色", [.. a.Records.Where(x => S(x, "garment_id") == garment && S(x["payload"], "asset_type") == "PRODUCT_SOURCE" && !B(x, "deleted"))
            .Select(x => S(x, "record_id"))])];
    }

    private static JsonObject? Preview(GarmentEndpoints.Account a, JsonNode? body)
    {
        var source = S(body, "garment_id");
        if (a.Records.FirstOrDefault(x => S(x, "record_id") == S(body, "board_id") && S(x, "garment_id") == source) is not { } board) return null;
        var style = S(board, "style_id");
        var items = new JsonArray();
        foreach (var product in a.Garments.Where(p => S(p, "group_id") == S(body, "group_id")).OrderBy(p => S(p, "garment_id"), StringComparer.Ordinal))
        {
            var id = S(product, "garment_id");
            var existing = a.Records.Any(x => S(x, "garment_id") == id && S(x, "style_id") == style && S(x["payload"], "asset_type") == "LOOK_BOARD" && !B(x, "deleted"));
            foreach (var (color, sources) in Colors(a, id))
                items.Add(new JsonObject
                {
                    ["item_id"] = id + ":" + color, ["garment_id"] = id, ["name"] = S(product, "name"), ["color"] = color, ["source_ids"] = Arr(sources),
                    ["reason"] = id == source ? "CURRENT" : B(product, "archived") ? "ARCHIVED" : sources.Length == 0 ? "MISSING_DATA"
                        : existing && S(body, "existing_policy") != "REGENERATE" ? "EXISTING" : "GENERATE",
                });
        }
        return new JsonObject
        {
            ["style_id"] = style, ["style"] = new JsonObject { ["style_id"] = style, ["name"] = StyleName(a, style) }, ["group_id"] = S(body, "group_id"),
            ["group_name"] = S(a.Groups.FirstOrDefault(g => S(g, "group_id") == S(body, "group_id")), "name"), ["items"] = items,
            ["generate_count"] = items.Count(i => S(i, "reason") == "GENERATE"),
            ["fingerprint"] = Fingerprint(items.Select(i => S(i, "item_id") + "|" + S(i, "reason") + "|" + string.Join(",", A(i, "source_ids")))),
        };
    }

    /// <summary>Finishes the queued items: a board for each product still there with its photos; the others fail.</summary>
    private static JsonObject Advance(GarmentEndpoints.Account a, JsonObject batch)
    {
        foreach (var item in (batch["items"] as JsonArray ?? []).OfType<JsonObject>().Where(i => S(i, "state") == "QUEUED"))
        {
            var id = S(item, "garment_id");
            var product = a.Garments.FirstOrDefault(p => S(p, "garment_id") == id);
            var sources = product is null ? [] : Colors(a, id).FirstOrDefault(c => c.Color == S(item, "color")).Sources ?? [];
            if (product is null || B(product, "archived") || sources.Length == 0)
            {
                item["state"] = "FAILED";
                item["error"] = "商品已归档或缺少该颜色的资料。";
                continue;
            }
            item["look_id"] = GarmentEndpoints.Board(a, id, S(batch, "batch_id") + ":" + S(item, "item_id"), S(batch, "style_id"), sources, "");
            item["state"] = "SUCCEEDED";
            item["error"] = "";
        }
        return Dashboard(batch);
    }

    private static JsonObject Dashboard(JsonObject batch)
    {
        var items = (batch["items"] as JsonArray ?? []).ToArray();
        int Count(string state) => items.Count(i => S(i, "state") == state);
        batch["succeeded"] = Count("SUCCEEDED");
        batch["failed"] = Count("FAILED");
        batch["skipped"] = Count("SKIPPED");
        batch["queued"] = Count("QUEUED");
        batch["running"] = 0;
        batch["status"] = Count("QUEUED") > 0 ? "processing" : Count("FAILED") > 0 ? "partial" : "completed";
        return batch;
    }

    /// <summary>Queues the failed items again, 50 each taken from the balance; null when done, else the refusal.</summary>
    private static IResult? Requeue(HttpRequest r, JsonObject batch, JsonObject[] items)
    {
        if (BillingEndpoints.Charge(r, items.Length * 50) is { } refused) return refused;
        foreach (var item in items)
        {
            item["state"] = "QUEUED";
            batch["cost_cent"] = (int)batch["cost_cent"]! + 50;
        }
        return null;
    }

    private static IEnumerable<JsonObject> Failed(JsonObject batch) =>
        (batch["items"] as JsonArray ?? []).OfType<JsonObject>().Where(i => S(i, "state") == "FAILED");

    private static void MapGroupStyle(RouteGroupBuilder api)
    {
        api.MapGet("/garments/{g}/group-style-activity", (HttpRequest r, string g) => GarmentEndpoints.With(r, a => Json(new JsonObject
        {
            ["items"] = new JsonArray([.. BatchesOf(a).SelectMany(b => (b["items"] as JsonArray ?? []).OfType<JsonObject>()
                .Where(i => S(i, "garment_id") == g && S(i, "state") is "QUEUED" or "FAILED")
                .Select(i => (JsonNode)new JsonObject
                {
                    ["request_key"] = S(b, "batch_id") + ":" + S(i, "item_id"), ["style_id"] = S(b, "style_id"), ["operation_id"] = S(b, "batch_id"),
                    ["state"] = S(i, "state") == "QUEUED" ? "RUNNING" : "FAILED", ["error"] = S(i, "error"),
                }))]),
            ["dismissed_operation_ids"] = new JsonArray(),
        })));
        api.MapPost("/group-style-batches/preview", async (HttpRequest r) =>
        {
            var body = await Body(r);
            return GarmentEndpoints.With(r, a => Preview(a, body) is { } preview ? Json(preview) : NotFound("搭配图"));
        });
        api.MapPost("/group-style-batches", async (HttpRequest r) =>
        {
            var body = await Body(r);
            return GarmentEndpoints.With(r, a =>
            {
                if (BatchesOf(a).FirstOrDefault(b => S(b, "batch_id") == S(body, "batch_id")) is { } known) return Json(known.DeepClone());
                if (Preview(a, body) is not { } preview) return NotFound("搭配图");
                if (S(preview, "fingerprint") != S(body, "fingerprint")) return Conflict("分组商品已变化，请重新预览。");
                var selected = A(body, "selected_ids").ToHashSet();
                var items = (preview["items"] as JsonArray)!.OfType<JsonObject>().Select(i => (JsonObject)i.DeepClone()).ToArray();
                foreach (var item in items)
                    (item["state"], item["reason"]) = S(item, "reason") != "GENERATE" ? ("SKIPPED", S(item, "reason"))
                        : selected.Contains(S(item, "item_id")) ? ("QUEUED", "GENERATE") : ("SKIPPED", "USER_SKIPPED");
                var planned = items.Count(i => S(i, "state") == "QUEUED");
                if (planned == 0) return Conflict("没有可生成的商品颜色。");
                if (BillingEndpoints.Charge(r, planned * 50) is { } refused) return refused;
                var batch = new JsonObject
                {
                    ["batch_id"] = S(body, "batch_id"), ["style_id"] = S(preview, "style_id"), ["style"] = preview["style"]!.DeepClone(),
                    ["group_id"] = S(body, "group_id"), ["group_name"] = S(preview, "group_name"),
                    ["garment_id"] = S(body, "garment_id"), ["generate_count"] = planned, ["cost_cent"] = planned * 50,
                    ["items"] = new JsonArray([.. items]), ["retry_keys"] = new JsonArray(),
                };
                BatchesOf(a).Add(batch);
                return Json(Dashboard(batch).DeepClone());
            });
        });
        api.MapGet("/group-style-batches", (HttpRequest r) => GarmentEndpoints.With(r, a => Items(BatchesOf(a))));
        api.MapGet("/group-style-batches/{id}", (HttpRequest r, string id) => GarmentEndpoints.With(r, a =>
            BatchesOf(a).FirstOrDefault(b => S(b, "batch_id") == id) is { } batch ? Json(Advance(a, batch).DeepClone()) : NotFound("批次")));
        api.MapPost("/group-style-batches/{id}/resume", (HttpRequest r, string id) => GarmentEndpoints.With(r, a =>
            BatchesOf(a).FirstOrDefault(b => S(b, "batch_id") == id) is { } batch ? Json(Advance(a, batch).DeepClone()) : NotFound("批次")));
        api.MapPost("/group-style-batches/{id}/retry", async (HttpRequest r, string id) =>
        {
            var item = S(await Body(r), "garment");
            return GarmentEndpoints.With(r, a =>
            {
                if (BatchesOf(a).FirstOrDefault(b => S(b, "batch_id") == id) is not { } batch) return NotFound("批次");
                if (Failed(batch).FirstOrDefault(i => S(i, "item_id") == item) is not { } failed) return Conflict("该商品颜色不是失败状态，无需重试。");
                return Requeue(r, batch, [failed]) ?? Json(new JsonObject { ["batch_id"] = id });
            });
        });
        api.MapPost("/group-style-batches/{id}/retry-preview", (HttpRequest r, string id) => GarmentEndpoints.With(r, a =>
        {
            if (BatchesOf(a).FirstOrDefault(b => S(b, "batch_id") == id) is not { } batch) return NotFound("批次");
            var failed = Failed(Advance(a, batch)).ToArray();
            return Json(new JsonObject
            {
                ["fingerprint"] = Fingerprint(failed.Select(i => S(i, "item_id"))), ["resume_count"] = failed.Length,
                ["items"] = new JsonArray([.. failed.Select(i => { var row = (JsonObject)i.DeepClone(); row["reason"] = "GENERATE"; return (JsonNode)row; })]),
            });
        }));
        api.MapPost("/group-style-batches/{id}/retries", async (HttpRequest r, string id) =>
        {
            var body = await Body(r);
            return GarmentEndpoints.With(r, a =>
            {
                if (BatchesOf(a).FirstOrDefault(b => S(b, "batch_id") == id) is not { } batch) return NotFound("批次");
                var keys = (JsonArray)batch["retry_keys"]!;
                if (keys.Any(k => k?.ToString() == S(body, "idempotency_key"))) return Json(Dashboard(batch).DeepClone());
                var failed = Failed(batch).ToArray();
                if (Fingerprint(failed.Select(i => S(i, "item_id"))) != S(body, "retry_fingerprint")) return Conflict("失败项已变化，请重新选择。");
                if (Requeue(r, batch, [.. failed.Where(i => A(body, "selected_rows").Contains(S(i, "item_id")))]) is { } refused) return refused;
                keys.Add(S(body, "idempotency_key"));
                return Json(Dashboard(batch).DeepClone());
            });
        });
    }
}
