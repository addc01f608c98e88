using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// How a product's source photos are classified, labelled, ordered and chosen: display types come
/// from the asset type, the reviewed material type and the view, where the latest recognition
/// report's entry for the photo (report.sources[].source_id) overrides what was stored.
/// </summary>
public static class GarmentMaterialPresentation
{
    /// <summary>The original material types a product keeps (not generated, not prepared copies).</summary>
    private static readonly string[] MaterialTypes = ["PRODUCT_SOURCE", "WEAR_REFERENCE", "SIZE_CHART", "COMPOSITION_LABEL", "DETAIL", "OTHER"];

    private static readonly (string Type, string Label)[] Types =
    [
        ("PRODUCT_FRONT", "颜色图 · 正面"), ("PRODUCT_BACK", "颜色图 · 背面"), ("PRODUCT_UNKNOWN", "颜色图 · 方向待确认"),
        ("PRODUCT_MULTI", "颜色图 · 合集"), ("COLOR_COLLECTION", "颜色合集图"), ("DETAIL", "细节图"),
        ("DETAIL_COLLECTION", "细节合集图"), ("WEAR_REFERENCE", "上身图"), ("SIZE_CHART", "尺码表"),
        ("COMPOSITION_LABEL", "成分图"), ("OTHER", "其他资料"),
    ];

    private static string Text(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) && field.ValueKind is not (JsonValueKind.Null or JsonValueKind.Undefined)
            ? field.ToString() : "";

    private static JsonElement Payload(JsonElement record) =>
        record.ValueKind == JsonValueKind.Object && record.TryGetProperty("payload", out var payload) ? payload : default;

    private static IEnumerable<JsonElement> Array(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) && field.ValueKind == JsonValueKind.Array
            ? field.EnumerateArray() : [];

    private static JsonElement ReportEntry(JsonElement? report, string id) =>
        report is { } value ? Array(value, "sources").FirstOrDefault(entry => Text(entry, "source_id") == id) : default;

    public static bool IsProductMaterial(string assetType, string referenceRole) =>
        MaterialTypes.Contains(assetType) && referenceRole is "" or "SOURCE";

    /// <summary>FRONT, BACK, MULTI or UNKNOWN.</summary>
    public static string View(string sourceView, string id, JsonElement? report)
    {
        var view = Text(ReportEntry(report, id), "view") is { Length: > 0 } reported ? reported : sourceView;
        return view.ToUpperInvariant() is "FRONT" or "BACK" or "MULTI" ? view.ToUpperInvariant() : "UNKNOWN";
    }

    public static string DisplayType(string assetType, string id, string sourceView, string sourceMaterialType, JsonElement? report = null)
    {
        var type = Text(ReportEntry(report, id), "material_type") is { Length: > 0 } reported ? reported
            : sourceMaterialType.Length > 0 ? sourceMaterialType : assetType;
        return type switch
        {
            "PRODUCT_SOURCE" => View(sourceView, id, report) switch
            {
                "FRONT" => "PRODUCT_FRONT", "BACK" => "PRODUCT_BACK", "MULTI" => "PRODUCT_MULTI", _ => "PRODUCT_UNKNOWN",
            },
            "WORN" => "WEAR_REFERENCE",
            "COLOR_COLLECTION" or "DETAIL_COLLECTION" or "WEAR_REFERENCE" or "DETAIL" or "SIZE_CHART" or "COMPOSITION_LABEL" => type,
            _ => "OTHER",
        };
    }

    public static string Label(string displayType) =>
        Types.FirstOrDefault(t => t.Type == displayType).Label ?? "其他资料";

    /// <summary>The display type's place in the source library: product photos first, other material last.</summary>
    public static int Order(string displayType) =>
        System.Array.FindIndex(Types, t => t.Type == displayType) is var index and >= 0 ? index : Types.Length;

    private static bool Usable(string assetType, string referenceRole, string duplicateOf) =>
        IsProductMaterial(assetType, referenceRole) && duplicateOf.Length == 0;

    /// <summary>A photo a generation may use: an original of the garment itself or its detail, not a duplicate.</summary>
    public static bool IsGenerationReference(string assetType, string referenceRole, string sourceMaterialType, string sourceView, string duplicateOf) =>
        Usable(assetType, referenceRole, duplicateOf)
        && (sourceMaterialType.Length > 0 ? sourceMaterialType : assetType) is "PRODUCT_SOURCE" or "DETAIL";

    /// <summary>A front (or not yet reviewed) product photo, which a generation needs as its main reference.</summary>
    public static bool IsPrimaryReference(string assetType, string referenceRole, string sourceMaterialType, string sourceView, string duplicateOf) =>
        Usable(assetType, referenceRole, duplicateOf)
        && (sourceMaterialType.Length > 0 ? sourceMaterialType : assetType) == "PRODUCT_SOURCE"
        && sourceView.ToUpperInvariant() is "" or "FRONT";

    /// <summary>The photo set as the product's cover (the newest one marked), or a default element.</summary>
    public static JsonElement SelectCover(IEnumerable<JsonElement> records) =>
        records.LastOrDefault(record => Payload(record).ValueKind == JsonValueKind.Object
                                        && Payload(record).TryGetProperty("cover", out var cover) && cover.ValueKind == JsonValueKind.True);

    /// <summary>The materials among a colour's source photos, in their order.</summary>
    public static JsonElement[] BoundToColor(IEnumerable<JsonElement> materials, IReadOnlyCollection<string> colorSourceIds) =>
        [.. materials.Where(record => colorSourceIds.Contains(Text(record, "record_id")))];

    /// <summary>Per colour, its first front photo among <paramref name="ids"/>.</summary>
    public static IEnumerable<string> ColorCovers(JsonElement attributes, IEnumerable<string> ids, Func<string, string> viewOf)
    {
        var available = ids.ToHashSet(StringComparer.Ordinal);
        foreach (var color in Array(attributes, "colors"))
            if (Array(color, "source_ids").Select(id => id.GetString() ?? "").FirstOrDefault(id => available.Contains(id) && viewOf(id) == "FRONT") is { } cover)
                yield return cover;
    }

    /// <summary>The colour names of the attributes and of the photos' own colour marks, without the shared "通用".</summary>
    public static string[] AvailableColors(JsonElement attributes, IEnumerable<JsonElement> records) =>
        [.. Array(attributes, "colors").Select(color => Text(color, "name"))
            .Concat(records.SelectMany(record => Array(Payload(record), "source_color_names").Select(name => name.GetString() ?? "")))
            .Where(name => name.Length > 0 && name != "通用").Distinct()];

    /// <summary>Whether the photo gives the garment's actual measurements to this recognition: a size chart taking part in it.</summary>
    public static bool ActualSize(JsonElement record, IReadOnlySet<string> selectedSources) =>
        selectedSources.Contains(Text(record, "record_id"))
        && DisplayType(Text(Payload(record), "asset_type"), Text(record, "record_id"), Text(Payload(record), "source_view"),
            Text(Payload(record), "source_material_type")) == "SIZE_CHART";
}
