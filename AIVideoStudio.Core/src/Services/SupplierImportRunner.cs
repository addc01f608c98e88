using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>Runs the cloud's AI classification over a supplier import's styles, and saves reviewed styles to the library.</summary>
public static class SupplierImportRunner
{
    /// <summary>
    /// Sends the style's selected pictures (shrunk for analysis) to the cloud and takes back what it
    /// read: each picture's use, view, colour and description, and the style's facts. What the user
    /// has already set is kept. Marks the style analysed and calls <paramref name="saved"/> once done.
    /// </summary>
    public static async Task AnalyzeWithProgressAsync(CloudGarmentClient client, SupplierImportStyle style,
        Action<SupplierImportProgress> progress, Action saved, CancellationToken ct, int styleIndex, int styleCount, bool singleProduct)
    {
        // Only selected, analysable pictures are sent; with none, this throws before any temporary
        // folder is made.
        var images = style.Images.Where(image => image.Selected && SupplierImportPolicy.IsAnalyzable(image)).ToList();
        if (images.Count == 0) throw new InvalidOperationException($"款式 {style.StyleNo} 没有可识别的图片。");
        // current is the 0-based index of the picture being compressed, then images.Count once all
        // are attached.
        void Report(SupplierImportProgressPhase phase, int current, string file, string message) =>
            progress(new SupplierImportProgress(phase, style.StyleNo, styleIndex, styleCount, current, images.Count, file, message, false));

        // A fresh folder per call keeps concurrent analyses from overwriting each other's shrunk
        // files; the finally block removes it.
        var folder = Path.Combine(AppPaths.TempDir, "supplier-import", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            using var content = new MultipartFormDataContent();
            for (var index = 0; index < images.Count; index++)
            {
                ct.ThrowIfCancellationRequested();
                var image = images[index];
                Report(SupplierImportProgressPhase.Compressing, index, image.FileName, $"正在压缩 {image.FileName}");
                var prepared = ImageCompressor.PrepareForAnalysis(image.Path, Path.Combine(folder, index.ToString()));
                var file = new ByteArrayContent(await File.ReadAllBytesAsync(prepared, ct));
                file.Headers.ContentType = new MediaTypeHeaderValue(Path.GetExtension(prepared).ToLowerInvariant() switch
                {
                    ".png" => "image/png", ".webp" => "image/webp", _ => "image/jpeg",
                });
                // The part name "file" + index matches the index in the request's files list, and
                // the answer's images[].index refers back to the same position.
                content.Add(file, "file" + index, image.FileName);
            }
            content.Add(JsonContent.Create(new
            {
                style_no = style.StyleNo, name = style.Name, single_product = singleProduct,
                files = images.Select((image, index) => new { index, file_name = image.FileName, kind = image.Kind, view = image.View, color = image.Color }),
            }, options: CloudHttp.Json), "request");
            Report(SupplierImportProgressPhase.Uploading, images.Count, "", $"正在上传 {images.Count} 张图片");
            // The request starts before Classifying is reported, so that phase shows while the
            // answer is awaited.
            var answer = client.PostAsync("supplier-imports/classify", content, ct);
            Report(SupplierImportProgressPhase.Classifying, images.Count, "", "AI 正在分类…");
            var result = await answer;
            Report(SupplierImportProgressPhase.Validating, images.Count, "", "正在核对识别结果");
            Apply(style, images, result);
            // Set only after Apply returns; an exception earlier leaves Analyzed and Error as they
            // were.
            style.Analyzed = true;
            style.Error = "";
            saved();
            Report(SupplierImportProgressPhase.Completed, images.Count, "", $"款式 {style.StyleNo} 分类完成");
        }
        finally
        {
            // Cleanup failures are swallowed so they never replace the result or an exception
            // already thrown.
            try { Directory.Delete(folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }

    /// <summary>
    /// Saves a reviewed style to the garment library: its product (made in <paramref name="group"/> unless the style or
    /// <paramref name="productId"/> names one), each picture bound for the cloud imported as its kind with its place on
    /// this machine (which the page's references are prepared from), and the pictures' reviews (kind, view, colour).
    /// What is done is kept on the style, so a stopped import goes on where it stopped.
    /// </summary>
    public static async Task ImportAsync(CloudGarmentClient client, SupplierImportStyle style, string? productId, string group,
        Action saved, CancellationToken ct)
    {
        // A product is made only when the style has none, and it is saved at once so a rerun does
        // not make a second one.
        if (style.ProductId.Length == 0)
            style.ProductId = productId ?? Text(await client.CreateAsync(style.DisplayName, Guid.NewGuid().ToString(), style.TargetScope, group, ct), "garment_id");
        saved();
        // Pictures that already have an UploadedId are skipped, and saving after each one lets a
        // stopped import resume where it stopped.
        foreach (var image in style.Images.Where(image => SupplierImportPolicy.IsCloud(image) && image.UploadedId.Length == 0))
        {
            var (ids, attempt, upload) = await client.UploadImportedAssetAsync(style.ProductId, image.Path, "", ct);
            var fields = new Dictionary<string, object>
            {
                ["garment_id"] = style.ProductId, ["attempt_id"] = attempt, ["idempotency_key"] = attempt, ["asset_type"] = image.Kind,
                ["object_name"] = upload.objectName, ["sha256"] = upload.sha256, ["size_bytes"] = upload.sizeBytes, ["mime_type"] = upload.mimeType,
                ["file_name"] = image.FileName, ["local_path"] = image.Path,
            };
            image.UploadedId = Text(await client.AppendJournalAsync("asset_import", ids[0],
                fields.ToDictionary(field => field.Key, field => JsonSerializer.SerializeToElement(field.Value)), ct), "record_id");
            saved();
        }
        // Reviews cover every uploaded picture, including those uploaded in earlier runs.
        await client.SaveSourceReviewsAsync(style.ProductId, style.Images.Where(image => image.UploadedId.Length > 0)
            .Select(image => new GarmentSourceReview(image.UploadedId, image.Kind, image.View, [image.Color])), ct);
        // Completed is set only after the reviews are saved.
        style.Completed = true;
        style.Error = "";
        saved();
    }

    /// <summary>
    /// Returns "" for a non-object, a missing property or a non-string value, never null.
    /// </summary>
    private static string Text(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) && field.ValueKind == JsonValueKind.String ? field.GetString()! : "";

    private static void Apply(SupplierImportStyle style, List<SupplierImportImage> images, JsonElement result)
    {
        if (result.ValueKind == JsonValueKind.Object && result.TryGetProperty("images", out var read) && read.ValueKind == JsonValueKind.Array)
            foreach (var item in read.EnumerateArray())
            {
                // Entries with a missing, non-integer or out-of-range index are ignored.
                if (!item.TryGetProperty("index", out var at) || !at.TryGetInt32(out var index) || index < 0 || index >= images.Count) continue;
                var image = images[index];
                // The model's kind and view fill only blank or placeholder values, so the user's
                // choice is kept; Description is always replaced.
                if (image.Kind is "" or "OTHER" && Text(item, "kind") is { Length: > 0 } kind) image.Kind = kind;
                if (image.View is "" or "UNKNOWN" && Text(item, "view") is { Length: > 0 } view) image.View = view;
                if (image.Color.Length == 0) image.Color = Text(item, "color");
                image.Description = Text(item, "description");
            }
        // With no style object, facts stays default, Text gives "" for it, and every Fill keeps
        // its current value.
        var facts = result.ValueKind == JsonValueKind.Object && result.TryGetProperty("style", out var s) ? s : default;
        string Fill(string current, string name) => current.Length > 0 ? current : Text(facts, name);
        style.Name = Fill(style.Name, "name");
        style.Category = Fill(style.Category, "category");
        style.Composition = Fill(style.Composition, "composition");
        style.Fit = Fill(style.Fit, "fit");
        style.Length = Fill(style.Length, "length");
        style.Features = Fill(style.Features, "features");
        style.Summary = Fill(style.Summary, "summary");
        style.ChinaZoneType = Fill(style.ChinaZoneType, "china_zone_type");
        style.ProductCode = Fill(style.ProductCode, "product_code");
        style.ThemeZh = Fill(style.ThemeZh, "theme_zh");
        // Unlike the fields above, a returned target_scope replaces one already set.
        if (Text(facts, "target_scope") is { Length: > 0 } scope) style.TargetScope = scope;
        // Warnings are replaced as a whole and become empty when the answer has none.
        style.Warnings = facts.ValueKind == JsonValueKind.Object && facts.TryGetProperty("warnings", out var warnings) && warnings.ValueKind == JsonValueKind.Array
            ? [.. warnings.EnumerateArray().Select(w => w.ToString())] : [];
        // The first chart among the analysed pictures is used, and only when no size chart was
        // chosen.
        if (style.SizeChartId.Length == 0) style.SizeChartId = images.FirstOrDefault(image => image.IsChart)?.Id ?? "";
    }
}
