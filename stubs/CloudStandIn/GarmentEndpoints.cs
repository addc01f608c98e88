// Stand-in for the cloud garment library (api/v3): product groups, products and their records
// (source photos, styles, looks, boards, model photos, videos), attributes and their recognition,
// generation operations and paid jobs, director sessions (each planned look with its ten roles' plan and
// the id its generated look is archived and reviewed under), material packages, uploads and files.
// Only signed-in sessions of the account stand-in are served; data is kept in memory per main account,
// shared by its subaccounts (the team library). Generation keeps each operation or job pending until it
// is read, then finishes it with outputs built from the request: blank PNGs, style records named
// from the request (each with a blank photography reference), a blank video made with ffmpeg. New
// operations, jobs, plans and material extractions are taken from the balance at the page's prices and
// refused when it is short.
using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CloudStandIn;

internal static class GarmentEndpoints
{
    /// <summary>The prices the library page quotes: a board, look or material extraction, an analysis or plan, a video second.</summary>
    private const int BoardCent = 50, AnalysisCent = 20, VideoSecondCent = 100;

    internal sealed class Account
    {
        public readonly List<JsonObject> Groups = [];
        public readonly List<JsonObject> Garments = [];
        public readonly List<JsonObject> Records = [];
        public readonly Dictionary<string, byte[]> Files = [];
        public readonly Dictionary<string, JsonObject> Attributes = [];
        public readonly List<JsonObject> Operations = [];
        public readonly List<JsonObject> Jobs = [];
        public readonly List<JsonObject> Sessions = [];
        public readonly List<JsonObject> Packages = [];
        public readonly Dictionary<string, JsonObject> Feedback = [];
        public readonly Dictionary<string, (byte[] Bytes, string Mime, string Id)> Uploads = [];
        public long Clock;

        public long Now() => Clock = Math.Max(Clock + 1, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
    }

    private static readonly ConditionalWeakTable<AccountBook.Account, Account> Accounts = new();
    private static readonly ConditionalWeakTable<StandInState, AccountBook> Books = new();

    private static string NewId() => Guid.NewGuid().ToString("N");
    private static string S(JsonNode? node, string name) => node?[name]?.ToString() ?? "";
    private static bool B(JsonNode? node, string name) => node?[name] is JsonValue v && v.TryGetValue<bool>(out var b) && b;
    private static string[] A(JsonNode? node, string name) =>
        node?[name] is JsonArray array ? [.. array.Select(x => x?.ToString() ?? "")] : [];
    private static JsonArray Arr(IEnumerable<string> values) => new([.. values.Select(v => (JsonNode?)JsonValue.Create(v))]);
    private static IResult Json(JsonNode? node) => Results.Content(node?.ToJsonString() ?? "null", "application/json");
    private static IResult Items(IEnumerable<JsonNode> items) => Json(new JsonObject { ["items"] = new JsonArray([.. items.Select(i => i.DeepClone())]) });
    private static IResult NotFound(string what) => Results.Json(new { message = what + "不存在。" }, statusCode: 404);
    private static IResult Conflict(string message) => Results.Json(new { message }, statusCode: 409);

    /// <summary>The library of the session's main account (an access_token in the query stands for the header).</summary>
    private static Account? For(HttpRequest request)
    {
        if (request.Query["access_token"].ToString() is { Length: > 0 } token) request.Headers.Authorization = "Bearer " + token;
        var book = Books.GetValue(request.HttpContext.RequestServices.GetRequiredService<StandInState>(), _ => throw new InvalidOperationException());
        if (book.Locked(() => book.Principal(request)) is not { } who) return null;
        return Accounts.GetValue(who.Account, _ =>
        {
            var account = new Account();
            account.Groups.Add(new JsonObject { ["group_id"] = NewId(), ["name"] = "历史商品", ["system_default"] = true });
            return account;
        });
    }

    /// <summary>Runs the handler on the caller's library under its lock; 401 without a signed-in session.</summary>
    internal static IResult With(HttpRequest request, Func<Account, IResult> handler)
    {
        if (For(request) is not { } account) return Results.Json(new { message = "请先登录。" }, statusCode: 401);
        lock (account) return handler(account);
    }

    private static async Task<JsonNode?> Body(HttpRequest request) =>
        request.ContentLength is 0 ? null : await JsonNode.ParseAsync(request.Body);

    public static void Map(WebApplication app)
    {
        Books.AddOrUpdate(app.Services.GetRequiredService<StandInState>(), AccountBook.Of(app));
        var api = app.MapGroup("/api/v3");
        MapLibrary(api);
        MapRecords(api);
        MapGeneration(api);
        MapDirector(api);
        MapMaterials(api);
        app.MapPost("/api/garment/director-workbench/{action}", async (HttpRequest r, string action) =>
        {
            var id = S(await Body(r), "bundleRecordId");
            return With(r, a => a.Records.FirstOrDefault(x => S(x, "record_id") == id) is not { } record ? NotFound("风格板")
                : action switch
                {
                    "delete" => Json(Set(a, record, "deleted", true)),
                    "restore" => Json(Set(a, record, "deleted", false)),
                    "purge" or "permanent-delete" => Purge(a, record),
                    _ => NotFound("操作"),
                });
        });
    }

    // Groups and products.

    private static JsonObject Product(Account a, string id) => a.Garments.First(g => S(g, "garment_id") == id);

    private static JsonObject Touch(Account a, JsonObject product)
    {
        product["updated_at"] = DateTimeOffset.FromUnixTimeMilliseconds(a.Now()).ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        return product;
    }

    /// <summary>
    /// The product with its addresses as its records give them: the preview of its cover or first source
    /// photo, and the stored file of its chosen model photo (else its latest one); "" while it has none.
    /// </summary>
    private static JsonObject Addressed(Account a, JsonObject product)
    {
        var g = S(product, "garment_id");
        var assets = a.Records.Where(x => S(x, "garment_id") == g && S(x, "kind") == "ASSET" && !B(x, "deleted")).ToList();
        var photos = assets.Where(x => S(x, "asset_type") == "MODEL_PHOTO").ToList();
        var model = photos.LastOrDefault(x => B(x["payload"], "model_cover")) ?? photos.LastOrDefault();
        product["model_asset_name"] = model is null ? "" : S(model["payload"], "object_name");
        product["preview_url"] = assets.Any(x => S(x, "record_id") == S(product, "cover_record_id") || S(x, "asset_type") == "PRODUCT_SOURCE")
            ? "/api/v3/garments/" + Uri.EscapeDataString(g) + "/thumbnail" : "";
        return product;
    }

