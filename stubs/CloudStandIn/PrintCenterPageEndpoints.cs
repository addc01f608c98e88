// Stand-in for the print center routes its page calls beyond calibration and packages: blanks saved by
// the batch import, archived, restored or deleted; styles moved to the recycle bin and exported to the
// catalog (a product of the caller's garment library, made through this host's garment routes); the
// account's brands; the quote; the reference analysis (built from the reference photo's colours); blank
// recommendations, the L-size pre-calibration, the artwork banks, AI detection and the cut-out mask (from
// the blanks, photos and anchors themselves); and generation jobs, kept until polled, whose result is a
// print of the reference's palette at the requested size added to the design library. Analyses,
// detections, cut-outs and jobs are charged to the account's balance.
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using SkiaSharp;
using static CloudStandIn.AccountEndpoints;
using static CloudStandIn.BillingEndpoints;

namespace CloudStandIn;

internal static partial class PrintEndpoints
{
    private const int PriceCent = 200, AnalysisCent = 20;
    private static readonly HttpClient Http = new();

    private static void MapPrintCenterPage(WebApplication app, RouteGroupBuilder print, PrintCenter center)
    {
        var book = AccountBook.Of(app);
        var ledger = Ledger.Of(app);
        var brands = new Dictionary<string, Stored>();
        var jobs = new Dictionary<string, Stored>();
        IResult Signed(HttpRequest request, Func<AccountBook.Who, IResult> action) =>
            book.Locked(() => book.Principal(request) is { } who ? action(who) : Fail(401, "请先登录。"));
        Stored? Own(Dictionary<string, Stored> rows, string id, AccountBook.Account owner) =>
            rows.TryGetValue(id, out var row) && row.Owner == owner ? row : null;

        print.MapPost("/blanks", (HttpRequest request, JsonObject body) => Signed(request, who =>
        {
            var id = center.NextId("blank");
            center.Blanks[id] = new Stored(who.Account, new JsonObject { ["id"] = id, ["revision"] = 1, ["status"] = "active", ["payload"] = Payload(body) });
            return Results.Json(center.Blanks[id].Row);
        }));
        foreach (var (action, status) in new[] { ("archive", "archived"), ("restore", "active") })
            print.MapPost("/blanks/{id}/" + action, (HttpRequest request, string id) => Signed(request, who =>
            {
                if (Own(center.Blanks, id, who.Account) is not { } blank) return Fail(404, "没有这个胚衫。");
                blank.Row["status"] = status;
                return Results.Json(blank.Row);
            }));
        print.MapDelete("/blanks/{id}", (HttpRequest request, string id) => Signed(request, who =>
            Own(center.Blanks, id, who.Account) is null ? Fail(404, "没有这个胚衫。") : Results.Json(new { deleted = center.Blanks.Remove(id) })));

        foreach (var (action, status) in new[] { ("trash", "trashed"), ("restore", "draft") })
            print.MapPost("/styles/{id}/" + action, (HttpRequest request, string id) => Signed(request, who =>
            {
                if (Own(center.Styles, id, who.Account) is not { } style) return Fail(404, "没有这个款式。");
                style.Row["status"] = status; style.Row["updated_at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                return Results.Json(style.Row);
            }));
        // The export makes the style a product of the caller's garment library, through this host's own garment
        // routes, with its previews as the product's photos.
        print.MapPost("/styles/{id}/catalog-export", async (HttpRequest request, string id, JsonObject body) =>
        {
            JsonObject? payload = null;
            var photos = new List<(byte[] Bytes, string Name)>();
            var refused = Signed(request, who =>
            {
                if (Own(center.Styles, id, who.Account) is not { } style) return Fail(404, "没有这个款式。");
                if (style.Row["status"]?.ToString() != "confirmed") return Fail(409, "请先确认款式。");
                payload = style.Row["payload"]!.AsObject();
                photos.AddRange((payload["previews"] as JsonArray ?? []).Select(preview => center.Files[preview!["file_id"]!.ToString()]).Select(file => (file.Bytes, file.Name)));
                return Results.Ok();
            });
            if (payload is null) return refused;
            var name = body["name"]?.ToString() is { Length: > 0 } given ? given : payload["name"]?.ToString() ?? "";
            using var made = await Garments(request, "api/v3/garments", JsonContent.Create(new { name, group_id = body["group_id"]?.ToString(), target_scope = payload["blank_snapshot"]?["target_scope"]?.ToString() }));
            var product = JsonNode.Parse(await made.Content.ReadAsStringAsync())!.AsObject();
            if (!made.IsSuccessStatusCode) return Fail((int)made.StatusCode, product["message"]?.ToString() ?? "");
            foreach (var (bytes, file) in photos)
            {
                using var form = new MultipartFormDataContent { { new StringContent("{\"asset_type\":\"PRODUCT_SOURCE\"}"), "request" }, { new ByteArrayContent(bytes) { Headers = { ContentType = new("image/png") } }, "file", file } };
                (await Garments(request, $"api/v3/garments/{product["garment_id"]}/assets", form)).Dispose();
            }
            product["style_id"] = id;
            return Results.Json(product);
        });

        print.MapGet("/brands", (HttpRequest request) => Signed(request, who => Results.Json(new { items = Rows(brands, who.Account) })));
        print.MapPost("/brands", (HttpRequest request, JsonObject body) => Signed(request, who =>
        {
            if (Rows(brands, who.Account).Length >= 3) return Fail(409, "每个客户最多 3 个品牌。");
            var id = center.NextId("brand");
            brands[id] = new Stored(who.Account, Brand(id, body));
            return Results.Json(brands[id].Row);
        }));
        print.MapPut("/brands/{id}", (HttpRequest request, string id, JsonObject body) => Signed(request, who =>
        {
            if (Own(brands, id, who.Account) is null) return Fail(404, "没有这个品牌。");
            brands[id] = new Stored(who.Account, Brand(id, body));
            return Results.Json(brands[id].Row);
        }));
        print.MapDelete("/brands/{id}", (HttpRequest request, string id) => Signed(request, who =>
            Own(brands, id, who.Account) is null ? Fail(404, "没有这个品牌。") : Results.Json(new { deleted = brands.Remove(id) })));

        print.MapGet("/quote", (HttpRequest request) => Signed(request, _ => Results.Json(new { price_cent = PriceCent, analysis_cent = AnalysisCent, model = "print-standin" })));
        // Every approved L-size front of the account's active blanks, with a print sized to 80% of its printable box.
        print.MapPost("/recommendations", (HttpRequest request, JsonObject body) => Signed(request, who => Results.Json(new
        {
            recommendations = Rows(center.Blanks, who.Account).Where(blank => blank["status"]?.ToString() == "active")
                .SelectMany(blank => (blank["payload"]?["variants"] as JsonArray ?? []).OfType<JsonObject>().Select(variant => (blank, variant)))
                .Where(pair => pair.variant["front"]?["approved"]?.GetValue<bool>() == true && (int?)pair.variant["front"]?["calibration_version"] == 3
                    && pair.variant["front"]?["printable_box"] is JsonArray { Count: 4 } && (double?)pair.variant["front"]?["px_per_cm_x"] > 0)
                .Select(pair =>
                {
                    var front = pair.variant["front"]!;
                    var box = front["printable_box"]!.AsArray().Select(x => (double)x!).ToArray();
                    double perCmX = (double)front["px_per_cm_x"]!, perCmY = (double?)front["px_per_cm_y"] ?? perCmX;
                    var color = pair.variant["color"]?.ToString() ?? "";
                    return new
                    {
                        blank_id = pair.blank["id"]!.ToString(), name = pair.blank["payload"]?["name"]?.ToString() ?? "", color,
                        file_id = front["file_id"]?.ToString() ?? "",
                        width_cm = Math.Round((box[2] - box[0]) / perCmX * 0.8, 1).ToString(System.Globalization.CultureInfo.InvariantCulture),
                        offset_cm = Math.Round((box[3] - box[1]) / perCmY * 0.1, 1).ToString(System.Globalization.CultureInfo.InvariantCulture),
                        process = color.IndexOfAny(['黑', '深', '藏', '灰']) >= 0 ? "dark" : "light",
                        reasons = new[] { "L 码标定已确认", "适合「" + body["style_name"] + "」" },
                    };
                }),
        })));
        print.MapPost("/analyze", (HttpRequest request, JsonObject body) => Signed(request, who =>
        {
            var fileId = (body["paths"] as JsonArray)?.FirstOrDefault()?.ToString() ?? "";
            if (!center.Files.TryGetValue(fileId, out var file) || file.Owner != who.Account) return Fail(400, "参考图不存在。");
            using var photo = SKBitmap.Decode(file.Bytes);
            if (photo is null) return Fail(400, "参考图无法解码。");
            if (Deduct(ledger, who, AnalysisCent) is { } refused) return refused;
            var palette = Palette(photo);
            return Results.Json(new
            {
                analysisId = center.NextId("analysis"), analysisCent = AnalysisCent, cached = false,
                analysis = new { print = new { present = palette.Length > 1 }, palette = palette.Select(hex => new { hex }), mode_recommendation = palette.Length > 1 ? "replicate" : "innovate" },
            });
        }));

        // The account's artwork banks: one per blank, holding its photos, with the detection profile of its garment scope.
        print.MapGet("/ai/artwork-banks", (HttpRequest request) => Signed(request, who => Results.Json(new
        {
            presets = Rows(center.Blanks, who.Account).Select(blank => new
            {
                id = blank["id"]!.ToString(), name = blank["payload"]?["name"]?.ToString() ?? "",
                profileId = blank["payload"]?["target_scope"]?.ToString() is { Length: > 0 } scope ? scope : "UPPER",
                fileIds = (blank["payload"]?["variants"] as JsonArray ?? []).SelectMany(variant => new[] { variant?["front"]?["file_id"], variant?["back"]?["file_id"] }).OfType<JsonNode>().Select(file => file.ToString()),
            }),
        })));
        print.MapGet("/ai/profiles/{id}", (HttpRequest request, string id) => Signed(request, _ => Results.Json(new { id, settings = Profile(id) })));
        // AI detection on a photo: the garment's box as the pre-calibration finds it, the chest ruler a quarter down
        // across it, the length ruler down its middle, and the printable box where the profile puts it in the garment.
        print.MapPost("/calibration/detect", (HttpRequest request, JsonObject body) => Signed(request, who =>
        {
            using var photo = center.Files.TryGetValue(body["file_id"]?.ToString() ?? "", out var file) && file.Owner == who.Account ? SKBitmap.Decode(file.Bytes) : null;
            if (photo is null) return Fail(400, "底图无法读取。");
            if (Deduct(ledger, who, AnalysisCent) is { } refused) return refused;
            var (left, top, right, bottom) = GarmentBox(photo);
            var profile = Profile(body["profile_id"]?.ToString() ?? "UPPER");
            double width = right - left, height = bottom - top, inset = (double)profile["side_inset"]!, chest = top + height / 4, middle = (left + right) / 2.0;
            return Results.Json(new
            {
                calibrated_image = new { width = photo.Width, height = photo.Height },
                candidates = new[]
                {
                    new
                    {
                        body_box = new double[] { left, top, right, bottom }, center_x = middle, neck_y = top,
                        printable_box = new[] { left + width * inset, top + height * (double)profile["top"]!, right - width * inset, top + height * (double)profile["bottom"]! },
                        chest_reference = new { x1 = left, y1 = chest, x2 = right, y2 = chest }, length_reference = new { x1 = middle, y1 = top, x2 = middle, y2 = bottom },
                    },
                },
            });
        }));
        // AI cut-out: a mask of the photo's size, opaque over the garment's box that the anchors give (thousandths of the photo).
        print.MapPost("/photo/segment", (HttpRequest request, JsonObject body) => Signed(request, who =>
        {
            var box = (body["box"] as JsonArray ?? []).Select(value => (double?)value ?? 0).ToArray();
            int width = (int?)body["width"] ?? 0, height = (int?)body["height"] ?? 0;
            if (box.Length != 4 || width < 1 || height < 1) return Fail(400, "抠图范围无效。");
            if (Deduct(ledger, who, AnalysisCent) is { } refused) return refused;
            using var mask = new SKBitmap(width, height);
            mask.Erase(SKColors.Transparent);
            using (var canvas = new SKCanvas(mask))
            using (var paint = new SKPaint { Color = SKColors.White })
                canvas.DrawRect(new SKRect((float)(box[0] * width / 1000), (float)(box[1] * height / 1000), (float)(box[2] * width / 1000), (float)(box[3] * height / 1000)), paint);
            return Results.Json(new { mask_png_base64 = Convert.ToBase64String(Png(mask)) });
        }));

        // L-size pre-calibration: the garment is the box of pixels unlike the photo's corner; neck at its top,
        // chest line a quarter down across it, length line down its middle (0-1000 per axis).
        print.MapPost("/calibration/analyze", (HttpRequest request, JsonObject body) => Signed(request, who =>
        {
            var images = (body["images"] as JsonArray ?? []).OfType<JsonObject>().ToArray();
            if (Deduct(ledger, who, AnalysisCent * images.Length) is { } refused) return refused;
            return Results.Json(new
            {
                cached = false,
                items = images.Select((image, index) =>
                {
                    var fileId = image["fileId"]?.ToString() ?? "";
                    using var photo = center.Files.TryGetValue(fileId, out var file) && file.Owner == who.Account ? SKBitmap.Decode(file.Bytes) : null;
                    if (photo is null) return (object)new { fileId, imageIndex = index + 1, ok = false, error = "底图无法读取" };
                    var (left, top, right, bottom) = GarmentBox(photo);
                    double X(int x) => Math.Round(x * 1000.0 / photo.Width);
                    double Y(int y) => Math.Round(y * 1000.0 / photo.Height);
                    var chest = top + (bottom - top) / 4;
                    return new
                    {
                        fileId, imageIndex = index + 1, ok = true, width = photo.Width, height = photo.Height,
                        centerX = X((left + right) / 2), neckY = Y(top),
                        chestLine = new[] { X(left), Y(chest), X(right), Y(chest) },
                        lengthLine = new[] { X((left + right) / 2), Y(top), X((left + right) / 2), Y(bottom) },
                    };
                }).ToArray(),
            });
        }));

        JsonObject NewJob(AccountBook.Who who, JsonObject request)
        {
            var id = center.NextId("job");
            jobs[id] = new Stored(who.Account, new JsonObject { ["id"] = id, ["status"] = "running", ["request"] = request.DeepClone() });
            return jobs[id].Row.DeepClone().AsObject();
        }
        print.MapPost("/jobs", (HttpRequest request, JsonObject body) => Signed(request, who =>
            Deduct(ledger, who, PriceCent) is { } refused ? refused : Results.Json(NewJob(who, body))));
        print.MapPost("/jobs/batch", (HttpRequest request, JsonObject body) => Signed(request, who =>
        {
            var count = Math.Max(1, (body["items"] as JsonArray)?.Count ?? 1);
            return Deduct(ledger, who, PriceCent * count) is { } refused ? refused : Results.Json(new { items = Enumerable.Range(0, count).Select(_ => NewJob(who, body)).ToArray() });
        }));
        print.MapGet("/jobs", (HttpRequest request) => Signed(request, who => Results.Json(new { items = Enumerable.Reverse(Rows(jobs, who.Account)) })));
        // A job finishes when it is polled: the print, a transparent PNG of the requested size with bands of the first
        // reference's palette across its middle, is stored as a design; a job whose reference can't be read fails.
        print.MapGet("/jobs/{id}", (HttpRequest request, string id) => Signed(request, who =>
        {
            if (Own(jobs, id, who.Account) is not { } job) return Fail(404, "没有这个任务。");
            if (job.Row["status"]?.ToString() != "running") return Results.Json(job.Row);
            var size = (job.Row["request"]?["size"]?.ToString() ?? "1024x1024").Split('x').Select(int.Parse).ToArray();
            using var reference = center.Files.TryGetValue((job.Row["request"]?["references"] as JsonArray)?.FirstOrDefault()?.ToString() ?? "", out var file)
                && file.Owner == who.Account ? SKBitmap.Decode(file.Bytes) : null;
            if (reference is null || Palette(reference) is not { Length: > 0 } palette)
            {
                job.Row["status"] = "failed"; job.Row["error"] = "参考图无法读取。";
                return Results.Json(job.Row);
            }
            using var art = new SKBitmap(size[0], size[1]);
            art.Erase(SKColors.Transparent);
            using (var canvas = new SKCanvas(art))
            using (var paint = new SKPaint())
                for (var i = 0; i < palette.Length; i++)
                {
                    paint.Color = SKColor.Parse(palette[i]);
                    canvas.DrawRect(SKRect.Create(size[0] / 8f, size[1] / 8f + size[1] * .75f * i / palette.Length, size[0] * .75f, size[1] * .75f / palette.Length), paint);
                }
            var fileId = center.NextId("file");
            center.Files[fileId] = (who.Account, Png(art), id + ".png");
            var designId = center.NextId("design");
            var design = new JsonObject { ["id"] = designId, ["status"] = "active", ["payload"] = new JsonObject { ["name"] = job.Row["request"]?["name"]?.DeepClone(), ["file_id"] = fileId, ["generation_job_id"] = id } };
            center.Designs[designId] = new Stored(who.Account, design);
            job.Row["status"] = "succeeded"; job.Row["result"] = design.DeepClone();
            return Results.Json(job.Row);
        }));
    }

    private static JsonObject Brand(string id, JsonObject body) => new()
    {
        ["id"] = id, ["name"] = body["name"]?.DeepClone(), ["logo_file_id"] = body["logo_id"]?.DeepClone(), ["brand_text"] = body["brand_text"]?.DeepClone(),
        ["deformation_style"] = body["deformation_style"]?.DeepClone(), ["deformation_strength"] = body["deformation_strength"]?.DeepClone(), ["is_default"] = body["is_default"]?.DeepClone(),
    };

    /// <summary>A detection profile: where a garment scope's printable box sits in the garment's box, in fractions of it.</summary>
    private static JsonObject Profile(string scope) => new()
    {
        ["target_scope"] = scope, ["side_inset"] = .22, ["top"] = scope == "LOWER" ? .05 : .12, ["bottom"] = scope == "LOWER" ? .45 : .7,
    };

    /// <summary>The garment on a photo: the box of pixels unlike the photo's corner (edges included), else the whole photo.</summary>
    private static (int Left, int Top, int Right, int Bottom) GarmentBox(SKBitmap photo)
    {
        var background = photo.GetPixel(0, 0);
        int left = photo.Width, top = photo.Height, right = 0, bottom = 0;
        for (var y = 0; y < photo.Height; y++)
            for (var x = 0; x < photo.Width; x++)
            {
                var pixel = photo.GetPixel(x, y);
                if (Math.Abs(pixel.Red - background.Red) + Math.Abs(pixel.Green - background.Green) + Math.Abs(pixel.Blue - background.Blue) < 48) continue;
                left = Math.Min(left, x); right = Math.Max(right, x); top = Math.Min(top, y); bottom = Math.Max(bottom, y);
            }
        return right <= left || bottom <= top ? (0, 0, photo.Width - 1, photo.Height - 1) : (left, top, right, bottom);
    }

    /// <summary>A request to this host's own garment library, made as the caller.</summary>
    private static async Task<HttpResponseMessage> Garments(HttpRequest request, string path, HttpContent content)
    {
        using var call = new HttpRequestMessage(HttpMethod.Post, $"{request.Scheme}://{request.Host}/{path}") { Content = content };
        call.Headers.Authorization = AuthenticationHeaderValue.Parse(request.Headers.Authorization.ToString());
        return await Http.SendAsync(call);
    }

    /// <summary>The photo's distinct colours, coarsely quantised, most frequent first (at most six).</summary>
    private static string[] Palette(SKBitmap photo)
    {
        var counts = new Dictionary<string, int>();
        for (var y = 0; y < photo.Height; y += Math.Max(1, photo.Height / 64))
            for (var x = 0; x < photo.Width; x += Math.Max(1, photo.Width / 64))
            {
                var pixel = photo.GetPixel(x, y);
                if (pixel.Alpha == 0) continue;
                var hex = $"#{pixel.Red & 0xC0:X2}{pixel.Green & 0xC0:X2}{pixel.Blue & 0xC0:X2}";
                counts[hex] = counts.GetValueOrDefault(hex) + 1;
            }
        return counts.OrderByDescending(pair => pair.Value).Take(6).Select(pair => pair.Key).ToArray();
    }
}
