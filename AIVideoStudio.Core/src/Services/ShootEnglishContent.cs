namespace AIVideoStudio.Core.Services;

/// <summary>
/// The English brief the shoot's author writes for one direction: the look, scene, grooming and
/// camera of the shots, and for covers the poster copy. Json keeps the author's whole answer and
/// Source where the brief came from.
/// </summary>
public sealed record ShootEnglishContent(
    string DirectionName,
    string TargetFacts,
    string Look,
    string Scene,
    string Mood,
    CaptureLook Capture,
    IReadOnlyList<string> ColorRelationships,
    string HairMakeup,
    IReadOnlyList<string> Poses,
    string Json,
    string Source,
    int ShotCount,
    string WearingRole,
    string BaseLayer,
    IReadOnlyList<string>? TextCompanions,
    string IdentityMode,
    string? IdentityDescription,
    bool Headless,
    string Framing,
    string BackgroundMode,
    string Background,
    string Lighting,
    string? CoverTitle,
    string? CoverSubtitle,
    string? CoverCaption,
    string Fabric,
    string Fit,
    string Styling,
    string Negative,
    string? GroomingGender);
