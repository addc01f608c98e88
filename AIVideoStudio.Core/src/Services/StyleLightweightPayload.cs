using System.Text.Json.Serialization;

namespace AIVideoStudio.Core.Services;

/// <summary>A style's current lightweight analysis with the reference photos it was made from, numbered as it names them.</summary>
public sealed record StyleLightweightPayload(
    [property: JsonPropertyName("references")] IReadOnlyList<StyleLightweightPayload.Reference> References,
    [property: JsonPropertyName("analysis")] StyleLightweightAnalysis Analysis)
{
    public sealed record Reference(
        [property: JsonPropertyName("number")] string Number, [property: JsonPropertyName("photo_id")] string PhotoId);
}
