using System.Security.Cryptography;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using static AIVideoStudio.App.Services;

namespace AIVideoStudio.App.Pages;

// The creative direction a photo shoot follows: the chosen style, or the photography references.
public sealed partial class ComposerPage
{
    private const string PhotographyReferenceName = "摄影参考";

    /// <summary>A library style as the library keeps it; a public style by its id, name and companions.</summary>
    private static CreativeDirection DirectionForSelection(StyleShootSelection selection) =>
        selection.Private is { } style
            ? CreativeDirection.FromLibrary(style)
            : new CreativeDirection(selection.StyleId, selection.Name, CreativeDirectionKind.ReferenceStyle, [], null, null, null,
                null, null, null, true, selection.StyleId, StyleCompanionBinding.ItemsFromPublic(selection.Public?.Companions));

    private Task<CreativeDirection> DirectionForPhotographyReferenceAsync(CancellationToken cancellationToken) =>
        DirectionForPhotographyReferenceAsync(ViewModel.StyleReferenceImagePaths, cancellationToken, null);

    /// <summary>
    /// The brief read from <paramref name="references"/> (the first three), handing on
    /// <paramref name="styleFiles"/> as the direction's images (the references themselves when null).
    /// Without a usable brief the shoot follows the images as they are.
    /// </summary>
    private async Task<CreativeDirection> DirectionForPhotographyReferenceAsync(IReadOnlyList<string> references,
        CancellationToken cancellationToken, IReadOnlyList<string>? styleFiles)
    {
        var brief = await ClientStyleOutfitPreparation.AnalyzePhotographyReferenceAsync(references, Logger.Write, cancellationToken);
        var images = (styleFiles ?? references).Where(File.Exists).Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(path => new ShootReferenceImage(null, Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path))),
                Path.GetExtension(path).ToLowerInvariant() switch { ".png" => "image/png", ".webp" => "image/webp", _ => "image/jpeg" },
                path, null, null, null))
            .ToArray();
        return brief is null
            ? CreativeDirection.Catalog(PhotographyReferenceName, null, null, images)
            : CreativeDirection.UserBrief(PhotographyReferenceName, brief, images, null, null, null, false);
    }
}
