using System.Text.Json;

namespace AIVideoStudio.App;

public static partial class Services
{
    /// <summary>A garment's material package handed to the video page, with the model images it references.</summary>
    public sealed record ScriptHandoffResult(JsonElement Package, IReadOnlyList<string> ModelReferences);

    /// <summary>The video model set for a provider (<c>AppSettings.ProviderModels</c>), or "(未设置)" while none is.</summary>
    public static string ResolveModelId(string providerId) =>
        Settings.ProviderModels.TryGetValue(providerId, out var model) && !string.IsNullOrWhiteSpace(model) ? model : "(未设置)";
}