    private static IEnumerable<JsonObject> Page(IEnumerable<JsonObject> rows, HttpRequest r) =>
        rows.Skip(int.TryParse(r.Query["offset"], out var offset) ? offset : 0).Take(int.TryParse(r.Query["limit"], out var limit) ? limit : int.MaxValue);

    private static void MapLibrary(RouteGroupBuilder api)
    {
        api.MapGet("/garment-groups", (HttpRequest r) => With(r, a => Items(Page(a.Groups.Select(g =>
        {
            var group = (JsonObject)g.DeepClone();
            group["product_count"] = a.Garments.Count(p => S(p, "group_id") == S(g, "group_id"));
            return group;
        }), r))));
        api.MapPost("/garment-groups", async (HttpRequest r) =>
        {
            var name = S(await Body(r), "name").Trim();
            return With(r, a =>
            {
                if (name.Length == 0) return Conflict("分组名称不能为空。");
                var group = new JsonObject { ["group_id"] = NewId(), ["name"] = name, ["system_default"] = false };
                a.Groups.Add(group);
                return Json(group);
            });
        });
        api.MapPatch("/garment-groups/{id}", async (HttpRequest r, string id) =>
        {
            var name = S(await Body(r), "name").Trim();
            return With(r, a =>
            {
                if (a.Groups.FirstOrDefault(g => S(g, "group_id") == id) is not { } group) return NotFound("分组");
                if (name.Length > 0) group["name"] = name;
                return Json(group);
            });
        });
        api.MapDelete("/garment-groups/{id}", (HttpRequest r, string id) => With(r, a =>
        {
            if (a.Groups.FirstOrDefault(g => S(g, "group_id") == id) is not { } group) return NotFound("分组");
            if (B(group, "system_default")) return Conflict("历史商品分组不能删除。");
            a.Groups.Remove(group);
            // Products leave the group and stay in the library under the default group.
            var fallback = S(a.Groups.First(g => B(g, "system_default")), "group_id");
            foreach (var product in a.Garments.Where(p => S(p, "group_id") == id)) Touch(a, product)["group_id"] = fallback;
            return Results.NoContent();
        }));

        api.MapGet("/garments", (HttpRequest r) => With(r, a =>
        {
            var group = r.Query["group_id"].ToString();
            return Items(Page(a.Garments.Where(p => group.Length == 0 || S(p, "group_id") == group)
                .OrderByDescending(p => S(p, "updated_at"), StringComparer.Ordinal), r).Select(p => Addressed(a, p)));
        }));
        api.MapPost("/garments", async (HttpRequest r) =>
        {
            var body = await Body(r);
            return With(r, a =>
            {
                var key = S(body, "session_key");
                if (key.Length > 0 && a.Garments.FirstOrDefault(p => S(p, "session_key") == key) is { } existing) return Json(existing);
                var name = S(body, "name").Trim();
                if (name.Length == 0) return Conflict("商品名称不能为空。");
                var group = S(body, "group_id");
                if (group.Length == 0 || a.Groups.All(g => S(g, "group_id") != group)) group = S(a.Groups.First(g => B(g, "system_default")), "group_id");
                var product = Touch(a, new JsonObject
                {
                    ["garment_id"] = (a.Garments.Count + 100001).ToString(), ["name"] = name, ["product_name"] = name, ["group_id"] = group,
                    ["target_scope"] = S(body, "target_scope") is { Length: > 0 } scope ? scope : "UPPER", ["archived"] = false,
                    ["session_key"] = key, ["preview_url"] = "", ["model_asset_name"] = "",
                });
                a.Garments.Add(product);
                return Json(product);
            });
        });
        api.MapGet("/garments/{g}", (HttpRequest r, string g) => With(r, a =>
            a.Garments.FirstOrDefault(p => S(p, "garment_id") == g) is { } product ? Json(Addressed(a, product)) : NotFound("商品")));
        api.MapPatch("/garments/{g}", async (HttpRequest r, string g) =>
        {
            var body = await Body(r) as JsonObject ?? [];
            return With(r, a =>
            {
                if (a.Garments.FirstOrDefault(p => S(p, "garment_id") == g) is not { } product) return NotFound("商品");
                if (body["name"] is { } name)
                {
                    var text = name.ToString().Trim();
                    if (text.Length == 0) return Conflict("商品名称不能为空。");
                    product["name"] = text;
                    product["product_name"] = text;
                }
                if (body["archived"] is { } archived) product["archived"] = archived.GetValue<bool>();
                if (S(body, "target_scope") is { Length: > 0 } scope) product["target_scope"] = scope;
                if (S(body, "group_id") is { Length: > 0 } group)
                {
                    if (a.Groups.All(x => S(x, "group_id") != group)) return NotFound("分组");
                    product["group_id"] = group;
                }
                return Json(Touch(a, product));
            });
        });
        api.MapGet("/garments/{g}/capabilities", (HttpRequest r, string g) => With(r, a => Json(new JsonObject { ["director_look"] = true })));
        api.MapGet("/garments/{g}/video-options", (HttpRequest r, string g) => With(r, a => Json(new JsonObject { ["price_per_second_cent"] = VideoSecondCent })));
    }

    // Records, files and attributes.

    private static JsonObject NewRecord(Account a, string garment, string kind, string assetType, string parent, JsonObject payload,
        byte[]? bytes = null, string contentType = "image/png", string? id = null)
    {
        id ??= NewId();
        payload["asset_type"] = assetType;
        if (bytes is not null)
        {
            a.Files[id] = bytes;
            payload["content_type"] = contentType;
            payload["sha256"] = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
            payload["size_bytes"] = bytes.Length;
            payload["object_name"] ??= "file-" + garment + "-" + id;
        }
        var record = new JsonObject
        {
            ["record_id"] = id, ["id"] = id, ["garment_id"] = garment, ["kind"] = kind, ["asset_type"] = assetType, ["parent_id"] = parent,
            ["style_id"] = S(payload, "style_id"), ["deleted"] = false, ["created_at_ms"] = a.Now(), ["payload"] = payload,
        };
        a.Records.Add(record);
        Touch(a, Product(a, garment));
        return record;
    }

    private static JsonObject Set(Account a, JsonObject record, string field, bool value)
    {
        record[field] = value;
        return record;
    }

    private static IResult Purge(Account a, JsonObject record)
    {
        if (!B(record, "deleted")) return Conflict("只能永久删除回收站中的内容。");
        a.Records.Remove(record);
        a.Files.Remove(S(record, "record_id"));
        return Results.NoContent();
    }

    private static JsonObject? Record(Account a, string garment, string id) =>
        a.Records.FirstOrDefault(x => S(x, "garment_id") == garment && S(x, "record_id") == id);

    private static IResult Served(Account a, JsonObject? record) =>
        record is not null && a.Files.TryGetValue(S(record, "record_id"), out var bytes)
            ? Results.Bytes(bytes, S(record["payload"], "content_type")) : NotFound("文件");

