namespace AIVideoStudio.Core.Services;

/// <summary>
/// The prompt of a cover's look image: the person (image 1) in one new look evolved from the style
/// reference (image 2), with the fixed grooming (image 3) when there is one.
/// </summary>
public static class CoverLookPromptRenderer
{
    public static string Build(ShootEnglishContent author, bool hasModel, string? gender, int imageCount, bool grooming) =>
        string.Join("\n", new[]
        {
            $"Create {imageCount} full-length fashion look image{(imageCount == 1 ? "" : "s")} of the {(hasModel ? "model" : "person")} in @Image1" +
                (string.IsNullOrWhiteSpace(gender) ? "" : $" ({gender.Trim().ToLowerInvariant()})") + "; keep the face, hair, skin and body exactly.",
            "@Image2 is the style reference: evolve one complete new look from it; never copy its exact garments, prints, logos, text, face or background.",
            "Look: " + author.Look,
            string.IsNullOrWhiteSpace(author.Fabric) ? null : "Fabric: " + author.Fabric,
            string.IsNullOrWhiteSpace(author.Fit) ? null : "Fit: " + author.Fit,
            string.IsNullOrWhiteSpace(author.Styling) ? null : "Styling: " + author.Styling,
            grooming ? "Hair and makeup: exactly as in @Image3 — " + author.HairMakeup : "Hair and makeup: " + author.HairMakeup,
            "Standing, whole outfit visible head to toe with footwear, plain light studio background, even soft light.",
            string.IsNullOrWhiteSpace(author.Negative) ? null : "Avoid: " + author.Negative,
        }.Where(line => line is not null));
}
