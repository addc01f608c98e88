namespace AIVideoStudio.Core.Services;

/// <summary>
/// The reference images of an OOTD video request, in order (contact sheet, first frame, identity,
/// first SKU), the prompt that introduces them, and how many reference slots the catalog and the
/// first frame may take.
/// </summary>
public sealed record OotdVideoReferenceMedia(string Kind, string Prompt, IReadOnlyList<string> Urls, int CatalogSlots, int FirstFrameSlots)
{
    /// <summary>References given as web URLs the provider fetches itself.</summary>
    public const string WebUrlKind = "web_url";
}
