using AIVideoStudio.App.Platform;

namespace AIVideoStudio.Core.Services;

/// <summary>Image picking for dialogs that keep their own list of paths, parented to the main window.</summary>
public static class FilePicker
{
    /// <summary>One background image, or any number of reference images; empty when cancelled.</summary>
    public static async Task<string[]> PickFilesAsync(bool background) =>
        background
            ? await FilePickerHelpers.PickImageAsync(App.App.MainWindowHandle) is { } path ? [path] : []
            : [.. await FilePickerHelpers.PickImagesAsync(App.App.MainWindowHandle)];
}
