/*
 * Opens local previews and exported listing packages for the detail production page through the
 * system launcher. PreviewAsync renders the latest detail and main images into an HTML file and
 * launches it. ShowListingExportedAsync summarises an exported package in a dialog and can hand
 * its root to OpenOutputAsync, which opens either a folder or a file.
 */
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics;
using System.Text;
using System.Text.Json;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage : Page
{
    private async System.Threading.Tasks.Task PreviewAsync(ProductState state)
    {
        var details = state.LastOutput?.DetailImages ?? Array.Empty<LocalDetailOutputFile>();
        // Current main images take priority over the last output. Fallback files with no recorded
        // size are treated as 1440×1440.
        var main = state.MainImages.Count > 0 ? state.MainImages : state.LastOutput?.MainImages.Select(file => new MainImageFile(file.Filename, file.Path, file.Width ?? 1440, file.Height ?? 1440, string.Empty)).ToArray() ?? Array.Empty<MainImageFile>();
        // The method aborts only when both lists are empty; either one alone is enough to build a
        // preview.
        if (details.Count == 0 && main.Count == 0) { state.Status.Text = "还没有可预览的详情页或主图。"; return; }
        try
        {
            // Generation observes _lifetime.Token, and the resulting OperationCanceledException is
            // ignored without any status message.
            var html = await DetailProductionPreview.CreateHtmlAsync(state.TaskName, details, main, state.Work, _lifetime.Token);
            var file = await StorageFile.GetFileFromPathAsync(html);
            // A false launch result means nothing opened the file, so the generated HTML path is
            // shown on the page status instead.
            if (!await Windows.System.Launcher.LaunchFileAsync(file)) { PageStatus.Text = $"HTML 预览已生成，但系统没有可用的浏览器：{html}"; }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { state.Status.Text = "预览失败：" + ex.Message; Services.Logger.Write($"详情页 HTML 预览失败：{ex}"); }
    }

    private async System.Threading.Tasks.Task ShowListingExportedAsync(UnifiedListingPackageResult result)
    {
        var text = new StringBuilder();
        text.AppendLine("已导出到：");
        text.AppendLine(result.Root);
        text.AppendLine();
        text.AppendLine($"图片：{result.ImageCount} 张");
        // The missing-items section is added only when the package reports gaps.
        if (result.Missing.Count > 0)
        {
            text.AppendLine();
            text.AppendLine("工作台会继续提示的缺项：");
            text.AppendLine(string.Join("、", result.Missing));
        }
        text.AppendLine();
        text.AppendLine("下一步：打开「电商工具 → 自动上架」的工作台，点「新增商品文件夹」选中这个文件夹；核对缺项后再开始上架任务。价格、库存、SKU 编码不会自动编造。");
        var dialog = new ContentDialog
        {
            Title = "上架资料包已导出",
            Content = new TextBlock { Text = text.ToString(), TextWrapping = TextWrapping.Wrap, MaxWidth = 620 },
            PrimaryButtonText = "打开文件夹",
            CloseButtonText = "关闭",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot
        };
        // Only the primary button opens the export root; the close button just dismisses the
        // dialog.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary) { await OpenOutputAsync(result.Root); }
    }
    private static async System.Threading.Tasks.Task OpenOutputAsync(string path)
    {
        // Blank paths, and paths that are neither an existing folder nor an existing file, do
        // nothing.
        if (string.IsNullOrWhiteSpace(path)) { return; }
        // Paths are made absolute because the StorageFolder and StorageFile path lookups need full
        // paths.
        if (Directory.Exists(path)) { await Windows.System.Launcher.LaunchFolderAsync(await StorageFolder.GetFolderFromPathAsync(Path.GetFullPath(path))); return; }
        if (File.Exists(path)) { await Windows.System.Launcher.LaunchFileAsync(await StorageFile.GetFileFromPathAsync(Path.GetFullPath(path))); }
    }
}
