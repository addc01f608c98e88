using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>Recommended options for a reference video with their quote; OptionsChanged when they differ from the last ones.</summary>
public sealed record VideoWorkflowGenerationResult(JsonElement Options, JsonElement Quote, bool OptionsChanged);
