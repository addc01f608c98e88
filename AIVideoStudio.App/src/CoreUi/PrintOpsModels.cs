namespace AIVideoStudio.Core.Services;

/// <summary>The print center's AI operation models.</summary>
public static class PrintOpsModels
{
    /// <summary>The presets of the account's artwork banks.</summary>
    public sealed record ArtworkBankState(IReadOnlyList<PrintArtworkPreset> Presets);
}
