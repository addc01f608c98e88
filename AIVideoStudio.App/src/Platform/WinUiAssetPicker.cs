/*
 * Implements asset picking by forwarding each request to FilePickerHelpers with the main window
 * handle, so the pickers are owned by the app window.
 */
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// 素材选择器的 WinUI 实现：直接复用平台层已有的文件选择器（挂主窗口句柄）。
/// </summary>
internal sealed class WinUiAssetPicker : IAssetPicker
{
    public Task<string?> PickImageAsync() => FilePickerHelpers.PickImageAsync(App.MainWindowHandle);
    public Task<IReadOnlyList<string>> PickImagesAsync() => FilePickerHelpers.PickImagesAsync(App.MainWindowHandle);
    public Task<string?> PickVideoAsync() => FilePickerHelpers.PickVideoAsync(App.MainWindowHandle);
    public Task<string?> PickFolderAsync() => FilePickerHelpers.PickFolderAsync(App.MainWindowHandle);
}