    private static void MapRecords(RouteGroupBuilder api)
    {
        api.MapGet("/garments/{g}/records", (HttpRequest r, string g) => With(r, a =>
        {
            var kind = r.Query["kind"].ToString();
            var deleted = r.Query["include_deleted"] == "true";
            return Items(Page(a.Records.Where(x => S(x, "garment_id") == g && (kind.Length == 0 || S(x, "kind") == kind) && (deleted || !B(x, "deleted"))), r));
        }));
        api.MapGet("/garments/{g}/records/{id}", (HttpRequest r, string g, string id) => With(r, a =>
            Record(a, g, id) is { } record ? Json(record) : NotFound("记录")));
        api.MapGet("/garments/{g}/records/{id}/content", (HttpRequest r, string g, string id) => With(r, a => Served(a, Record(a, g, id))));
        api.MapGet("/garments/{g}/records/{id}/thumbnail", (HttpRequest r, string g, string id) => With(r, a => Served(a, Record(a, g, id))));
        api.MapGet("/garments/{g}/records/{id}/model-photo", (HttpRequest r, string g, string id) => With(r, a =>
            Served(a, a.Records.LastOrDefault(x => S(x, "garment_id") == g && S(x, "asset_type") == "MODEL_PHOTO" && S(x["payload"], "board_id") == id)
                    ?? Record(a, g, id))));
        api.MapGet("/garments/{g}/thumbnail", (HttpRequest r, string g) => With(r, a =>
        {
            var assets = a.Records.Where(x => S(x, "garment_id") == g && S(x, "kind") == "ASSET" && !B(x, "deleted")).ToList();
            var id = a.Garments.FirstOrDefault(p => S(p, "garment_id") == g) is { } product ? S(product, "cover_record_id") : "";
            return Served(a, assets.FirstOrDefault(x => S(x, "record_id") == id) ?? assets.FirstOrDefault(x => S(x, "asset_type") == "PRODUCT_SOURCE"));
        }));
        api.MapPut("/garments/{g}/cover", async (HttpRequest r, string g) =>
        {
            var id = S(await Body(r), "record_id");
            return With(r, a =>
            {
                if (Record(a, g, id) is not { } cover || S(cover, "kind") != "ASSET") return NotFound("商品图");
                foreach (var record in a.Records.Where(x => S(x, "garment_id") == g && x["payload"] is JsonObject)) record["payload"]!["cover"] = record == cover;
                Product(a, g)["cover_record_id"] = id;
                return Json(Touch(a, Product(a, g)));
            });
        });
        api.MapPut("/garments/{g}/records/{id}/model-cover", async (HttpRequest r, string g, string id) =>
        {
            var selected = B(await Body(r), "selected");
            return With(r, a =>
            {
                if (Record(a, g, id) is not { } record || S(record, "asset_type") != "MODEL_PHOTO") return NotFound("模特图");
                record["payload"]!["model_cover"] = selected;
                return Json(record);
            });
        });
        api.MapDelete("/garments/{g}/records/{id}", (HttpRequest r, string g, string id) => With(r, a =>
            Record(a, g, id) is { } record ? Json(Set(a, record, "deleted", true)) : NotFound("记录")));
        api.MapPost("/garments/{g}/records/{id}/restore", (HttpRequest r, string g, string id) => With(r, a =>
            Record(a, g, id) is { } record ? Json(Set(a, record, "deleted", false)) : NotFound("记录")));
        api.MapPost("/garments/{g}/records/{id}/purge", (HttpRequest r, string g, string id) => With(r, a =>
            Record(a, g, id) is { } record ? Purge(a, record) : NotFound("记录")));

        api.MapPost("/garments/{g}/assets", async (HttpRequest r, string g) =>
        {
            var form = await r.ReadFormAsync();
            var request = JsonNode.Parse(form["request"].ToString());
            var file = form.Files["file"];
            using var buffer = new MemoryStream();
            if (file is not null) await file.CopyToAsync(buffer);
            return With(r, a =>
            {
                if (a.Garments.All(p => S(p, "garment_id") != g)) return NotFound("商品");
                if (file is null || buffer.Length == 0) return Conflict("没有收到文件。");
                var key = S(request, "idempotency_key");
                if (key.Length > 0 && a.Records.FirstOrDefault(x => S(x, "garment_id") == g && S(x["payload"], "idempotency_key") == key) is { } existing)
                    return Json(existing);
                var payload = new JsonObject
                {
                    ["idempotency_key"] = key, ["file_name"] = file.FileName, ["look_id"] = S(request, "look_id"),
                    ["linked_ids"] = Arr(A(request, "linked_ids")),
                };
                var record = NewRecord(a, g, "ASSET", S(request, "asset_type"), S(request, "parent_id"), payload, buffer.ToArray(),
                    file.ContentType ?? "image/png");
                return Json(record);
            });
        });
        api.MapPost("/garments/{g}/uploads", async (HttpRequest r, string g) =>
        {
            using var buffer = new MemoryStream();
            await r.Body.CopyToAsync(buffer);
            return With(r, a =>
            {
                var attempt = r.Query["attempt_id"].ToString();
                var name = "upload-" + g + "-" + (attempt.Length > 0 ? attempt : NewId());
                if (!a.Uploads.TryGetValue(name, out var upload))
                    a.Uploads[name] = upload = (buffer.ToArray(), r.ContentType ?? "application/octet-stream", NewId());
                return Json(new JsonObject
                {
                    ["ids"] = Arr([upload.Id]), ["object_name"] = name, ["sha256"] = Convert.ToHexString(SHA256.HashData(buffer.ToArray())).ToLowerInvariant(),
                    ["size_bytes"] = buffer.Length, ["mime_type"] = r.ContentType,
                });
            });
        });
        api.MapPost("/garment-journal/{kind}", async (HttpRequest r, string kind) =>
        {
            var body = await Body(r);
            return With(r, a =>
            {
                var id = S(body, "id");
                if (kind != "asset_import") return NotFound("日志类型");
                if (a.Records.FirstOrDefault(x => S(x, "record_id") == id) is { } existing) return Json(existing);
                var fields = body?["fields"] as JsonObject ?? [];
                if (!a.Uploads.TryGetValue(S(fields, "object_name"), out var upload)) return NotFound("上传");
                var garment = S(fields, "garment_id");
                if (a.Garments.All(p => S(p, "garment_id") != garment)) return NotFound("商品");
                if (upload.Id != id) return Conflict("上传与日志编号不一致。");
                return Json(NewRecord(a, garment, "ASSET", S(fields, "asset_type"), S(fields, "parent_id"), (JsonObject)fields.DeepClone(),
                    upload.Bytes, upload.Mime, id));
            });
        });
        api.MapGet("/garment-assets/{id}", (HttpRequest r, string id) => With(r, a =>
            a.Records.FirstOrDefault(x => S(x, "record_id") == id) is { } record ? Json(record) : NotFound("资料")));
        api.MapGet("/garment-files/{name}", (HttpRequest r, string name) => With(r, a =>
            Served(a, a.Records.FirstOrDefault(x => S(x["payload"], "object_name") == name))));

        api.MapGet("/garments/{g}/attributes", (HttpRequest r, string g) => With(r, a =>
            a.Garments.Any(p => S(p, "garment_id") == g) ? Json(a.Attributes.GetValueOrDefault(g) ?? new JsonObject { ["attributes"] = new JsonObject() })
                : NotFound("商品")));
        api.MapPut("/garments/{g}/attributes", async (HttpRequest r, string g) =>
        {
            var body = await Body(r);
            return With(r, a =>
            {
                if (a.Garments.All(p => S(p, "garment_id") != g)) return NotFound("商品");
                var saved = a.Attributes.GetValueOrDefault(g) ?? new JsonObject { ["attributes"] = new JsonObject() };
                var attributes = body?["attributes"] as JsonObject ?? [];
                if (B(body, "merge") && saved["attributes"] is JsonObject old)
                    foreach (var (name, value) in attributes) old[name] = value?.DeepClone();
                else saved["attributes"] = attributes.DeepClone();
                a.Attributes[g] = saved;
                Touch(a, Product(a, g));
                return Json(saved);
            });
        });
        api.MapPost("/garments/{g}/attributes/recognize", async (HttpRequest r, string g) =>
        {
            var ids = A(await Body(r), "source_ids");
            return With(r, a =>
            {
                if (a.Garments.FirstOrDefault(p => S(p, "garment_id") == g) is not { } product) return NotFound("商品");
                var sources = ids.Select(id => Record(a, g, id)).Where(x => x is not null && !B(x, "deleted")).Select(x => x!).ToList();
                if (sources.Count == 0 || sources.Count != ids.Length) return Conflict("所选资料不存在或已删除。");
                var report = Recognize(product, sources);
                var saved = a.Attributes.GetValueOrDefault(g) ?? new JsonObject { ["attributes"] = new JsonObject() };
                saved["report"] = report.DeepClone();
                a.Attributes[g] = saved;
                return Json(report);
            });
        });
        api.MapPut("/garments/{g}/source-reviews", async (HttpRequest r, string g) =>
        {
            var body = await Body(r);
            return With(r, a =>
            {
                foreach (var item in body?["items"] as JsonArray ?? [])
                    if (Record(a, g, S(item, "record_id")) is { } record && record["payload"] is JsonObject payload)
                    {
                        payload["source_material_type"] = S(item, "kind");
                        payload["source_view"] = S(item, "view");
                        payload["source_color_names"] = Arr(A(item, "colors"));
                    }
                return Items(a.Records.Where(x => S(x, "garment_id") == g));
            });
        });
    }

