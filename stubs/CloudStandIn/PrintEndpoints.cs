// Stand-in for the print center's cloud service (api/print): uploaded files and their thumbnails,
// L-size blanks and developed styles kept as sent (with revisions and states; a style gets a preview of
// each colour's photo with its prints placed by that colour's calibration), the design library
// with its recycle bin, the capability flags, and a style's production package — a ZIP made from
// the style itself: each face's print as a PNG at 300 DPI for its width in cm, and parameters.json
// with the placement, where it lands on every colour's calibrated photo, and how far the artwork
// had to be enlarged.
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Nodes;
using SkiaSharp;
using static CloudStandIn.AccountEndpoints;

namespace CloudStandIn;

internal static partial class PrintEndpoints
{
    private const double Dpi = 300, CmPerInch = 2.54;

    private sealed record Stored(AccountBook.Account Owner, JsonObject Row);

    /// <summary>One running stand-in's print center; read and changed under the account book's lock.</summary>
    private sealed class PrintCenter
    {
        public Dictionary<string, (AccountBook.Account Owner, byte[] Bytes, string Name)> Files { get; } = [];
        public Dictionary<string, Stored> Blanks { get; } = [];
        public Dictionary<string, Stored> Designs { get; } = [];
        public Dictionary<string, Stored> Styles { get; } = [];
        private int _next;
        public string NextId(string kind) => $"{kind}-{++_next}";
    }

    public static void Map(WebApplication app)
    {
        var book = AccountBook.Of(app);
        var center = new PrintCenter();
        var print = app.MapGroup("/api/print");
        IResult Signed(HttpRequest request, Func<AccountBook.Account, IResult> action) =>
            book.Locked(() => book.Principal(request) is { } who ? action(who.Account) : Fail(401, "请先登录。"));
        Stored? Own(Dictionary<string, Stored> rows, string id, AccountBook.Account owner) =>
            rows.TryGetValue(id, out var row) && row.Owner == owner ? row : null;

        print.MapGet("/capabilities", (HttpRequest request) => Signed(request, _ => Results.Json(new
        {
            features = new[] { "l-size-calibration-v3", "design-trash-v1", "print-brand-v1", "print-reference-analysis-v1" }, canDevelopPrint = true, canManageBlanks = true,
        })));

        print.MapPost("/files", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (form.Files.GetFile("file") is not { } file) return Fail(400, "没有文件。");
            using var copy = new MemoryStream();
            await file.CopyToAsync(copy);
            return Signed(request, owner =>
            {
                var id = center.NextId("file");
                center.Files[id] = (owner, copy.ToArray(), file.FileName);
                return Results.Json(new { id, name = file.FileName, size = copy.Length });
            });
        }).DisableAntiforgery();
        print.MapGet("/files/{id}/content", (HttpRequest request, string id) => Signed(request, owner =>
            center.Files.TryGetValue(id, out var file) && file.Owner == owner ? Results.File(file.Bytes, "application/octet-stream") : Fail(404, "没有这个文件。")));
        print.MapGet("/files/{id}/thumbnail", (HttpRequest request, string id, int width) => Signed(request, owner =>
        {
            if (!center.Files.TryGetValue(id, out var file) || file.Owner != owner || SKBitmap.Decode(file.Bytes) is not { } bitmap) return Fail(404, "没有缩略图。");
            using (bitmap)
            using (var small = bitmap.Resize(new SKImageInfo(Math.Max(1, width), Math.Max(1, (int)((long)bitmap.Height * width / bitmap.Width))), new SKSamplingOptions(SKFilterMode.Linear)))
                return Results.File(Png(small), "image/png");
        }));

        print.MapGet("/blanks", (HttpRequest request) => Signed(request, owner => Results.Json(new { items = Rows(center.Blanks, owner) })));
        print.MapPost("/blanks/l-size", (HttpRequest request, JsonObject body) => Signed(request, owner =>
        {
            var id = center.NextId("blank");
            var row = new JsonObject { ["id"] = id, ["revision"] = 1, ["status"] = "active", ["payload"] = Payload(body) };
            center.Blanks[id] = new Stored(owner, row);
            return Results.Json(row);
        }));
        print.MapPut("/blanks/l-size/{id}", (HttpRequest request, string id, JsonObject body) => Signed(request, owner =>
        {
            if (Own(center.Blanks, id, owner) is not { } blank) return Fail(404, "没有这个胚衫。");
            var revision = (int)blank.Row["revision"]!;
            if ((int?)body["revision"] != revision) return Fail(409, "胚衫已被更新，请刷新后再保存。");
            blank.Row["revision"] = revision + 1;
            blank.Row["payload"] = Payload(body);
            return Results.Json(blank.Row);
        }));

