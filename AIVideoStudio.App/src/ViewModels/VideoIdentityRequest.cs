namespace AIVideoStudio.App.ViewModels;

/// <summary>What the composer asks the page when a video needs a person it cannot take from the materials.</summary>
public sealed record VideoIdentityRequest
{
    /// <summary>True for a batch, where <see cref="Names"/> lists every outfit without a usable face.</summary>
    public bool Batch { get; init; }
    public IReadOnlyList<string> Names { get; init; } = [];
    public string SlotName { get; init; } = "";
    public string SlotPurpose { get; init; } = "";
    /// <summary>The slot holds an old reference head that is the only image usable as the identity.</summary>
    public bool HasUsableLegacyHead { get; init; }
    public string? CurrentPath { get; init; }
    public byte[]? CurrentThumbnail { get; init; }
    /// <summary>What the selected material package requires of the identity image, if anything.</summary>
    public string PackageRequirement { get; init; } = "";
    public bool HasPackageRequirement => !string.IsNullOrWhiteSpace(PackageRequirement);
}
