using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Whether a style's analysis is the V4 one ("depthVersion" 4), whose notes name the photos they
/// were read from by id, beside "silhouettes", "proportions", "coordination", "photography" and
/// per-photo "recipes".
/// </summary>
public static class StyleAnalysisV4Projection
{
    public static bool Applies(JsonElement analysis) =>
        analysis.ValueKind == JsonValueKind.Object && analysis.TryGetProperty("depthVersion", out var depth)
        && depth.TryGetInt32(out var version) && version == 4;
}