    /// <summary>The draft report of a recognition, built from the product and the photos read.</summary>
    private static JsonObject Recognize(JsonObject product, List<JsonObject> sources)
    {
        // Recognition here reads no photo content. The category comes only from the product's
        // target_scope (LOWER gives 下装, SET gives 套装, anything else 上装), and colours come only
        // from names earlier saved through source-reviews. Fit and length are always 待确认. A size
        // chart counts as found just when a chosen record has asset_type SIZE_CHART.
        var colors = sources.SelectMany(s => A(s["payload"], "source_color_names").Select(name => (name, id: S(s, "record_id"))))
            .Where(c => c.name.Length > 0).GroupBy(c => c.name)
            .Select(c => new JsonObject { ["name"] = c.Key, ["source_ids"] = Arr(c.Select(x => x.id).Distinct()) });
        var scope = S(product, "target_scope");
        var category = scope switch { "LOWER" => "下装", "SET" => "套装", _ => "上装" };
        return new JsonObject
        {
            ["category"] = category, ["request_category"] = category, ["product_type"] = S(product, "name"),
            ["colors"] = new JsonArray([.. colors]), ["fit"] = "待确认", ["length"] = "待确认",
            ["summary"] = $"{S(product, "name")}：依据 {sources.Count} 张资料识别。",
            ["measurement_source"] = new JsonObject
            {
                ["kind"] = sources.Any(s => S(s, "asset_type") == "SIZE_CHART") ? "size_chart" : "none",
                ["status"] = sources.Any(s => S(s, "asset_type") == "SIZE_CHART") ? "found" : "missing",
                ["source_ids"] = Arr(sources.Where(s => S(s, "asset_type") == "SIZE_CHART").Select(s => S(s, "record_id"))),
            },
            ["sources"] = new JsonArray([.. sources.Select(s => new JsonObject
            {
                ["source_id"] = S(s, "record_id"), ["material_type"] = S(s, "asset_type"),
                ["view"] = S(s["payload"], "source_view") is { Length: > 0 } view ? view : "UNKNOWN",
            })]),
        };
    }

    // Generation operations and paid jobs.

    /// <summary>The operation an earlier request with this key started, else a new one, taken from the balance.</summary>
    private static IResult Operation(HttpRequest r, Account a, string garment, string kind, string key, JsonObject request)
    {
        if (key.Length > 0 && a.Operations.FirstOrDefault(o => S(o, "garment_id") == garment && S(o, "request_key") == key) is { } existing)
            return Json(existing);
        var price = kind switch { "ANALYSIS" => AnalysisCent, "VIDEO" => VideoSecondCent * Math.Clamp((int?)request["seconds"] ?? 5, 1, 30), _ => BoardCent };
        if (BillingEndpoints.Charge(r, price) is { } refused) return refused;
        var operation = new JsonObject
        {
            ["operation_id"] = NewId(), ["garment_id"] = garment, ["request_key"] = key, ["kind"] = kind, ["state"] = "PENDING",
            ["style_id"] = S(request, "style_id"), ["request"] = request, ["dismissed"] = false,
        };
        a.Operations.Add(operation);
        return Json(operation);
    }

