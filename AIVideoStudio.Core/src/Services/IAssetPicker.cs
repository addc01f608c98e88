namespace AIVideoStudio.Core.Services;

/// <summary>Picks local images, videos and folders for the view models; null or empty when the user cancels.</summary>
public interface IAssetPicker
{
    Task<string?> PickImageAsync();
    Task<IReadOnlyList<string>> PickImagesAsync();
    Task<string?> PickVideoAsync();
    Task<string?> PickFolderAsync();
}