        print.MapGet("/designs", (HttpRequest request, bool? trash_only, int? offset, int? limit) => Signed(request, owner =>
        {
            var rows = Rows(center.Designs, owner).Where(row => (row["status"]!.ToString() == "trashed") == (trash_only ?? false)).ToArray();
            var page = rows.Skip(offset ?? 0).Take(limit ?? 100).ToArray();
            return Results.Json(new { items = page, designs = page, total = rows.Length });
        }));
        print.MapGet("/designs/{id}", (HttpRequest request, string id) => Signed(request, owner =>
            Own(center.Designs, id, owner) is { } design ? Results.Json(design.Row) : Fail(404, "没有这个印花。")));
        print.MapPost("/designs", (HttpRequest request, JsonObject body) => Signed(request, owner =>
        {
            var fileId = body["source_file_id"]?.ToString() ?? body["file_id"]?.ToString() ?? "";
            if (!center.Files.TryGetValue(fileId, out var file) || file.Owner != owner) return Fail(400, "印花原稿不存在。");
            var id = center.NextId("design");
            var row = new JsonObject { ["id"] = id, ["status"] = "active", ["payload"] = new JsonObject { ["name"] = body["name"]?.ToString() ?? file.Name, ["file_id"] = fileId } };
            center.Designs[id] = new Stored(owner, row);
            return Results.Json(row);
        }));
        foreach (var (route, status) in new[] { ("/designs/trash", "trashed"), ("/designs/restore", "active") })
            print.MapPost(route, (HttpRequest request, JsonObject body) => Signed(request, owner =>
            {
                var changed = (body["ids"] as JsonArray ?? []).Select(id => Own(center.Designs, id?.ToString() ?? "", owner)).OfType<Stored>().ToArray();
                foreach (var design in changed) design.Row["status"] = status;
                return Results.Json(new { items = changed.Select(design => design.Row) });
            }));

        print.MapGet("/styles", (HttpRequest request) => Signed(request, owner => Results.Json(new { items = Rows(center.Styles, owner) })));
        print.MapGet("/styles/{id}", (HttpRequest request, string id) => Signed(request, owner =>
            Own(center.Styles, id, owner) is { } style ? Results.Json(style.Row) : Fail(404, "没有这个款式。")));
        print.MapPost("/styles/l-size", (HttpRequest request, JsonObject body) => Signed(request, owner =>
        {
            if (Own(center.Blanks, body["blank_id"]?.ToString() ?? "", owner) is not { } blank) return Fail(404, "没有这个胚衫。");
            if ((int?)body["blank_revision"] != (int)blank.Row["revision"]!) return Fail(409, "胚衫已被更新，请重新校验后保存。");
            var faces = new JsonObject();
            foreach (var (side, face) in body["faces"] as JsonObject ?? [])
            {
                if (Own(center.Designs, face?["design_id"]?.ToString() ?? "", owner) is not { } design) return Fail(400, "印花不存在。");
                faces[side] = new JsonObject
                {
                    ["design_id"] = design.Row["id"]!.ToString(), ["width_cm"] = face!["width_cm"]?.DeepClone(), ["offset_cm"] = face["offset_cm"]?.DeepClone(),
                    ["center_offset_cm"] = face["center_x_cm"]?.DeepClone(), ["process"] = face["process"]?.DeepClone(),
                    ["design_snapshot"] = design.Row["payload"]!.DeepClone(),
                };
            }
            var id = center.NextId("style");
            var row = new JsonObject
            {
                ["id"] = id, ["status"] = "draft", ["updated_at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["payload"] = new JsonObject
                {
                    ["name"] = body["name"]?.DeepClone(), ["code"] = body["code"]?.DeepClone(), ["blank_id"] = blank.Row["id"]!.ToString(),
                    ["blank_revision"] = blank.Row["revision"]!.DeepClone(), ["colors"] = body["selected_colors"]?.DeepClone() ?? new JsonArray(),
                    ["faces"] = faces, ["blank_snapshot"] = blank.Row["payload"]!.DeepClone(),
                },
            };
            var payload = row["payload"]!.AsObject();
            payload["design_snapshot"] = (faces["front"] ?? faces.FirstOrDefault().Value)?["design_snapshot"]?.DeepClone();
            try { payload["previews"] = Previews(center, owner, payload); }
            catch (InvalidDataException error) { return Fail(400, error.Message); }
            center.Styles[id] = new Stored(owner, row);
            return Results.Json(row);
        }));
        print.MapPost("/styles/{id}/confirm", (HttpRequest request, string id) => Signed(request, owner =>
        {
            if (Own(center.Styles, id, owner) is not { } style) return Fail(404, "没有这个款式。");
            style.Row["status"] = "confirmed";
            return Results.Json(style.Row);
        }));
        print.MapGet("/styles/{id}/production-package", (HttpRequest request, string id) => Signed(request, owner =>
            Own(center.Styles, id, owner) is not { } style ? Fail(404, "没有这个款式。")
            : Results.File(Package(center, style.Row), "application/zip", $"print-production-{id}.zip")));
        MapPrintCenterPage(app, print, center);
    }