    /// <summary>A read of an unfinished operation finishes it, making what it was asked for.</summary>
    private static JsonObject Advance(Account a, JsonObject operation)
    {
        // A pending operation is finished inside the same read that finds it, so the first poll
        // already returns SUCCEEDED, or FAILED for a video when ffmpeg cannot run. The cloud
        // service this stub imitates generates these outputs instead. Here an ANALYSIS adds count
        // style records (at least one), a VIDEO adds one blank clip of 1 to 30 seconds, and every
        // other kind, DIRECTOR_LOOK included, adds one look with a blank board.
        if (S(operation, "state") is not "PENDING") return operation;
        var garment = S(operation, "garment_id");
        var request = operation["request"]!;
        var id = S(operation, "operation_id");
        switch (S(operation, "kind"))
        {
            case "ANALYSIS":
                var count = Math.Max(1, (int?)request["count"] ?? 1);
                Styles(a, garment, id, count, S(request, "target_scope"), S(request, "gender"), A(request, "source_ids"));
                break;
            case "VIDEO":
                var seconds = Math.Clamp((int?)request["seconds"] ?? 5, 1, 30);
                if (BlankVideo(seconds) is not { } video)
                {
                    operation["state"] = "FAILED";
                    operation["error"] = "视频渲染不可用（找不到 ffmpeg）。";
                    return operation;
                }
                NewRecord(a, garment, "ASSET", "VIDEO", S(request, "board_id"), new JsonObject { ["operation_id"] = id, ["seconds"] = seconds }, video, "video/mp4");
                break;
            default:
                operation["look_id"] = Board(a, garment, id, S(request, "style_id"), A(request, "source_ids"), S(request, "session"), request["companions"], S(request, "plan_look_id"));
                break;
        }
        operation["state"] = "SUCCEEDED";
        return operation;
    }

    internal static string Board(Account a, string garment, string operation, string style, string[] sources, string session, JsonNode? companions = null,
        string planLook = "")
    {
        var look = NewRecord(a, garment, "LOOK", "", "", new JsonObject
        {
            ["style_id"] = style, ["operation_id"] = operation, ["source_ids"] = Arr(sources), ["session"] = session,
            ["companions"] = companions?.DeepClone() ?? new JsonArray(),
        }, id: planLook.Length > 0 && Record(a, garment, planLook) is null ? planLook : null);
        NewRecord(a, garment, "ASSET", "LOOK_BOARD", S(look, "record_id"), new JsonObject { ["operation_id"] = operation, ["style_id"] = style },
            BlankPng(720, 1280));
        return S(look, "record_id");
    }

    /// <summary>A finished image of a recipe batch (style-match): an outfit board of the product; null when the product is not in the library.</summary>
    internal static string? RecipeImage(Account a, string garment, string style, string batch) =>
        a.Garments.Any(g => S(g, "garment_id") == garment)
            ? S(NewRecord(a, garment, "ASSET", "LOOK_BOARD", "", new JsonObject { ["style_id"] = style, ["batch_id"] = batch }, BlankPng(720, 1280)), "record_id")
            : null;

    private static void Styles(Account a, string garment, string batch, int count, string target, string gender, string[] sources)
    {
        var product = Product(a, garment);
        var scope = target is "" or "AUTO" ? S(product, "target_scope") : target;
        for (var index = 1; index <= count; index++)
        {
            var style = NewRecord(a, garment, "STYLE", "", "", new JsonObject
            {
                ["batch_id"] = batch, ["name"] = $"{S(product, "name")} · 风格 {index}", ["target_scope"] = scope,
                ["gender"] = gender is "" ? "FEMALE" : gender, ["source_ids"] = Arr(sources),
                ["garment_compatibility"] = $"{S(product, "name")}（{scope}）适合{(gender == "MALE" ? "男装" : "女装")}搭配，方案 {index}/{count}。",
            });
            // The style's photography reference, which a board is drawn after: a blank portrait photo.
            NewRecord(a, garment, "ASSET", "STYLE_REFERENCE", "", new JsonObject
            {
                ["reference_role"] = "STYLE_AESTHETIC", ["source_style_id"] = S(style, "record_id"),
            }, BlankPng(720, 1280));
        }
    }

    private static void MapGeneration(RouteGroupBuilder api)
    {
        foreach (var (route, kind) in new[] { ("boards", "BOARD"), ("analyses", "ANALYSIS"), ("videos", "VIDEO"), ("material-generations", "MATERIAL_REUSE") })
            api.MapPost("/garments/{g}/" + route, async (HttpRequest r, string g) =>
            {
                var body = await Body(r) as JsonObject ?? [];
                return With(r, a => a.Garments.Any(p => S(p, "garment_id") == g)
                    ? Operation(r, a, g, kind, S(body, "request_key"), body) : NotFound("商品"));
            });
        api.MapGet("/garments/{g}/operations", (HttpRequest r, string g) => With(r, a =>
            a.Operations.FirstOrDefault(o => S(o, "garment_id") == g && S(o, "request_key") == r.Query["request_key"].ToString()) is { } operation
                ? Json(Advance(a, operation)) : NotFound("请求")));
        api.MapGet("/garments/{g}/operations/{op}", (HttpRequest r, string g, string op) => With(r, a =>
            a.Operations.FirstOrDefault(o => S(o, "garment_id") == g && S(o, "operation_id") == op) is { } operation
                ? Json(Advance(a, operation)) : NotFound("任务")));
        api.MapPost("/garments/{g}/operations/{op}/resume", (HttpRequest r, string g, string op) => With(r, a =>
        {
            if (a.Packages.FirstOrDefault(p => S(p, "atlas_operation_id") == op) is { } package)
            {
                package["state"] = "ATLAS_READY";
                return Json(package);
            }
            return a.Operations.FirstOrDefault(o => S(o, "garment_id") == g && S(o, "operation_id") == op) is { } operation
                ? Json(Advance(a, operation)) : NotFound("任务");
        }));
        api.MapGet("/garments/{g}/activity", (HttpRequest r, string g) => With(r, a =>
            Items(a.Operations.Where(o => S(o, "garment_id") == g && !B(o, "dismissed")).Select(o =>
            {
                var item = (JsonObject)o.DeepClone();
                item.Remove("request");
                return item;
            }))));
        api.MapPost("/garments/{g}/activity/dismiss", async (HttpRequest r, string g) =>
        {
            var ids = A(await Body(r), "operation_ids");
            return With(r, a =>
            {
                foreach (var operation in a.Operations.Where(o => S(o, "garment_id") == g && ids.Contains(S(o, "operation_id"))
                                                                  && S(o, "state") is "FAILED" or "RESULT_UNKNOWN"))
                    operation["dismissed"] = true;
                return Results.NoContent();
            });
        });
        api.MapDelete("/garments/{g}/auto-boards/{op}", (HttpRequest r, string g, string op) => With(r, a =>
        {
            if (a.Operations.FirstOrDefault(o => S(o, "garment_id") == g && S(o, "operation_id") == op) is not { } operation) return NotFound("任务");
            operation["dismissed"] = true;
            return Results.NoContent();
        }));
        api.MapGet("/garments/{g}/styles", (HttpRequest r, string g) => With(r, a =>
            Items(a.Records.Where(x => S(x, "garment_id") == g && S(x, "kind") == "STYLE" && !B(x, "deleted")))));

        api.MapPost("/garment-jobs", async (HttpRequest r) =>
        {
            JsonNode? request;
            var references = 0;
            if (r.HasFormContentType)
            {
                var form = await r.ReadFormAsync();
                request = JsonNode.Parse(form["request"].ToString());
                references = form.Files.Count;
            }
            else request = await Body(r);
            return With(r, a =>
            {
                var garment = S(request, "garment_id");
                if (a.Garments.All(p => S(p, "garment_id") != garment)) return NotFound("商品");
                var key = S(request, "operation_key");
                if (!B(request, "force") && a.Jobs.LastOrDefault(j => S(j, "garment_id") == garment && S(j, "operation_key") == key
                                                                      && S(j, "operation") == S(request, "operation")) is { } existing)
                    return Json(existing);
                // A board job without material images fails unpaid; the styling analysis costs an analysis.
                var price = key != "garment.board" ? AnalysisCent : A(request, "material_image_ids").Length == 0 ? 0 : BoardCent;
                if (BillingEndpoints.Charge(r, price) is { } refused) return refused;
                var job = new JsonObject
                {
                    ["id"] = NewId(), ["garment_id"] = garment, ["operation_key"] = key, ["operation"] = S(request, "operation"), ["state"] = "PENDING",
                    ["style_id"] = S(request, "style_id"), ["material_image_ids"] = Arr(A(request, "material_image_ids")), ["references"] = references,
                    ["count"] = request?["count"]?.DeepClone(),
                };
                a.Jobs.Add(job);
                return Json(job);
            });
        });
        // As with operations, a pending job finishes on its first read. A board job gets a result
        // URL, or fails when it has no material images; any other job adds count style records (3
        // when absent) to the product.
        api.MapGet("/garment-jobs/{id}", (HttpRequest r, string id) => With(r, a =>
        {
            if (a.Jobs.FirstOrDefault(j => S(j, "id") == id) is not { } job) return NotFound("任务");
            if (S(job, "state") == "PENDING")
            {
                if (S(job, "operation_key") == "garment.board")
                {
                    if (A(job, "material_image_ids").Length == 0) { job["state"] = "FAILED"; job["error_message"] = "没有商品原图，未扣费。"; }
                    else job["result_image_url"] = "/api/v3/garment-jobs/" + id + "/result";
                }
                else Styles(a, S(job, "garment_id"), id, (int?)job["count"] ?? 3, "", "", []);
                if (S(job, "state") == "PENDING") job["state"] = "SUCCEEDED";
            }
            return Json(job);
        }));
        api.MapGet("/garment-jobs/{id}/result", (HttpRequest r, string id) => With(r, a =>
            a.Jobs.Any(j => S(j, "id") == id && S(j, "state") == "SUCCEEDED") ? Results.Bytes(BlankPng(720, 1280), "image/png") : NotFound("结果")));
    }

