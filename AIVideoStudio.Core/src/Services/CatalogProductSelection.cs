using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>Reads the catalog rows a product picker shows (see <see cref="CatalogSkuSelection.Prepare"/>) and turns a choice into generation units.</summary>
public static class CatalogProductSelection
{
    private static string Text(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) && field.ValueKind != JsonValueKind.Null ? field.ToString() : "";

    public static JsonElement Payload(JsonElement row) =>
        row.ValueKind == JsonValueKind.Object && row.TryGetProperty("payload", out var payload) ? payload : default;

    /// <summary>搭配图 (look board), 模特图 (model photo), 颜色图 (colour photo of the product) or 细节图 (detail); empty for rows of no catalog use.</summary>
    public static string Category(JsonElement row) => Text(Payload(row), "asset_type") switch
    {
        "LOOK_BOARD" => "搭配图",
        "MODEL_PHOTO" => "模特图",
        "PRODUCT_SOURCE" => Text(Payload(row), "source_material_type") == "DETAIL" ? "细节图" : "颜色图",
        "DETAIL" => "细节图",
        _ => "",
    };

    public static string Color(JsonElement row) => Text(row, "catalog_sku_color");

    /// <summary>
    /// One unit per colour SKU of the chosen rows, each with the local file of every row
    /// (<paramref name="paths"/> in the rows' order). Throws when nothing is chosen, when only one
    /// colour is allowed and several are chosen, or when a colour has more than <paramref name="limit"/> pictures.
    /// </summary>
    public static IReadOnlyList<(CatalogGenerationSource Source, string[] Paths)> Build(IReadOnlyList<JsonElement> rows,
        IReadOnlyList<string> paths, string accountScope, bool singleColor, int limit)
    {
        if (rows.Count == 0) throw new InvalidOperationException("请至少选择一张图片。");
        if (rows.Count != paths.Count) throw new ArgumentException("每张图片都要有对应的本地文件。", nameof(paths));
        var skus = rows.Select((row, index) => (row, path: paths[index]))
            .GroupBy(x => CatalogSkuSelection.SkuKey(Text(x.row, "garment_id"), Color(x.row)), StringComparer.Ordinal).ToArray();
        if (singleColor && skus.Length > 1) throw new InvalidOperationException("当前只能选择一个颜色 SKU 的图片。");
        if (skus.FirstOrDefault(sku => sku.Count() > limit) is { } full)
            throw new InvalidOperationException($"{Text(full.First().row, "garment_name")} · {Color(full.First().row)} 选了 {full.Count()} 张，最多 {limit} 张。");
        return [.. skus.Select(sku =>
        {
            var first = sku.First().row;
            var ids = sku.Select(x => Text(x.row, "record_id")).ToArray();
            var front = sku.FirstOrDefault(x => Category(x.row) == "颜色图" && Text(Payload(x.row), "source_view") != "BACK").row;
            var source = new CatalogGenerationSource(Text(first, "garment_id"), front.ValueKind == JsonValueKind.Object ? Text(front, "record_id") : ids[0],
                Color(first), accountScope) { AssetIds = ids };
            return (source, sku.Select(x => x.path).ToArray());
        })];
    }
}