    private static JsonObject[] Rows(Dictionary<string, Stored> rows, AccountBook.Account owner) =>
        rows.Values.Where(row => row.Owner == owner).Select(row => row.Row).ToArray();

    private static JsonObject Payload(JsonObject body)
    {
        var payload = body.DeepClone().AsObject();
        payload.Remove("revision");
        return payload;
    }

    /// <summary>
    /// The ZIP of a style: per face, the artwork cropped to its opaque pixels and scaled to the
    /// print width at 300 DPI, and one parameters.json with every face's placement in cm and on
    /// each colour's photo, computed from that colour's calibration.
    /// </summary>
    private static byte[] Package(PrintCenter center, JsonObject style)
    {
        var payload = style["payload"]!.AsObject();
        var faces = new JsonArray();
        using var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            foreach (var (side, face) in payload["faces"]!.AsObject())
            {
                using var opaque = Artwork(center, face!);
                var widthCm = (double)face!["width_cm"]!;
                var ratio = (double)opaque.Height / opaque.Width;
                var width = (int)Math.Round(widthCm / CmPerInch * Dpi);
                var height = (int)Math.Round(width * ratio);
                using var output = opaque.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
                using (var entry = archive.CreateEntry($"{side}.png").Open()) entry.Write(Png(output));
                var placements = new JsonArray();
                foreach (var variant in Chosen(payload))
                    if (Placed(variant, side, face, ratio) is { } placed)
                        placements.Add(new JsonObject
                        {
                            ["color"] = variant["color"]!.ToString(), ["px_per_cm_x"] = (double)variant[side]!["px_per_cm_x"]!, ["px_per_cm_y"] = (double)variant[side]!["px_per_cm_y"]!,
                            ["left_px"] = Math.Round(placed.Left, 1), ["top_px"] = Math.Round(placed.Top, 1),
                            ["width_px"] = Math.Round(placed.Width, 1), ["height_px"] = Math.Round(placed.Height, 1),
                        });
                faces.Add(new JsonObject
                {
                    ["side"] = side, ["file"] = $"{side}.png", ["design_id"] = face["design_id"]!.ToString(), ["process"] = face["process"]?.DeepClone(),
                    ["width_cm"] = widthCm, ["height_cm"] = Math.Round(widthCm * ratio, 2), ["offset_cm"] = (double)face["offset_cm"]!, ["center_offset_cm"] = (double)face["center_offset_cm"]!,
                    ["dpi"] = Dpi, ["output_width_px"] = width, ["output_height_px"] = height,
                    ["source_width_px"] = opaque.Width, ["source_height_px"] = opaque.Height,
                    ["scale"] = Math.Round((double)width / opaque.Width, 3), ["upscaled"] = width > opaque.Width, ["placements"] = placements,
                });
            }
            var parameters = new JsonObject
            {
                ["style_id"] = style["id"]!.ToString(), ["name"] = payload["name"]?.DeepClone(), ["code"] = payload["code"]?.DeepClone(),
                ["blank_id"] = payload["blank_id"]?.DeepClone(), ["blank_revision"] = payload["blank_revision"]?.DeepClone(), ["reference_size"] = "L",
                ["colors"] = payload["colors"]?.DeepClone(), ["faces"] = faces,
            };
            using var json = archive.CreateEntry("parameters.json").Open();
            JsonSerializer.Serialize(json, parameters, new JsonSerializerOptions { WriteIndented = true });
        }
        return zip.ToArray();
    }

    /// <summary>Each chosen colour's photo of each face with the face's print drawn where it lands, kept as print files.</summary>
    private static JsonArray Previews(PrintCenter center, AccountBook.Account owner, JsonObject payload)
    {
        var previews = new JsonArray();
        foreach (var (side, face) in payload["faces"]!.AsObject())
        {
            using var art = Artwork(center, face!);
            foreach (var variant in Chosen(payload))
            {
                if (Placed(variant, side, face!, (double)art.Height / art.Width) is not { } placed
                    || !center.Files.TryGetValue(variant[side]?["file_id"]?.ToString() ?? "", out var photo) || SKBitmap.Decode(photo.Bytes) is not { } shot) continue;
                using var preview = new SKBitmap(shot.Width, shot.Height);
                using (shot)
                using (var canvas = new SKCanvas(preview))
                {
                    canvas.DrawBitmap(shot, 0, 0);
                    canvas.DrawBitmap(art, SKRect.Create((float)placed.Left, (float)placed.Top, (float)placed.Width, (float)placed.Height));
                }
                var id = center.NextId("file");
                center.Files[id] = (owner, Png(preview), $"{variant["color"]}-{side}.png");
                previews.Add(new JsonObject { ["color"] = variant["color"]?.DeepClone(), ["side"] = side, ["file_id"] = id });
            }
        }
        return previews;
    }

    /// <summary>The colour variants of the style's blank that the style is made in.</summary>
    private static IEnumerable<JsonObject> Chosen(JsonObject payload) =>
        (payload["blank_snapshot"]?["variants"] as JsonArray ?? []).OfType<JsonObject>()
            .Where(variant => (payload["colors"] as JsonArray ?? []).Any(color => color?.ToString() == variant["color"]?.ToString()));

    /// <summary>A face's artwork cropped to its opaque pixels.</summary>
    private static SKBitmap Artwork(PrintCenter center, JsonNode face)
    {
        using var art = SKBitmap.Decode(center.Files[face["design_snapshot"]!["file_id"]!.ToString()].Bytes) ?? throw new InvalidDataException("印花原稿无法解码。");
        using var opaque = new SKBitmap();
        art.ExtractSubset(opaque, OpaqueBounds(art));
        return opaque.Copy();
    }

    /// <summary>Where a face's print lands on a colour's photo, in its pixels, from that colour's calibration; none where the face is not calibrated.</summary>
    private static (double Left, double Top, double Width, double Height)? Placed(JsonObject variant, string side, JsonNode face, double ratio) =>
        variant[side] is JsonObject zone && (double?)zone["px_per_cm_x"] is > 0 and var pxX && (double?)zone["px_per_cm_y"] is > 0 and var pxY
            ? ((double)zone["center_x"]! + (double)face["center_offset_cm"]! * pxX - (double)face["width_cm"]! * pxX / 2,
                (double)zone["neck_y"]! + (double)face["offset_cm"]! * pxY, (double)face["width_cm"]! * pxX, (double)face["width_cm"]! * ratio * pxX)
            : null;

    private static SKRectI OpaqueBounds(SKBitmap art)
    {
        int left = art.Width, top = art.Height, right = 0, bottom = 0;
        for (var y = 0; y < art.Height; y++)
            for (var x = 0; x < art.Width; x++)
                if (art.GetPixel(x, y).Alpha > 0) { left = Math.Min(left, x); top = Math.Min(top, y); right = Math.Max(right, x + 1); bottom = Math.Max(bottom, y + 1); }
        return right > left ? new SKRectI(left, top, right, bottom) : throw new InvalidDataException("印花原稿完全透明。");
    }

    private static byte[] Png(SKBitmap bitmap)
    {
        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}