    // Looks and director sessions.

    private static JsonObject PlanLook(JsonNode request, int index, string style) => new()
    {
        ["index"] = index, ["scheme_id"] = $"{style}:{index}", ["concept"] = $"{style} · 方案 {index}", ["silhouette"] = index % 2 == 0 ? "修身" : "宽松",
        ["palette"] = Arr(["主色", $"点缀色 {index}"]), ["layers"] = Arr(["内搭", "外层"]), ["bottom"] = "同色系下装", ["shoes"] = "简约鞋款",
        ["bag"] = "小号手袋", ["accessories"] = "细链", ["hair_makeup"] = "自然妆容", ["body_fit_constraints"] = S(request, "gender") == "MALE" ? "男装版型" : "女装版型",
        ["variation_reason"] = $"第 {index} 套改变廓形与配色", ["plan_revision"] = 1, ["featured"] = index == 1,
        ["design_rationale"] = $"按风格 {style} 规划的第 {index} 套。", ["locked_items"] = new JsonArray([.. A(request, "saved_item_ids").Select(id => new JsonObject { ["item_id"] = id })]),
        ["presentation_plan"] = new JsonObject { ["background"] = "plain_studio", ["framing"] = "centered_full_body", ["flat_lay"] = false, ["text_allowlist"] = new JsonArray() },
        ["roles"] = PlanRoles(request, index, style), ["appearance_plan_id"] = NewId(),
    };

    /// <summary>The ten roles' plan of a look, read off the session's request and the companions (saved items) it locks.</summary>
    private static JsonObject PlanRoles(JsonNode request, int index, string style)
    {
        var companions = A(request, "saved_item_ids");
        return new JsonObject
        {
            ["style_analyst"] = $"风格 {style}，参考 {A(request, "source_ids").Length} 张商品图", ["creative_director"] = $"{style} · 方案 {index}",
            ["stylist"] = companions.Length == 0 ? "不锁定搭配品" : "锁定搭配品：" + string.Join("、", companions),
            ["body_fit"] = S(request, "gender") == "MALE" ? "男装版型" : "女装版型",
            ["grooming"] = S(request["model"], "model_id") is { Length: > 0 } model ? $"按模特 {model} 的妆发" : "自然妆容",
            ["art"] = "plain_studio", ["photo_light"] = "centered_full_body", ["color_post"] = $"主色，点缀色 {index}",
            ["compiler"] = $"第 {index}/{Math.Clamp((int?)request["count"] ?? 1, 1, 9)} 套", ["director_qa"] = $"第 {index} 套改变廓形与配色",
        };
    }

