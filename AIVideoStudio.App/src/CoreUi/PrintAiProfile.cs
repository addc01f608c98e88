using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>The detection settings of an AI profile, passed on as the service gives them.</summary>
public sealed record PrintAiProfile(string Id, JsonElement Settings);
