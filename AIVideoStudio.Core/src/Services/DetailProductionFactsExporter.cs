/*
 * Copies the rendered slices and preview into the destination under fixed names and picks up any
 * PNGs already in the 主图 folder. It then writes the facts JSON with paths relative to the
 * destination and zips the slices together with that JSON. RewriteAfterMainImagesAsync takes its
 * detail list from a JSON that ExportAsync wrote at the same path. SafeName builds both the JSON
 * and the archive names from product_name, falling back to the task name.
 */
using System.IO.Compression;
using System.Text.Json.Nodes;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Exports a rendered detail page into the product's output folder: the slices under 详情, the
/// long preview, the product-facts JSON that automatic listing reads (fields, sizes, image roles
/// and an auto_listing block with category, main-image orders and files) and a ZIP of it all.
/// </summary>
public static class DetailProductionFactsExporter
{
    public const string DetailFolder = "详情", MainFolder = "主图";

    /// <summary>
    /// The name follows product_name, so editing that field moves the path. For example, "A/B"
    /// becomes A_B-商品事实.json.
    /// </summary>
    public static string FactsPathFor(string outputDirectory, DetailProductionFacts facts, string taskName) =>
        Path.Combine(outputDirectory, SafeName(facts.Field("product_name"), taskName) + "-商品事实.json");

    public static async Task<LocalDetailOutputResult> ExportAsync(DetailProductionRenderedOutput rendered, DetailProductionFolderInput input,
        DetailProductionFacts facts, string destination, CancellationToken token, string taskName)
    {
        var detailDirectory = Path.Combine(destination, DetailFolder);
        // The folder is wiped so that slices left from an earlier, longer export do not stay
        // beside the new ones.
        if (Directory.Exists(detailDirectory)) Directory.Delete(detailDirectory, true);
        Directory.CreateDirectory(detailDirectory);
        var details = rendered.Slices.Select((slice, index) =>
        {
            // Slices are renumbered from 01 and keep their own extension, so the third .png slice
            // becomes 详情-03.png.
            var name = $"详情-{index + 1:00}{Path.GetExtension(slice.Path)}";
            var target = Path.Combine(detailDirectory, name);
            File.Copy(slice.Path, target, overwrite: true);
            return slice with { Filename = name, Path = target };
        }).ToArray();
        var preview = rendered.Preview with { Filename = "详情预览.jpg", Path = Path.Combine(destination, "详情预览.jpg") };
        File.Copy(rendered.Preview.Path, preview.Path, overwrite: true);
        // Main images are whatever PNGs already sit in 主图, in ordinal name order, with no width or
        // height known.
        var mains = MainImagesIn(destination);
        var factsPath = FactsPathFor(destination, facts, taskName);
        await WriteDocumentAsync(factsPath, input, facts, details.Select(file => file.Path), mains.Select(file => (file.Filename, file.Path, file.Width, file.Height)), destination, token);
        var archive = Path.Combine(destination, SafeName(facts.Field("product_name"), taskName) + "-详情.zip");
        // Create mode cannot open an existing file, so any earlier archive is deleted first.
        File.Delete(archive);
        using (var zip = ZipFile.Open(archive, ZipArchiveMode.Create))
        {
            // Slices are stored under a 详情/ folder and the JSON sits at the root. The preview and
            // main images are not archived.
            foreach (var file in details) zip.CreateEntryFromFile(file.Path, DetailFolder + "/" + file.Filename);
            zip.CreateEntryFromFile(factsPath, Path.GetFileName(factsPath));
        }
        // Order of the returned files: slices, preview, main images, facts JSON, archive.
        var files = details.Append(preview).Concat(mains)
            .Append(new LocalDetailOutputFile(Path.GetFileName(factsPath), factsPath, null, null, "FACTS"))
            .Append(new LocalDetailOutputFile(Path.GetFileName(archive), archive, null, null, "ARCHIVE")).ToArray();
        return new LocalDetailOutputResult(destination, files, details, mains, archive, factsPath);
    }

    /// <summary>Writes the facts JSON again with the main images just made and the facts' current main-image orders.</summary>
    public static async Task RewriteAfterMainImagesAsync(string factsPath, DetailProductionFolderInput input, DetailProductionFacts facts,
        IReadOnlyList<MainImageFile> mainImages, CancellationToken token)
    {
        var destination = Path.GetDirectoryName(Path.GetFullPath(factsPath))!;
        var existing = JsonNode.Parse(await File.ReadAllTextAsync(factsPath, token));
        // Detail paths are rebuilt from the relative names that ExportAsync stored. A JSON without
        // auto_listing.detail_images yields an empty list, so the rewrite then records no detail
        // images.
        var details = (existing?["auto_listing"]?["detail_images"] as JsonArray)?.Select(node => Path.Combine(destination, node!.GetValue<string>())).ToArray() ?? [];
        await WriteDocumentAsync(factsPath, input, facts, details, mainImages.Select(file => (file.Filename, file.Path, (int?)file.Width, (int?)file.Height)), destination, token);
    }