    private static void MapDirector(RouteGroupBuilder api)
    {
        api.MapPost("/garments/{g}/looks", async (HttpRequest r, string g) =>
        {
            var body = await Body(r);
            return With(r, a =>
            {
                if (a.Garments.All(p => S(p, "garment_id") != g)) return NotFound("商品");
                var key = S(body, "request_key");
                if (a.Records.FirstOrDefault(x => S(x, "garment_id") == g && S(x["payload"], "request_key") == key) is { } existing) return Json(existing);
                return Json(NewRecord(a, g, "LOOK", "", "", new JsonObject
                {
                    ["style_id"] = S(body, "style_id"), ["request_key"] = key, ["target_asset_ids"] = Arr(A(body, "target_asset_ids")),
                    ["variant_index"] = (int?)body?["variant_index"] ?? 1, ["variant_count"] = (int?)body?["variant_count"] ?? 1,
                }));
            });
        });
        api.MapPost("/garments/{g}/director-sessions", async (HttpRequest r, string g) =>
        {
            var body = await Body(r) as JsonObject ?? [];
            return With(r, a =>
            {
                if (a.Garments.All(p => S(p, "garment_id") != g)) return NotFound("商品");
                var key = S(body, "request_key");
                if (a.Sessions.FirstOrDefault(s => S(s, "garment_id") == g && S(s, "request_key") == key) is { } existing) return Json(existing);
                if (BillingEndpoints.Charge(r, AnalysisCent) is { } refused) return refused;
                var session = new JsonObject
                {
                    ["operation_id"] = NewId(), ["garment_id"] = g, ["request_key"] = key, ["kind"] = "DIRECTOR", ["state"] = "PENDING",
                    ["style_id"] = S(body, "style_id"), ["request"] = body,
                };
                a.Sessions.Add(session);
                a.Operations.Add(session);
                return Json(session);
            });
        });
        api.MapGet("/garments/{g}/director-sessions/{op}", (HttpRequest r, string g, string op) => With(r, a =>
        {
            if (a.Sessions.FirstOrDefault(s => S(s, "garment_id") == g && S(s, "operation_id") == op) is not { } session) return NotFound("方案");
            if (S(session, "state") == "PENDING")
            {
                var request = session["request"]!;
                session["looks"] = new JsonArray([.. Enumerable.Range(1, Math.Clamp((int?)request["count"] ?? 1, 1, 9)).Select(i => PlanLook(request, i, S(request, "style_id")))]);
                session["state"] = "PLANNED";
            }
            return Json(session);
        }));
        // The looks generated from the session so far: its look operations (finished as read), each with the index of the
        // planned look it was made for.
        api.MapGet("/garments/{g}/director-sessions/{op}/looks", (HttpRequest r, string g, string op) => With(r, a =>
            Json(new JsonObject { ["looks"] = new JsonArray([.. a.Operations.Where(o => S(o, "garment_id") == g && S(o, "kind") == "DIRECTOR_LOOK" && S(o["request"], "session") == op)
                .ToList().Select(o => { var look = Advance(a, o).DeepClone().AsObject(); look["look_index"] = o["request"]!["look_index"]?.DeepClone(); return look; })]) })));
        api.MapPatch("/garments/{g}/director-sessions/{op}/looks/{index:int}", async (HttpRequest r, string g, string op, int index) =>
        {
            var body = await Body(r);
            return With(r, a =>
            {
                var look = a.Sessions.FirstOrDefault(s => S(s, "garment_id") == g && S(s, "operation_id") == op)?["looks"]?.AsArray()
                    .FirstOrDefault(l => (int?)l?["index"] == index) as JsonObject;
                if (look is null) return NotFound("Look");
                if ((int?)body?["revision"] != (int?)look["plan_revision"]) return Conflict("方案已被修改，请刷新后重试。");
                foreach (var (name, value) in body?["changes"] as JsonObject ?? []) look[name] = value?.DeepClone();
                look["plan_revision"] = (int)look["plan_revision"]! + 1;
                return Json(new JsonObject { ["operation_id"] = op, ["look"] = look.DeepClone() });
            });
        });
        api.MapPost("/garments/{g}/director-sessions/{op}/looks/{index:int}/generate", async (HttpRequest r, string g, string op, int index) =>
        {
            var body = await Body(r);
            return With(r, a =>
            {
                if (a.Sessions.FirstOrDefault(s => S(s, "garment_id") == g && S(s, "operation_id") == op) is not { } session || session["looks"] is null)
                    return NotFound("方案");
                var planned = session["looks"]!.AsArray().FirstOrDefault(l => (int?)l?["index"] == index);
                var revision = (int?)planned?["plan_revision"];
                if (revision is null) return NotFound("Look");
                if (body?["plan_revision"] is { } asked && (int)asked != revision) return Conflict("方案已被修改，请刷新后重试。");
                return Operation(r, a, g, "DIRECTOR_LOOK", S(body, "request_key"), new JsonObject
                {
                    ["style_id"] = S(session, "style_id"), ["session"] = op, ["look_index"] = index,
                    ["source_ids"] = Arr(A(session["request"], "source_ids")), ["plan_look_id"] = S(planned, "appearance_plan_id"),
                });
            });
        });
        // A look's automatic review is of the board archived under it; there is none until one is. A planned look's
        // appearance_plan_id is the id its generated look is archived under.
        api.MapGet("/garments/{g}/looks/{look}/review", (HttpRequest r, string g, string look) => With(r, a =>
        {
            if (Record(a, g, look) is not { } record || S(record, "kind") != "LOOK")
                return a.Sessions.Any(s => S(s, "garment_id") == g && s["looks"] is JsonArray planned && planned.Any(l => S(l, "appearance_plan_id") == look))
                    ? Json(new JsonObject { ["latest_event"] = null }) : NotFound("搭配");
            var board = a.Records.LastOrDefault(x => S(x, "parent_id") == look && S(x, "asset_type") == "LOOK_BOARD" && !B(x, "deleted"));
            return Json(new JsonObject
            {
                ["latest_event"] = board is null ? null : new JsonObject
                {
                    ["conclusion"] = $"搭配图已归档：风格 {S(record["payload"], "style_id")}，参考 {A(record["payload"], "source_ids").Length} 张商品图。",
                    ["file"] = new JsonObject
                    {
                        ["name"] = S(board["payload"], "object_name"), ["size"] = S(board["payload"], "size_bytes"), ["impact"] = "这张搭配图",
                    },
                },
            });
        }));
        api.MapGet("/garments/{g}/looks/{look}/feedback", (HttpRequest r, string g, string look) => With(r, a =>
            Json(a.Feedback.GetValueOrDefault(g + "/" + look)?.DeepClone() ?? new JsonObject { ["found"] = false })));
        api.MapPut("/garments/{g}/looks/{look}/feedback", async (HttpRequest r, string g, string look) =>
        {
            var body = await Body(r) as JsonObject ?? [];
            return With(r, a =>
            {
                if (Record(a, g, look) is null) return NotFound("搭配");
                body["found"] = true;
                a.Feedback[g + "/" + look] = body;
                return Json(body);
            });
        });
    }

    // Material packages.

    private static JsonObject? Package(Account a, string g, string id) =>
        a.Packages.FirstOrDefault(p => S(p, "garment_id") == g && S(p, "package_id") == id);

    private static void Settle(JsonObject package)
    {
        var chosen = A(package, "selected_item_ids");
        var items = package["items"]!.AsArray().Where(i => chosen.Contains(S(i, "item_id")) && !B(i, "hidden")).ToList();
        if (items.Count > 0 && items.All(i => S(i, "state") == "SUCCEEDED")) package["state"] = "SUCCEEDED";
    }

