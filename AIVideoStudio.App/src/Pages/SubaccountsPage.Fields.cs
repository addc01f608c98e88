/*
 * Holds the state that the page's partial parts share: the session the page opened with, the
 * preview lifetime and caches, in-flight downloads, rendered-row signatures and per-asset
 * durations. It also has small helpers for brushes, asset kinds, logging and local files.
 * SaveAsync writes a file to disk and records its path on the asset. ShowImage opens only that
 * local copy and otherwise asks the user to download first.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace AIVideoStudio.App.Pages;

// The fields the page's parts use and none of them declares, and the small helpers they call.
public sealed partial class SubaccountsPage : Page
{
    private readonly SubaccountManagementViewModel _model;
    private readonly CloudManagementClient _media;
    private readonly string _sessionRoot, _sessionToken;
    private readonly ManagementPreviewCache _previewCache;
    private readonly Dictionary<string, IDisposable> _previewLeases;
    private CancellationTokenSource _previewLife;
    private readonly DispatcherTimer _taskRefresh = new() { Interval = TimeSpan.FromSeconds(10) };
    /// <summary>
    /// In-flight downloads keyed by asset id, url, kind and size; CachedAsset removes each entry
    /// once its task ends.
    /// </summary>
    private readonly Dictionary<string, Task<string>> _downloads = new();
    private readonly Dictionary<string, (string Signature, Button Row)> _jobRows = new();
    private readonly Dictionary<string, ImageSource> _thumbnails = new();
    private readonly Dictionary<string, string> _durations = new();
    private readonly Dictionary<string, double> _durationSeconds = new();
    private readonly HashSet<string> _expandedPrompts = [];
    private int? _expandedId;
    /// <summary>
    /// Checked by OnCreate and OnStateChanged so no second dialog or search starts while one is
    /// shown.
    /// </summary>
    private bool _dialogOpen;
    private string _membersRendered = "", _detailSignature = "";
    private string? _detailRenderedKey;

    /// <summary>
    /// Expects "#RRGGBB": "#1A2B3C" gives red 26, green 43, blue 60, always fully opaque; a shorter
    /// string throws.
    /// </summary>
    private static SolidColorBrush Brush(string hex) => Brush(Color.FromArgb(255,
        Convert.ToByte(hex.Substring(1, 2), 16), Convert.ToByte(hex.Substring(3, 2), 16), Convert.ToByte(hex.Substring(5, 2), 16)));

    private static SolidColorBrush Brush(Color color) => new(color);

    private static bool IsImage(CloudJobAsset asset) => asset.Kind is "image" or "avatar";

    /// <summary>Notes in the log which management view was opened and whether the account may use it.</summary>
    private Task CaptureManagementProbe()
    {
        Services.Logger.Write($"子账号管理：{(_model.GlobalTasks ? "全站任务" : "子账号列表")}，{(_model.Authorized ? "已授权" : "未授权")}。{_model.Message}");
        return Task.CompletedTask;
    }

    private void ShowImage(string name, string? path)
    {
        if (path is null || !File.Exists(path)) { ShowFeedback($"「{name}」还没有下载到本机，请先下载。"); return; }
        _ = ImageViewer.ShowAsync(XamlRoot, path, name);
    }

    /// <summary>An output's candidates are the images of this one file on this machine.</summary>
    private void PreviewImageCandidates(IReadOnlyList<string> assetIds, string? path) =>
        ShowImage(assetIds.Count > 1 ? $"{assetIds.Count} 张候选图" : "生成结果", path);

    /// <summary>Downloads the file into the output folder; its previews then open the local copy.</summary>
    private async Task SaveAsync(CloudJobAsset asset)
    {
        try
        {
            var directory = Path.Combine(App.ResolveOutputDirectory(), "子账号任务");
            Directory.CreateDirectory(directory);
            var name = Path.GetFileName(asset.FileName);
            // GetFileName keeps only the last segment of the asset's name, so the copy lands in
            // this folder; a blank name falls back to the asset id.
            var path = Path.Combine(directory, string.IsNullOrWhiteSpace(name) ? asset.Id : name);
            await _model.DownloadAssetAsync(asset, path);
            // Recorded only after the download returns; ShowImage checks this path.
            asset.LocalPath = path;
            ShowFeedback("已保存到 " + path);
        }
        catch (Exception error) when (error is not OperationCanceledException)
        {
            // Cancellation propagates to the caller; any other failure is only reported in the
            // status lines.
            ShowFeedback("下载失败：" + error.Message);
        }
    }
}
