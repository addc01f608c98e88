namespace AIVideoStudio.Core.Services;

/// <summary>An asset (such as a saved voice) a picker offers by its identity; an empty identity is a legacy entry that named none.</summary>
public sealed record ReferenceAssetSelectionOption(string Identity, string Label)
{
    public bool IsLegacyUnspecified => string.IsNullOrWhiteSpace(Identity);

    public static ReferenceAssetSelectionOption Selection(string identity, string label) => new(identity, label);

    /// <summary>The identity, which requests send back.</summary>
    public override string ToString() => Identity;
}