    private static void MapMaterials(RouteGroupBuilder api)
    {
        api.MapGet("/garments/{g}/material-packages", (HttpRequest r, string g) => With(r, a => Items(a.Packages.Where(p => S(p, "garment_id") == g))));
        api.MapPost("/garments/{g}/material-packages", async (HttpRequest r, string g) =>
        {
            var board = S(await Body(r), "board_id");
            return With(r, a =>
            {
                if (Record(a, g, board) is not { } record) return NotFound("搭配图");
                a.Packages.RemoveAll(p => S(p, "garment_id") == g && S(p, "board_id") == board);
                var target = S(Product(a, g), "target_scope") == "LOWER" ? ("BOTTOM", "TOP") : ("TOP", "BOTTOM");
                var categories = new[] { ("MODEL", "模特"), (target.Item1, "目标商品"), (target.Item2, "搭配单品"), ("SHOES", "鞋") };
                var package = new JsonObject
                {
                    ["package_id"] = NewId(), ["garment_id"] = g, ["board_id"] = board, ["look_id"] = S(record, "parent_id"),
                    ["name"] = "素材包 · " + board[..8], ["state"] = "RECOGNIZED", ["favorite"] = false,
                    ["items"] = new JsonArray([.. categories.Select(c => new JsonObject
                    {
                        ["item_id"] = NewId(), ["category"] = c.Item1, ["name"] = c.Item2, ["state"] = "DRAFT", ["recognized"] = true,
                    })]),
                };
                a.Packages.Add(package);
                return Json(package);
            });
        });
        api.MapPost("/garments/{g}/material-packages/{p}/extract", async (HttpRequest r, string g, string p) =>
        {
            var ids = A(await Body(r), "item_ids");
            return With(r, a =>
            {
                if (Package(a, g, p) is not { } package) return NotFound("素材包");
                var items = package["items"]!.AsArray();
                if (ids.Length is < 1 or > 8 || ids.Any(id => items.All(i => S(i, "item_id") != id))) return Conflict("所选素材无效。");
                if (BillingEndpoints.Charge(r, BoardCent) is { } refused) return refused;
                var columns = (int)Math.Ceiling(Math.Sqrt(ids.Length));
                var rows = (int)Math.Ceiling(ids.Length / (double)columns);
                var atlas = NewRecord(a, g, "ASSET", "MATERIAL_ATLAS", S(package, "board_id"), new JsonObject(), BlankPng(columns * 256, rows * 256));
                foreach (var item in items.Where(i => ids.Contains(S(i, "item_id")))) item!["state"] = "ATLAS_READY";
                package["state"] = "ATLAS_READY";
                package["crop_mode"] = "GRID";
                package["grid_columns"] = columns;
                package["grid_rows"] = rows;
                package["selected_item_ids"] = Arr(ids);
                package["atlas_asset_id"] = S(atlas, "record_id");
                package["atlas_operation_id"] = NewId();
                return Json(package);
            });
        });
        api.MapPatch("/garments/{g}/material-packages/{p}", async (HttpRequest r, string g, string p) =>
        {
            var body = await Body(r) as JsonObject ?? [];
            return With(r, a =>
            {
                if (Package(a, g, p) is not { } package) return NotFound("素材包");
                foreach (var name in new[] { "name", "favorite" }) if (body[name] is { } value) package[name] = value.DeepClone();
                return Json(package);
            });
        });
        api.MapPatch("/garments/{g}/material-packages/{p}/items/{i}", async (HttpRequest r, string g, string p, string i) =>
        {
            var body = await Body(r) as JsonObject ?? [];
            return With(r, a =>
            {
                if (Package(a, g, p)?["items"]?.AsArray().FirstOrDefault(x => S(x, "item_id") == i) is not JsonObject item) return NotFound("素材");
                foreach (var name in new[] { "name", "category", "hidden" }) if (body[name] is { } value) item[name] = value.DeepClone();
                if ((S(body, "asset_id") is { Length: > 0 } asset ? asset : S(body, "uploaded_asset_id")) is { Length: > 0 } linked)
                {
                    if (Record(a, g, linked) is null) return NotFound("素材图");
                    item["asset_id"] = linked;
                    item["state"] = "SUCCEEDED";
                }
                Settle(Package(a, g, p)!);
                return Json(Package(a, g, p));
            });
        });
        api.MapPost("/garments/{g}/material-packages/{p}/items", async (HttpRequest r, string g, string p) =>
        {
            var body = await Body(r);
            return With(r, a =>
            {
                if (Package(a, g, p) is not { } package) return NotFound("素材包");
                if (Record(a, g, S(body, "uploaded_asset_id")) is null) return NotFound("素材图");
                package["items"]!.AsArray().Add(new JsonObject
                {
                    ["item_id"] = NewId(), ["category"] = S(body, "category"), ["name"] = S(body, "name"), ["state"] = "SUCCEEDED",
                    ["asset_id"] = S(body, "uploaded_asset_id"), ["recognized"] = false,
                });
                return Json(package);
            });
        });
    }

    // Outputs.

    /// <summary>A white RGB PNG of the given size.</summary>
    internal static byte[] BlankPng(int width, int height)
    {
        // Every image output of this stub is this all-white picture rather than a generated one:
        // boards, style references, material atlases and job results alike.
        var row = new byte[1 + width * 3];
        Array.Fill(row, (byte)255, 1, width * 3);
        using var pixels = new MemoryStream();
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            for (var y = 0; y < height; y++) zlib.Write(row);
        using var png = new MemoryStream();
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        var header = new byte[13];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, width);
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8;
        header[9] = 2;
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", pixels.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    private static void Chunk(Stream png, string type, byte[] data)
    {
        var length = new byte[4];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(length, data.Length);
        png.Write(length);
        var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        png.Write(body);
        var crc = 0xFFFFFFFFu;
        foreach (var b in body)
        {
            crc ^= b;
            for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
        }
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(length, crc ^ 0xFFFFFFFFu);
        png.Write(length);
    }

    /// <summary>A white 9:16 video of the given length made with ffmpeg; null when ffmpeg cannot run.</summary>
    internal static byte[]? BlankVideo(int seconds)
    {
        // Videos come from a local ffmpeg run, not from a cloud renderer. On a machine without
        // ffmpeg, Process.Start throws Win32Exception, the method gives null, and the VIDEO
        // operation turns FAILED with the ffmpeg message.
        var path = Path.Combine(Path.GetTempPath(), "standin-" + NewId() + ".mp4");
        try
        {
            using var process = Process.Start(new ProcessStartInfo("ffmpeg",
                ["-y", "-v", "error", "-f", "lavfi", "-i", $"color=c=white:s=360x640:d={seconds}", "-pix_fmt", "yuv420p", path])
            { RedirectStandardError = true, UseShellExecute = false });
            if (process is null) return null;
            process.StandardError.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode == 0 && File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return null;
        }
        finally
        {
            File.Delete(path);
        }
    }
}
