using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// What a shoot is directed by: a library style, a brief read from reference photos, or the catalog
/// product alone; with the brief, the style's look settings and analysis, the reference pictures and
/// the companion pieces that go with it.
/// </summary>
public sealed record CreativeDirection(
    string Id,
    string Name,
    CreativeDirectionKind Kind,
    IReadOnlyList<ShootReferenceImage> References,
    StylePhotoBrief? Brief,
    string? Summary,
    StyleGrooming? Grooming,
    StyleBodyProfile? BodyProfile,
    StyleBackground? Background,
    JsonElement Analysis,
    bool IsPublic,
    string? LibraryStyleId,
    IReadOnlyList<StyleLibraryItem>? Companions)
{
    /// <summary>A style of the user's library; its brief is its summary until a photo brief is read.</summary>
    public static CreativeDirection FromLibrary(StyleLibraryStyle style) => new(style.StyleId, style.Name, CreativeDirectionKind.Style, [],
        string.IsNullOrWhiteSpace(style.Summary) ? null : new StylePhotoBrief(style.Summary, null, null, "", "", null, null, null, "", null, null, "", 0, 0),
        style.Summary, style.Grooming, style.BodyProfile, style.Background, style.Analysis, false, style.StyleId, style.LinkedItems);

    /// <summary>A brief the user's reference photos gave, of a public style when <paramref name="publicId"/> names one.</summary>
    public static CreativeDirection UserBrief(string name, StylePhotoBrief brief, IReadOnlyList<ShootReferenceImage> references, string? summary,
        IReadOnlyList<StyleLibraryItem>? companions, string? publicId, bool isPublic) =>
        new(publicId ?? name, name, CreativeDirectionKind.ReferenceStyle, references, brief, summary ?? brief.Summary, null, null, null, default,
            isPublic, publicId, companions);

    /// <summary>The catalog product alone, named <paramref name="name"/>.</summary>
    public static CreativeDirection Catalog(string name, StylePhotoBrief? brief, string? summary, IReadOnlyList<ShootReferenceImage>? references) =>
        new(name, name, CreativeDirectionKind.Catalog, references ?? [], brief, summary, null, null, null, default, false, null, null);
}