    internal static string SafeName(string preferred, string fallback)
    {
        // Invalid file-name and control characters become '_', and edge spaces and dots are
        // trimmed. For example, a preferred name of " ." trims to an empty string and falls back
        // to 商品.
        var name = new string((string.IsNullOrWhiteSpace(preferred) ? fallback : preferred).Trim()
            .Select(ch => Path.GetInvalidFileNameChars().Contains(ch) || char.IsControl(ch) ? '_' : ch).ToArray()).Trim(' ', '.');
        // Long names are cut to 80 characters.
        return name.Length == 0 ? "商品" : name[..Math.Min(name.Length, 80)];
    }

    private static IReadOnlyList<LocalDetailOutputFile> MainImagesIn(string destination)
    {
        var folder = Path.Combine(destination, MainFolder);
        return Directory.Exists(folder)
            ? Directory.EnumerateFiles(folder, "*.png").Order(StringComparer.Ordinal)
                .Select(path => new LocalDetailOutputFile(Path.GetFileName(path), path, null, null, "MAIN")).ToArray()
            : [];
    }

    private static Task WriteDocumentAsync(string path, DetailProductionFolderInput input, DetailProductionFacts facts, IEnumerable<string> details,
        IEnumerable<(string Name, string Path, int? Width, int? Height)> mains, string destination, CancellationToken token)
    {
        // Backslashes become '/' so stored paths look the same on every platform.
        string Relative(string file) => Path.GetRelativePath(destination, file).Replace('\\', '/');
        // An explicit category wins. Otherwise the candidate is matched against the catalog, so
        // "hoodie" gives 卫衣 and an unknown candidate gives an empty string.
        var category = facts.Field("category") is { Length: > 0 } chosen ? chosen
            : DetailProductionCategoryCatalog.Match(facts.Field("category_candidate"))?.Name ?? "";
        // task_name is the input folder's own name, not the taskName argument. size_unit defaults
        // to cm when the field is empty.
        var document = new JsonObject
        {
            ["task_name"] = Path.GetFileName(input.Folder),
            ["input_fingerprint"] = input.Fingerprint,
            ["product"] = new JsonObject(facts.Fields.Select(field => KeyValuePair.Create(field.Key, (JsonNode?)field.Value.Value))),
            ["size_unit"] = facts.Field("size_unit") is { Length: > 0 } unit ? unit : "cm",
            ["size_table"] = new JsonArray(facts.SizeTable.Select(row => (JsonNode)new JsonObject
            {
                ["size"] = row.Size.Value,
                ["measurements"] = new JsonObject(row.Measurements.Select(item => KeyValuePair.Create(item.Key, (JsonNode?)item.Value.Value))),
            }).ToArray()),
            ["colors"] = new JsonArray(facts.Colors.Select(color => (JsonNode)color.Name).ToArray()),
            ["image_roles"] = new JsonArray(facts.ImageRoles.OrderBy(role => role.Order).Select(role => (JsonNode)new JsonObject
            {
                // Resolves image id to file id to relative path. This is null when either lookup
                // finds nothing.
                ["image_id"] = role.ImageId,
                ["role"] = role.Role,
                ["file"] = input.Files.FirstOrDefault(file => file.FileId == input.Images.FirstOrDefault(image => image.ImageId == role.ImageId)?.FileId)?.RelativePath,
            }).ToArray()),
            ["auto_listing"] = new JsonObject
            {
                ["category"] = category,
                ["main_image_orders"] = new JsonArray((facts.MainImageOrders ?? []).Select(order => (JsonNode)new JsonObject
                {
                    ["size"] = order.Size,
                    ["source_files"] = new JsonArray(order.SourceFiles.Select(file => (JsonNode)file).ToArray()),
                    ["source"] = order.Source,
                }).ToArray()),
                ["main_images"] = new JsonArray(mains.Select(main => (JsonNode)new JsonObject
                {
                    // Width and height are null for the main images that MainImagesIn found on
                    // disk.
                    ["file"] = Relative(main.Path), ["width"] = main.Width, ["height"] = main.Height,
                }).ToArray()),
                ["detail_images"] = new JsonArray(details.Select(file => (JsonNode)Relative(file)).ToArray()),
            },
        };
        return DetailProductionJson.WriteAsync(path, document, token);
    }
}
