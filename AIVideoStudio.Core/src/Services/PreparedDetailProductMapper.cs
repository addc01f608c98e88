namespace AIVideoStudio.Core.Services;

/// <summary>Maps a prepared product's input to what layout draws from.</summary>
public static class PreparedDetailProductMapper
{
    /// <summary>Each image id with the file its page is laid out from.</summary>
    public static IReadOnlyDictionary<string, string> CreateImages(DetailProductionFolderInput input) =>
        input.Images.ToDictionary(image => image.ImageId, image => image.ForLayout(), StringComparer.Ordinal);
}
