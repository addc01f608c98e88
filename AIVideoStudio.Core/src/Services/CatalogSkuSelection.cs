using System.Text.Json;
using System.Text.Json.Nodes;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// A catalog picker's rows: one per picture and colour SKU (product and colour) of a product, kept
/// under keys that survive paging and reloading, so a selection is kept across pages.
/// </summary>
public static class CatalogSkuSelection
{
    /// <summary>A colour SKU of a product, how many pictures it has and the one shown for it (its front colour photo if any).</summary>
    public sealed record Sku(string Key, string Color, int ImageCount, JsonElement Cover);

    private const string DefaultColor = "默认颜色";

    private static string Text(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) && field.ValueKind != JsonValueKind.Null ? field.ToString() : "";

    private static string[] Strings(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) && field.ValueKind == JsonValueKind.Array
            ? [.. field.EnumerateArray().Select(item => item.ToString())] : [];

    public static string SkuKey(string garmentId, string color) => garmentId + "\n" + color;

    private static string SkuKey(JsonElement row) => SkuKey(Text(row, "garment_id"), Text(row, "catalog_sku_color"));

    /// <summary>One picture under one colour SKU.</summary>
    public static string ImageKey(JsonElement row) => SkuKey(row) + "\n" + Text(row, "record_id");

    /// <summary>
    /// The product's catalog rows: each colour photo, detail, look board and model photo (not deleted)
    /// under the colours of the product's attributes it shows. A look board or model photo belongs to
    /// the colours whose photos it was made from; a product with one colour (or none) takes them all.
    /// With <paramref name="styledOnly"/> (a style filter is on) boards and model photos made
    /// without a style are left out.
    /// </summary>
    public static IEnumerable<JsonElement> Prepare(JsonElement product, IEnumerable<JsonElement> records, JsonElement attributes, bool styledOnly)
    {
        var all = records.ToList();
        var byId = all.GroupBy(r => Text(r, "record_id")).ToDictionary(g => g.Key, g => g.First());
        var fields = attributes.ValueKind == JsonValueKind.Object && attributes.TryGetProperty("attributes", out var inner) ? inner : attributes;
        var colors = fields.ValueKind == JsonValueKind.Object && fields.TryGetProperty("colors", out var list) && list.ValueKind == JsonValueKind.Array
            ? list.EnumerateArray().Select(c => (Name: Text(c, "name"), Sources: Strings(c, "sourceIds").ToHashSet())).Where(c => c.Name.Length > 0).ToList()
            : [];
        var styles = all.Where(r => Text(r, "kind") == "STYLE").ToDictionary(r => Text(r, "record_id"), r => Text(CatalogProductSelection.Payload(r), "name"));

        string[] Sources(JsonElement record, int depth)
        {
            var payload = CatalogProductSelection.Payload(record);
            if (Text(payload, "asset_type") is "PRODUCT_SOURCE" or "DETAIL") return [Text(record, "record_id")];
            if (Strings(payload, "source_ids") is { Length: > 0 } own) return own;
            return depth < 3 && byId.TryGetValue(Text(record, "parent_id"), out var parent) ? Sources(parent, depth + 1) : [];
        }

        foreach (var record in all)
        {
            var category = CatalogProductSelection.Category(record);
            var payload = CatalogProductSelection.Payload(record);
            if (category.Length == 0 || Text(record, "kind") != "ASSET" || Text(record, "deleted") is "true" or "True") continue;
            var styleId = Text(payload, "style_id") is { Length: > 0 } s ? s : Text(record, "style_id");
            if (styledOnly && category is "搭配图" or "模特图" && styleId.Length == 0) continue;
            var sources = Sources(record, 0);
            var named = Strings(payload, "source_color_names");
            var shown = colors.Where(c => c.Sources.Overlaps(sources) || named.Contains(c.Name)).Select(c => c.Name).ToList();
            if (shown.Count == 0 && colors.Count <= 1) shown.Add(colors.Count == 1 ? colors[0].Name : DefaultColor);
            foreach (var color in shown)
            {
                var row = JsonNode.Parse(record.GetRawText())!.AsObject();
                row["garment_id"] = Text(product, "garment_id") is { Length: > 0 } id ? id : Text(record, "garment_id");
                row["garment_name"] = Text(product, "name");
                row["catalog_sku_color"] = color;
                row["style_name"] = styles.GetValueOrDefault(styleId, "");
                yield return JsonSerializer.SerializeToElement(row);
            }
        }
    }

    /// <summary>The colour SKUs among the rows, in the order first met.</summary>
    public static IReadOnlyList<Sku> Choices(IEnumerable<JsonElement> rows) =>
        [.. rows.GroupBy(SkuKey, StringComparer.Ordinal).Select(g => new Sku(g.Key, Text(g.First(), "catalog_sku_color"), g.Count(),
            g.FirstOrDefault(row => CatalogProductSelection.Category(row) == "颜色图"
                && Text(CatalogProductSelection.Payload(row), "source_view") != "BACK") is { ValueKind: JsonValueKind.Object } front ? front : g.First()))];

    /// <summary>The rows of the given SKUs in the given category (empty for any).</summary>
    public static IReadOnlyList<JsonElement> Visible(IEnumerable<JsonElement> rows, ICollection<string> skus, string category) =>
        Visible(rows, skus, category.Length == 0 ? [] : [category]);

    /// <summary>The rows of the given SKUs in any of the given categories (none given: any).</summary>
    public static IReadOnlyList<JsonElement> Visible(IEnumerable<JsonElement> rows, ICollection<string> skus, string[] categories) =>
        [.. rows.Where(row => skus.Contains(SkuKey(row))
            && (categories.Length == 0 || categories.Contains(CatalogProductSelection.Category(row))))];

    /// <summary>Adds the rows to the selection, or takes them out.</summary>
    public static void SelectCategory(IDictionary<string, JsonElement> selected, IEnumerable<JsonElement> rows, bool select)
    {
        foreach (var row in rows)
        {
            if (select) selected[ImageKey(row)] = row;
            else selected.Remove(ImageKey(row));
        }
    }

    /// <summary>
    /// Keeps each colour SKU within <paramref name="cap"/> pictures by dropping its detail pictures,
    /// last first; boards, model photos and colour photos are kept. The order is kept.
    /// </summary>
    public static IEnumerable<JsonElement> TrimDetails(IEnumerable<JsonElement> rows, int cap)
    {
        var list = rows.ToList();
        var dropped = new HashSet<int>();
        foreach (var sku in list.Select((row, index) => (row, index)).GroupBy(x => SkuKey(x.row), StringComparer.Ordinal))
        {
            var excess = sku.Count() - cap;
            foreach (var detail in sku.Where(x => CatalogProductSelection.Category(x.row) == "细节图").Reverse())
            {
                if (excess-- <= 0) break;
                dropped.Add(detail.index);
            }
        }
        return list.Where((_, index) => !dropped.Contains(index));
    }
}
