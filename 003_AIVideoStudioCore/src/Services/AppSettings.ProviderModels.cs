namespace AIVideoStudio.Core.Services;

public sealed partial class AppSettings
{
    /// <summary>The video model chosen for each provider id; a provider without one is unset.</summary>
    public Dictionary<string, string> ProviderModels { get; set; } = new(StringComparer.Ordinal);
}
