namespace AIVideoStudio.Core.Services;

/// <summary>
/// One analysis call's route: an OpenAI-style chat endpoint at <see cref="BaseUrl"/>, its model and key, and
/// extra top-level request fields (such as temperature). <see cref="JsonObject"/> asks for a JSON object answer.
/// </summary>
public sealed record VisionModelOptions(string? BaseUrl, string ModelId, string? ApiKey, IReadOnlyDictionary<string, object>? ExtraBody)
{
    public bool JsonObject { get; init; }
}
