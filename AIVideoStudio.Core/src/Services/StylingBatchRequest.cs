using System.Text.Json.Serialization;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The recipe of a styling batch: a style worn by the products of a garment group, on a model,
/// with the items locked into every look. It reads as the service's batch (snake_case) and is
/// kept locally in the same form as the style's defaults.
/// </summary>
public sealed record StylingBatchRequest
{
    [JsonPropertyName("source_style_id")] public string SourceStyleId { get; init; } = "";
    [JsonPropertyName("group_id")] public string GroupId { get; init; } = "";
    [JsonPropertyName("gender")] public string Gender { get; init; } = "FEMALE";
    [JsonPropertyName("model")] public CloudGarmentClient.BoardModelReference? ModelReference { get; init; }
    [JsonPropertyName("locked_item_ids")] public string[] LockedItemIds { get; init; } = [];
    [JsonPropertyName("guidance")] public string Guidance { get; init; } = "";
    [JsonPropertyName("workflow_version")] public int WorkflowVersion { get; init; }

    /// <summary>Version 2 runs the full workflow (a complete plan before each poster); any other value is the plain version 1.</summary>
    [JsonIgnore] public int EffectiveWorkflowVersion => WorkflowVersion == 2 ? 2 : 1;
}
