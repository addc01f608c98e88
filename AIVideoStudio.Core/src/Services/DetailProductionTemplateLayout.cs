namespace AIVideoStudio.Core.Services;

/// <summary>
/// What the template editor keeps in a private template's folder: layout.json (the hero's crop
/// factor and focus, the limits of images and size rows, how close-ups and model photos fit, the
/// section order and the model information lines as tag and value), the brand logo that replaces
/// the brand text and the model portrait.
/// </summary>
public sealed record DetailProductionTemplateLayout(double Zoom, string Focus, Dictionary<string, int> Limits, string DetailsFit,
    string GalleryModelFit, List<string> SectionOrder, List<string[]> ModelLines)
{
    public const string FileName = "layout.json", LogoFileName = "brand-logo.png", PortraitFileName = "model-portrait.png";

    /// <summary>The layout saved in <paramref name="directory"/>; null when the template has none.</summary>
    public static DetailProductionTemplateLayout? Read(string? directory) =>
        directory is null ? null : DetailProductionJson.Read<DetailProductionTemplateLayout>(Path.Combine(directory, FileName));

    public void Write(string directory) => DetailProductionJson.Write(Path.Combine(directory, FileName), this);

    /// <summary>The limit set for <paramref name="key"/>, never above <paramref name="most"/>.</summary>
    public int Limit(string key, int most) => Limits.TryGetValue(key, out var limit) && limit > 0 ? Math.Min(limit, most) : most;

    /// <summary>Where <paramref name="kind"/> stands in the saved order; sections it does not name follow.</summary>
    public int Position(string kind) => SectionOrder.IndexOf(kind) is >= 0 and var index ? index : SectionOrder.Count;
}
