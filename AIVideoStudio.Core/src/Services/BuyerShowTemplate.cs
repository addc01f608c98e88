namespace AIVideoStudio.Core.Services;

/// <summary>
/// A buyer-show template: a scene plate, a cover and preview shots, the capture style and the locked
/// styling a shoot follows. Image paths are absolute, or relative to the built-in asset folder.
/// Built-in templates carry CatalogRevision; downloaded cloud packs carry CloudPackId/CloudVersion;
/// CreatorOwned marks the app's own templates.
/// </summary>
public sealed record BuyerShowTemplate(
    string Id,
    string Name,
    string Scene,
    string ScenePlateFile,
    string CoverFile,
    int Shots,
    string Capture,
    string CaptureLabel,
    string Summary,
    IReadOnlyList<string> Tags,
    bool BuiltIn,
    string CoverAspect,
    int SortOrder,
    bool CreatorOwned,
    IReadOnlyList<string>? Previews,
    string Styling,
    IReadOnlyList<string>? Framings,
    string? ScenePrompt,
    string? StylingDirection,
    string StylingNotes,
    string? Gender,
    string TargetScope,
    string? CloudPackId,
    int CloudVersion,
    bool IncludeChildren,
    string? ToneKey,
    string? TonePrompt,
    bool Public,
    int? OwnerAccountId,
    int? OwnerSubaccountId,
    string? OwnerName,
    string CatalogRevision)
{
    /// <summary>Whether the user shows this template; kept across catalog and cloud updates.</summary>
    public bool Enabled { get; init; } = true;
}
