// Stand-in for the cloud's style-match service (api/style-match/…): grading the team's products
// against a style, and the recipe batches of outfit images. The products are the team's garment
// library and the style comes from the style library, both read through this host's own API with the
// caller's token. A new matching run is taken from the balance (50 a product not graded before, refused
// when short) and finishes when it is read; a product's grades come from the characters
// its name and colours share with the style's name and description. Recipe batches are made by a test's
// own POST (the app's submission of one is not in its code); a read moves each image one step on, a
// finished image being kept as an outfit board record of its product in the garment library.
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace CloudStandIn;

internal static class StyleMatchEndpoints
{
    private const int PriceCent = 50;
    private static readonly HttpClient Http = new();
    private static readonly string[] Grades = ["LOW", "MEDIUM", "HIGH"];

    public static void Map(WebApplication app)
    {
        var book = AccountBook.Of(app);
        var runs = new List<JsonObject>();
        var batches = new Dictionary<string, JsonObject>();
        var api = app.MapGroup("/api/style-match");
        string? Owner(HttpRequest request) => book.Locked(() => book.Principal(request))?.Account.Id.ToString();
        IResult Unsigned() => Error(401, "请先登录。");

        api.MapPost("/matchings", async (HttpRequest request, JsonObject body) =>
        {
            if (Owner(request) is not { } owner) return Unsigned();
            var styleId = S(body, "styleId");
            var style = await ReadAsync(request, "api/style-library/styles/" + Uri.EscapeDataString(styleId));
            if (style is null) return Error(404, "风格不存在。");
            var products = new List<JsonObject>();
            foreach (var garment in (await ReadAsync(request, "api/v3/garments"))?["items"]?.AsArray() ?? [])
            {
                var id = S(garment, "garment_id");
                var colors = (await ReadAsync(request, $"api/v3/garments/{id}/attributes"))?["attributes"]?["colors"]?.AsArray() ?? [];
                products.Add(new JsonObject { ["garment_id"] = id, ["name"] = S(garment, "name"), ["group_id"] = S(garment, "group_id"), ["colors"] = Texts(colors.Select(c => S(c, "name"))) });
            }
            if (body["maxProducts"]?.GetValue<int>() is int max and > 0) products = products.Take(max).ToList();
            var styleText = S(style, "name") + S(style, "summary");
            lock (runs)
            {
                var earlier = runs.Where(r => S(r, "_owner") == owner && S(r, "style_id") == styleId).ToList();
                foreach (var product in products)
                {
                    product["cached"] = earlier.Any(r => S(r, "status") == "SUCCEEDED" && r["items"]!.AsArray()
                        .Any(i => S(i, "_key") == Key(product, styleText)));
                    product["price_cent"] = product["cached"]!.GetValue<bool>() ? 0 : PriceCent;
                }
                if (body["dryRun"]?.GetValue<bool>() == true)
                    return Results.Json(new JsonObject { ["batchId"] = "", ["status"] = "preview", ["products"] = Arr(products) });
                var pool = Fingerprint(styleText + string.Join("|", products.Select(p => Key(p, styleText))));
                // An unchanged product pool gives the style's earlier run back instead of a new one.
                if (earlier.LastOrDefault(r => S(r, "_pool") == pool) is not { } run)
                {
                    if (BillingEndpoints.Charge(request, products.Sum(p => p["price_cent"]!.GetValue<int>())) is { } refused) return refused;
                    run = new JsonObject
                    {
                        ["batch_id"] = Guid.NewGuid().ToString("N"), ["style_id"] = styleId, ["status"] = "RUNNING", ["_owner"] = owner,
                        // The garment group the report is applied to: the one most of its products are in.
                        ["group_id"] = products.GroupBy(p => S(p, "group_id")).MaxBy(g => g.Count())?.Key,
                        ["_pool"] = pool, ["threshold"] = body["threshold"]?.DeepClone(), ["created_at"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                        ["total_price_cent"] = products.Sum(p => p["price_cent"]!.GetValue<int>()),
                        ["items"] = Arr(products.Select(p => new JsonObject
                        {
                            ["garment_id"] = S(p, "garment_id"), ["name"] = S(p, "name"), ["status"] = "QUEUED", ["cached"] = p["cached"]!.DeepClone(),
                            ["price_cent"] = p["price_cent"]!.DeepClone(), ["_key"] = Key(p, styleText),
                            ["_grade"] = Grade(p, styleText, style["linkedItems"]?.AsArray().Select(i => S(i, "name")) ?? []),
                        })),
                    };
                    runs.Add(run);
                }
                return Matching(run);
            }
        });
        api.MapGet("/matchings/{id}", (HttpRequest request, string id) => WithRun(request, id, run => Matching(Finish(run))));
        api.MapGet("/styles/{styleId}/reports", (HttpRequest request, string styleId) =>
        {
            if (Owner(request) is not { } owner) return Unsigned();
            lock (runs)
                return Results.Json(Arr(runs.Where(r => S(r, "_owner") == owner && S(r, "style_id") == styleId).Reverse()
                    .Skip(int.TryParse(request.Query["offset"], out var offset) ? offset : 0)
                    .Take(int.TryParse(request.Query["limit"], out var limit) ? limit : 100).Select(run => Report(Finish(run)))));
        });
        api.MapGet("/styles/{styleId}/reports/{id}", (HttpRequest request, string styleId, string id) =>
            WithRun(request, id, run => S(run, "style_id") == styleId ? Results.Json(Report(Finish(run))) : Error(404, "分析批次不存在。")));

        IResult WithRun(HttpRequest request, string id, Func<JsonObject, IResult> handle)
        {
            if (Owner(request) is not { } owner) return Unsigned();
            lock (runs)
                return runs.FirstOrDefault(r => S(r, "batch_id") == id && S(r, "_owner") == owner) is { } run ? handle(run) : Error(404, "分析批次不存在。");
        }

        api.MapPost("/recipe-batches", (HttpRequest request, JsonObject body) =>
        {
            if (Owner(request) is not { } owner) return Unsigned();
            var samples = body["sample_count"]?.GetValue<int>() ?? 1;
            var batch = new JsonObject
            {
                ["batch_id"] = Guid.NewGuid().ToString("N"), ["style_id"] = S(body, "style_id"), ["status"] = "SAMPLING", ["_owner"] = owner,
                ["workflow_version"] = body["workflow_version"]?.DeepClone() ?? 1, ["unit_price_cent"] = body["unit_price_cent"]?.DeepClone() ?? PriceCent,
                ["approved"] = false,
                ["items"] = Arr((body["garment_ids"]?.AsArray() ?? []).Select((garment, index) => new JsonObject
                {
                    ["item_id"] = Guid.NewGuid().ToString("N"), ["garment_id"] = garment?.ToString(), ["asset_id"] = "",
                    ["sample"] = index < samples, ["state"] = index < samples ? "SUBMITTED" : "HELD",
                })),
            };
            lock (batches) batches[S(batch, "batch_id")] = batch;
            return Results.Json(Snapshot(batch));
        });
        api.MapGet("/recipe-batches/{id}", (HttpRequest request, string id) => GarmentEndpoints.With(request, library => WithBatch(request, id, batch =>
        {
            Step(batch, library);
            return Results.Json(Snapshot(batch));
        })));
        api.MapPost("/recipe-batches/{id}/approve", (HttpRequest request, string id, JsonObject body) => WithBatch(request, id, batch =>
        {
            if (S(batch, "status") != "AWAITING_APPROVAL") return Error(409, "样图尚未全部完成，不能放行。");
            if (S(body, "sampleFingerprint") != S(Snapshot(batch), "sample_fingerprint")) return Error(409, "样图已变化，请重新查看后再放行。");
            Move(batch, "HELD", "READY");
            batch["approved"] = true;
            batch["status"] = "RUNNING";
            return Results.Json(Snapshot(batch));
        }));
        api.MapPost("/recipe-batches/{id}/stop", (HttpRequest request, string id) => WithBatch(request, id, batch =>
        {
            Move(batch, "HELD", "STOPPED");
            Move(batch, "READY", "STOPPED");
            batch["status"] = "STOPPED";
            return Results.Json(Snapshot(batch));
        }));
        api.MapPost("/recipe-batches/{id}/resume", (HttpRequest request, string id) => WithBatch(request, id, batch =>
        {
            if (S(batch, "status") == "STOPPED")
            {
                var approved = batch["approved"]!.GetValue<bool>();
                Move(batch, "STOPPED", approved ? "READY" : "HELD");
                batch["status"] = approved ? "RUNNING" : "AWAITING_APPROVAL";
            }
            return Results.Json(Snapshot(batch));
        }));

        IResult WithBatch(HttpRequest request, string id, Func<JsonObject, IResult> handle)
        {
            if (Owner(request) is not { } owner) return Unsigned();
            lock (batches)
                return batches.TryGetValue(id, out var batch) && S(batch, "_owner") == owner ? handle(batch) : Error(404, "批次不存在。");
        }
    }

    /// <summary>A read finishes a running match: every product gets its grades.</summary>
    private static JsonObject Finish(JsonObject run)
    {
        if (S(run, "status") != "RUNNING") return run;
        foreach (var item in run["items"]!.AsArray())
        {
            item!["status"] = "SUCCEEDED";
            item["result"] = item["_grade"]!.DeepClone();
        }
        run["status"] = "SUCCEEDED";
        return run;
    }

    private static IResult Matching(JsonObject run) =>
        Results.Json(new JsonObject { ["batchId"] = S(run, "batch_id"), ["status"] = S(run, "status").ToLowerInvariant(), ["products"] = null });

    private static JsonObject Report(JsonObject run)
    {
        var report = Public(run);
        report["items"] = Arr(run["items"]!.AsArray().Select(item => Public(item!.AsObject())));
        return report;
    }

    /// <summary>The grades of a product: how much of its name (and of each colour) the style's words share.</summary>
    private static JsonObject Grade(JsonObject product, string styleText, IEnumerable<string> styleItems)
    {
        var name = S(product, "name");
        string Of(string text, string against)
        {
            var chars = text.Where(char.IsLetterOrDigit).Distinct().ToArray();
            var shared = chars.Count(against.Contains);
            return chars.Length == 0 ? "INSUFFICIENT" : Grades[shared * 2 >= chars.Length ? 2 : shared * 5 >= chars.Length ? 1 : 0];
        }
        var intrinsic = Of(name, styleText);
        var styling = Of(name, styleText + string.Concat(styleItems));
        var shared = string.Concat(name.Where(c => char.IsLetterOrDigit(c) && styleText.Contains(c)).Distinct());
        return new JsonObject
        {
            ["intrinsic_grade"] = intrinsic, ["styling_grade"] = styling, ["confidence"] = intrinsic == "INSUFFICIENT" ? "LOW" : "MEDIUM",
            ["summary"] = $"{name} 与风格共有「{shared}」。",
            ["evidence"] = shared.Length > 0 ? Texts([$"名称与风格共有：{shared}"]) : new JsonArray(),
            ["mismatches"] = shared.Length > 0 ? new JsonArray() : Texts(["名称与风格没有共同之处"]),
            ["suggestions"] = new JsonArray(),
            ["colors"] = Arr(product["colors"]!.AsArray().Select(color =>
            {
                // A colour fits no better than its product does.
                var own = Of(color!.ToString(), styleText);
                var grade = own == "INSUFFICIENT" || intrinsic == "INSUFFICIENT" ? "INSUFFICIENT"
                    : Grades[Math.Min(Array.IndexOf(Grades, own), Array.IndexOf(Grades, intrinsic))];
                return new JsonObject
                {
                    ["name"] = color.ToString(), ["intrinsic_grade"] = grade, ["styling_grade"] = grade, ["confidence"] = "MEDIUM",
                    ["summary"] = $"{color} · {name}", ["evidence"] = new JsonArray(), ["mismatches"] = new JsonArray(), ["suggestions"] = new JsonArray(),
                };
            })),
        };
    }

    /// <summary>A read moves each recipe image one step: READY → SUBMITTED → SUCCEEDED (FAILED for a product gone from
    /// the library); the batch follows its images.</summary>
    private static void Step(JsonObject batch, GarmentEndpoints.Account library)
    {
        foreach (var item in batch["items"]!.AsArray())
            switch (S(item, "state"))
            {
                case "SUBMITTED":
                    var asset = GarmentEndpoints.RecipeImage(library, S(item, "garment_id"), S(batch, "style_id"), S(batch, "batch_id"));
                    item!["state"] = asset is null ? "FAILED" : "SUCCEEDED";
                    item["asset_id"] = asset ?? "";
                    break;
                case "READY": item!["state"] = "SUBMITTED"; break;
            }
        var states = batch["items"]!.AsArray().Select(i => S(i, "state")).ToArray();
        if (states.Any(s => s is "READY" or "SUBMITTED")) return;
        batch["status"] = S(batch, "status") switch
        {
            "SAMPLING" => "AWAITING_APPROVAL",
            "RUNNING" => "SUCCEEDED",
            var same => same,
        };
    }

    private static void Move(JsonObject batch, string from, string to)
    {
        foreach (var item in batch["items"]!.AsArray().Where(i => S(i, "state") == from)) item!["state"] = to;
    }

    private static JsonObject Snapshot(JsonObject batch)
    {
        var view = Public(batch);
        var items = batch["items"]!.AsArray();
        var samples = items.Where(i => i!["sample"]!.GetValue<bool>()).ToArray();
        view["sample_ids"] = Texts(samples.Select(i => S(i, "item_id")));
        view["sample_fingerprint"] = Fingerprint(string.Join("|", samples.Select(i => $"{S(i, "item_id")}:{S(i, "asset_id")}:{S(i, "state")}")));
        view["held"] = items.Count(i => S(i, "state") == "HELD");
        view["remaining_cost_cent"] = items.Count(i => S(i, "state") is "HELD" or "READY") * batch["unit_price_cent"]!.GetValue<int>();
        return view;
    }

    /// <summary>A GET on this host's own API as the caller; null for a missing record.</summary>
    private static async Task<JsonNode?> ReadAsync(HttpRequest request, string path)
    {
        using var call = new HttpRequestMessage(HttpMethod.Get, $"{request.Scheme}://{request.Host}/{path}");
        call.Headers.Authorization = AuthenticationHeaderValue.Parse(request.Headers.Authorization.ToString());
        using var response = await Http.SendAsync(call);
        return response.IsSuccessStatusCode ? JsonNode.Parse(await response.Content.ReadAsStringAsync()) : null;
    }

    private static string Key(JsonObject product, string styleText) =>
        Fingerprint(styleText + "|" + S(product, "name") + "|" + product["colors"]!.ToJsonString());

    private static string Fingerprint(string text) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)))[..16];

    private static JsonObject Public(JsonObject record)
    {
        var view = new JsonObject();
        foreach (var (key, value) in record)
            if (!key.StartsWith('_')) view[key] = value?.DeepClone();
        return view;
    }

    private static string S(JsonNode? node, string key) => node?[key] is JsonValue value ? value.ToString() : "";

    private static JsonArray Arr(IEnumerable<JsonNode?> values) => new([.. values]);

    private static JsonArray Texts(IEnumerable<string> values) => new([.. values.Select(v => (JsonNode?)JsonValue.Create(v))]);

    private static IResult Error(int status, string message) => Results.Json(new { message }, statusCode: status);
}
