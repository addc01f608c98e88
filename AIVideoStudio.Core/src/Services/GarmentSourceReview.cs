using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The user's review of one source photo: what it shows (kind), its view and its colours, and from
/// that its role as colour evidence.
/// </summary>
public sealed class GarmentSourceReview
{
    /// <summary>A stored photo, reviewed as the cloud last classified it.</summary>
    public GarmentSourceReview(JsonElement record, bool actualSize)
    {
        Record = record;
        var payload = record.TryGetProperty("payload", out var value) ? value : default;
        Id = Text(record, "record_id");
        Kind = Text(payload, "source_material_type") is { Length: > 0 } kind ? kind
            : GarmentMaterialPresentation.DisplayType(Text(payload, "asset_type"), Id, "", "") switch
            {
                "PRODUCT_UNKNOWN" => "PRODUCT_SOURCE",
                "WEAR_REFERENCE" => "WORN",
                var type => type,
            };
        View = GarmentMaterialPresentation.View(Text(payload, "source_view"), Id, null);
        ColorText = payload.ValueKind == JsonValueKind.Object && payload.TryGetProperty("source_color_names", out var names) && names.ValueKind == JsonValueKind.Array
            ? string.Join(" / ", names.EnumerateArray().Select(name => name.GetString())) : "";
        Status = Text(payload, "review_status") is { Length: > 0 } status ? status
            : Kind == "OTHER" ? GarmentMaterialReview.NeedsReview : GarmentMaterialReview.Confirmed;
        ReviewNote = actualSize ? "实物尺寸依据" : null;
    }

    public GarmentSourceReview(string id, string kind, string view, string[] colors)
    {
        Id = id;
        Kind = kind;
        View = view;
        ColorText = string.Join(" / ", colors);
        Status = kind == "OTHER" ? GarmentMaterialReview.NeedsReview : GarmentMaterialReview.Confirmed;
    }

    private static string Text(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) && field.ValueKind == JsonValueKind.String
            ? field.GetString()! : "";

    public JsonElement Record { get; }
    public string Id { get; }
    /// <summary>PRODUCT_SOURCE, COLOR_COLLECTION, DETAIL, DETAIL_COLLECTION, SIZE_CHART, COMPOSITION_LABEL, WORN or OTHER.</summary>
    public string Kind { get; set; }
    /// <summary>FRONT, BACK, MULTI or UNKNOWN.</summary>
    public string View { get; set; }
    /// <summary>One colour name, or several separated by "/".</summary>
    public string ColorText { get; set; }
    public string Status { get; }
    public string? ReviewNote { get; }

    public string[] Colors => ColorText.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    public int Role => Kind switch
    {
        "PRODUCT_SOURCE" or "COLOR_COLLECTION" => GarmentMaterialRoles.Product,
        "DETAIL" or "DETAIL_COLLECTION" => GarmentMaterialRoles.Detail,
        "WORN" => GarmentMaterialRoles.Style,
        "COMPOSITION_LABEL" => GarmentMaterialRoles.Composition,
        "SIZE_CHART" => GarmentMaterialRoles.SizeChart,
        _ => GarmentMaterialRoles.Unknown,
    };

    /// <summary>Whether a stored photo may stand for a colour: a product photo or a detail.</summary>
    public static bool CanUseAsReference(JsonElement record) =>
        new GarmentSourceReview(record, false).Role is GarmentMaterialRoles.Product or GarmentMaterialRoles.Detail;
}
