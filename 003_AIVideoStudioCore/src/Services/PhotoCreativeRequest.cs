using System.Text.Json;
using System.Text.Json.Serialization;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// What a reference-batch photo job asks its creative step for: how the shot treats its references,
/// which references and target outfit it has, and the composer's framing choices. The job keeps it
/// as its shot context.
/// </summary>
public sealed class PhotoCreativeRequest
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };

    public PhotoCreativeShotMode ShotMode { get; set; }
    public string? ReferenceImagePath { get; set; }
    public string[] ReferenceImagePaths { get; set; } = [];
    public int ReferenceGroupCount { get; set; }
    public string? TargetImagePath { get; set; }
    public string? AspectRatio { get; init; }
    public string ShotMix { get; init; } = "";
    public string ShotHeight { get; init; } = "";
    public bool ShotWalk { get; init; }
    public bool DirectorMode { get; init; }

    public string ToJson() => JsonSerializer.Serialize(this, Options);
}
