/*
 * Builds the cover poster prompt by giving each optional image its number after the person, who is
 * always @Image1, then writing one line per aspect that names that image or falls back to the
 * author's text. Typography quotes the copy's title, adding subtitle and caption only when they
 * are not empty.
 */
namespace AIVideoStudio.Core.Services;

/// <summary>
/// The prompt of a style's cover poster. Its images come in this order: the person, the look image,
/// the grooming, the style references, the background plate, each only when used; the prompt
/// numbers them the same way.
/// </summary>
public static class CoverPosterPromptRenderer
{
    public static string Build(ShootEnglishContent author, bool hasModel, string? gender, int styleImageCount, bool lookImage,
        bool grooming, bool backgroundPlate, CoverCopyPolicy.CoverCopy copy)
    {
        // Numbering starts at 2, and 0 marks an image that is not used. With a look image,
        // grooming, two style images and a plate, these become 2, 3, 4–5 and 6.
        var next = 2;
        var look = lookImage ? next++ : 0;
        var groomingImage = grooming ? next++ : 0;
        var styleImages = Enumerable.Range(next, styleImageCount).ToArray();
        next += styleImageCount;
        // The plate comes last, so next is not advanced.
        var plate = backgroundPlate ? next : 0;
        // Null lines are dropped, so an unused image leaves no line behind.
        return string.Join("\n", new[]
        {
            $"Editorial fashion cover poster, 9:16, of the {(hasModel ? "model" : "person")} in @Image1" +
                (string.IsNullOrWhiteSpace(gender) ? "" : $" ({gender.Trim().ToLowerInvariant()})") + "; keep the face, hair, skin and body exactly.",
            look > 0 ? $"Outfit: exactly the look of @Image{look}, every garment and accessory unchanged." : "Outfit: " + author.Look,
            groomingImage > 0 ? $"Hair and makeup: exactly as in @Image{groomingImage}." : "Hair and makeup: " + author.HairMakeup,
            styleImages.Length > 0 ? $"Mood, palette and light follow {string.Join(", ", styleImages.Select(i => "@Image" + i))}; never copy its person or garments." : null,
            plate > 0 ? $"Background: the plate of @Image{plate}, as it is." : $"Scene: {author.Scene}. Light: {author.Lighting}.",
            "Mood: " + author.Mood,
            CaptureLookPolicy.Prompt(author.Capture),
            $"Typography in clean English type, nothing else written: title \"{copy.Title}\"" +
                (copy.Subtitle.Length > 0 ? $", subtitle \"{copy.Subtitle}\"" : "") + (copy.Caption.Length > 0 ? $", caption \"{copy.Caption}\"" : "") + ".",
            string.IsNullOrWhiteSpace(author.Negative) ? null : "Avoid: " + author.Negative,
        }.Where(line => line is not null));
    }
}
