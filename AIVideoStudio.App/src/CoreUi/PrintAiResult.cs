using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>A detection: the candidates found on the photo and the image size they are measured in; null when nothing was found.</summary>
public sealed record PrintAiResult(JsonElement? CandidateJson);
