/*
 * Builds the folder that listing takes a product from. The folder is named after the product name,
 * or the task name as a fallback. It is cleared first, then filled with copies of the main images,
 * detail images and chosen original photos, plus a 商品资料.json describing them. Each copy returns
 * its path relative to the folder with forward slashes, and those paths go into the JSON. The
 * result reports the folder, the total number of copied images and what is still missing.
 */
using System.Text.Json.Nodes;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Puts together the folder that automatic listing takes a product from: 主图 (main images),
/// 详情 (detail slices), 原图 (the original photos of the listed roles) and 商品资料.json. Price,
/// stock and SKU codes are never made up, so they are always reported as missing.
/// </summary>
public static class UnifiedListingPackageExporter
{
    public static UnifiedListingPackageResult Export(string destinationRoot, string taskName, DetailProductionFolderInput input,
        DetailProductionFacts facts, LocalDetailOutputResult? output, IReadOnlyList<MainImageFile> mainImages, IReadOnlyCollection<string> originalRoles)
    {
        // The folder name comes from SafeName, which uses the product name and falls back to the
        // task name.
        var root = Path.Combine(destinationRoot, DetailProductionFactsExporter.SafeName(facts.Field("product_name"), taskName));
        // An earlier package of the same name is removed in full, so a rerun holds only this
        // export's files. It also keeps File.Copy, which does not overwrite, from meeting old
        // files.
        if (Directory.Exists(root)) Directory.Delete(root, true);
        string Copy(string source, string folder, string name)
        {
            var target = Path.Combine(root, folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(source, target);
            return Path.GetRelativePath(root, target).Replace('\\', '/');
        }
        // Images whose source file is gone are skipped silently. A null output gives no detail
        // images.
        var mains = mainImages.Where(file => File.Exists(file.Path)).Select(file => Copy(file.Path, "主图", file.Filename)).ToArray();
        var details = (output?.DetailImages ?? []).Where(file => File.Exists(file.Path)).Select(file => Copy(file.Path, "详情", file.Filename)).ToArray();
        // Originals keep only the requested roles, in Order, with any role lacking a matching
        // input image dropped. Numbering counts the kept entries, so roles front (order 1) and
        // back (order 3) become 01-front.jpg and 02-back.png, using the extension of the layout
        // file.
        var originals = facts.ImageRoles.Where(role => originalRoles.Contains(role.Role)).OrderBy(role => role.Order)
            .Select(role => (role, image: input.Images.FirstOrDefault(image => image.ImageId == role.ImageId)))
            .Where(entry => entry.image is not null)
            .Select((entry, index) => Copy(entry.image!.ForLayout(), "原图", $"{index + 1:00}-{entry.role.Role}{Path.GetExtension(entry.image.ForLayout())}"))
            .ToArray();
        // An explicit category wins. Otherwise the candidate is matched against the catalog, and
        // with no match the category stays empty and is reported missing.
        var category = facts.Field("category") is { Length: > 0 } chosen ? chosen : DetailProductionCategoryCatalog.Match(facts.Field("category_candidate"))?.Name ?? "";
        // Price, stock and SKU are always listed, since no value is ever written for them.
        var missing = new List<string> { "价格", "库存", "SKU 编码" };
        if (category.Length == 0) missing.Add("品类");
        if (facts.SizeTable.Count == 0) missing.Add("尺码表");
        if (mains.Length == 0) missing.Add("主图");
        if (details.Length == 0) missing.Add("详情图");
        // Each size_table row is an object whose first key is "size", followed by the measurements
        // in their own order. size_unit defaults to "cm".
        var document = new JsonObject
        {
            ["title"] = facts.Field("product_name"),
            ["category"] = category,
            ["product_code"] = facts.Field("product_code"),
            ["composition"] = facts.Field("composition"),
            ["selling_points"] = new JsonArray(DetailProductionAutomaticRecipeBuilder.SellingPoints(facts).Select(line => (JsonNode)line).ToArray()),
            ["size_unit"] = facts.Field("size_unit") is { Length: > 0 } unit ? unit : "cm",
            ["size_table"] = new JsonArray(facts.SizeTable.Select(row => (JsonNode)new JsonObject(
                row.Measurements.Select(item => KeyValuePair.Create(item.Key, (JsonNode?)item.Value.Value))
                    .Prepend(KeyValuePair.Create("size", (JsonNode?)row.Size.Value)))).ToArray()),
            ["colors"] = new JsonArray(facts.Colors.Select(color => (JsonNode)color.Name).ToArray()),
            ["main_images"] = new JsonArray(mains.Select(file => (JsonNode)file).ToArray()),
            ["detail_images"] = new JsonArray(details.Select(file => (JsonNode)file).ToArray()),
            ["original_images"] = new JsonArray(originals.Select(file => (JsonNode)file).ToArray()),
            ["missing"] = new JsonArray(missing.Select(item => (JsonNode)item).ToArray()),
        };
        // The folder is created even when no image was copied, so the JSON file can always be
        // written.
        Directory.CreateDirectory(root);
        DetailProductionJson.Write(Path.Combine(root, "商品资料.json"), document);
        // ImageCount adds the main, detail and original copies together.
        return new UnifiedListingPackageResult(root, mains.Length + details.Length + originals.Length, missing);
    }
}
