namespace AIVideoStudio.Core.Services;

/// <summary>
/// A request to the outfit author: its instructions, the data it works on (JSON) and the images it
/// sees. <see cref="TransportMedia"/>, when set, lists what generation carries instead of the
/// author's images.
/// </summary>
public sealed record StyleOutfitAuthorRequest(string Instructions, string DataJson, IReadOnlyList<StyleOutfitMediaBinding> Media)
{
    public IReadOnlyList<StyleOutfitMediaBinding>? TransportMedia { get; init; }

    /// <summary>The images the generated photographs are made from, in their numbering.</summary>
    public IReadOnlyList<StyleOutfitMediaBinding> GenerationMedia => TransportMedia ?? Media;
}
