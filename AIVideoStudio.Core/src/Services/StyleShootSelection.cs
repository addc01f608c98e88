using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The style a shoot is taken in: one of the user's styles (Private) or a public style (Public),
/// with the background plates chosen for it. A selection of neither is a style whose snapshot is
/// not at hand.
/// </summary>
public sealed class StyleShootSelection
{
    private StyleShootSelection(StyleLibraryStyle? privateStyle, PublicStyle? publicStyle,
        StyleBackground? background, IReadOnlyList<StyleBackground>? backgrounds)
    {
        Private = privateStyle;
        Public = publicStyle;
        SelectedBackgrounds = backgrounds is { Count: > 0 } ? backgrounds : background is null ? [] : [background];
    }

    public StyleLibraryStyle? Private { get; }
    public PublicStyle? Public { get; }
    public bool IsPublic => Public is not null;
    public string StyleId => Public?.PublicId ?? Private?.StyleId ?? "";
    public string Name => Public?.DisplayTitle ?? Private?.Name ?? "";
    /// <summary>The chosen plates, in order; empty leaves the choice to the style's active plate.</summary>
    public IReadOnlyList<StyleBackground> SelectedBackgrounds { get; }

    /// <summary>FEMALE, MALE or "" as the style's analysis reads the person in its photos.</summary>
    public string ReferencePersonGender =>
        Private?.Analysis is { ValueKind: JsonValueKind.Object } analysis
        && analysis.TryGetProperty("reference_person_gender", out var gender) && gender.ValueKind == JsonValueKind.String
            ? gender.GetString()!.Trim().ToUpperInvariant()
            : "";

    public static StyleShootSelection Of(StyleLibraryStyle? style, StyleBackground? background = null,
        IReadOnlyList<StyleBackground>? backgrounds = null) => new(style, null, background, backgrounds);

    public static StyleShootSelection Of(PublicStyle style, StyleBackground? background = null,
        IReadOnlyList<StyleBackground>? backgrounds = null) => new(null, style, background, backgrounds);
}
