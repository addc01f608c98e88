namespace AIVideoStudio.Core.Services;

/// <summary>
/// What a shoot or an outfit follows: a library style, a public style, reference photos with their
/// brief, or a catalog name. <see cref="Companions"/> are the style's own accessory items, and
/// <see cref="LibraryStyleId"/> names the style in the library (a public id for a public style).
/// </summary>
public sealed record CreativeDirection(
    string Id,
    string Name,
    CreativeDirectionKind Kind,
    IReadOnlyList<ShootReferenceImage> References,
    string? Analysis,
    StylePhotoBrief? Brief,
    string? Summary,
    IReadOnlyList<string>? Keywords,
    string? ItemPolicy,
    CaptureLook? Capture,
    bool IsPublic,
    string? LibraryStyleId,
    IReadOnlyList<StyleLibraryItem>? Companions)
{
    /// <summary>A style of the user's library, with its photos as references and its linked items as companions.</summary>
    public static CreativeDirection FromLibrary(StyleLibraryStyle style)
    {
        var analysis = style.Analysis.ValueKind == System.Text.Json.JsonValueKind.Object ? style.Analysis.GetRawText() : null;
        var lightweight = StyleLightweightPresentation.Current(style)?.Analysis;
        var references = StyleHeroPhoto.Ordered(style).Where(photo => !photo.Discarded && photo.Sha256.Length > 0)
            .Select(photo => new ShootReferenceImage(style.StyleId, photo.Sha256, photo.Mime, "", photo.PhotoId,
                photo.Summary, photo.EffectiveReferenceRoles.FirstOrDefault()))
            .ToArray();
        return new(style.StyleId, style.Name, CreativeDirectionKind.Style, references, analysis,
            lightweight is null ? null : StylePhotoBrief.From(lightweight), style.Summary, style.Vibes,
            style.ItemPolicy is null ? null : string.Join(";", style.ItemPolicy.Select(pair => pair.Key + "=" + pair.Value)),
            null, false, style.StyleId, StyleCompanionBinding.ItemsFromStyle(style));
    }

    /// <summary>A style written from reference photos (the user's own, or a public style's).</summary>
    public static CreativeDirection UserBrief(string name, StylePhotoBrief brief, IReadOnlyList<ShootReferenceImage> references,
        string? analysis, IReadOnlyList<StyleLibraryItem>? companions, string? libraryStyleId, bool isPublic) =>
        new(libraryStyleId ?? "brief:" + name, name, CreativeDirectionKind.ReferenceStyle, references, analysis, brief,
            brief.Summary, brief.StyleKeywords, null, null, isPublic, libraryStyleId, companions);

    /// <summary>A catalog look without a style: only its name and what the catalog says.</summary>
    public static CreativeDirection Catalog(string name, string? analysis, StylePhotoBrief? brief,
        IReadOnlyList<ShootReferenceImage>? references) =>
        new("catalog:" + name, name, CreativeDirectionKind.Catalog, references ?? [], analysis, brief, brief?.Summary,
            brief?.StyleKeywords, null, null, false, null, null);
}
