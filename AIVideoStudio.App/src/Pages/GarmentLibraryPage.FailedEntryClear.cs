using System.Net.Http.Headers;
using System.Text.Json;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    /// <summary>
    /// Clears the visible failed or stuck entries whose Key matches key, after confirmation; wait
    /// is not read here.
    /// </summary>
    private async Task RefreshCurrentAsync(bool wait, string key)
    {
        if (_client == null || _garment == null || _demo) return;
        var client = _client;
        var garment = _garment;
        var scope = _scope;
        // Clear only failures visible in this same selected context.
        var visibleFailures = VisibleGenerationRequests().Where(x => x.Key == key).ToArray();
        if (visibleFailures.Length == 0) return;
        var failedOnly = visibleFailures.Any(x => x.State != "FAILED");
        var confirm = await ProductDialog(
            failedOnly ? "移除异常占位？" : "移除失败记录？",
            failedOnly
                ? $"移除 {visibleFailures.Length} 条异常占位并停止本机自动续查。云端原任务及费用记录保留。移除占位不会取消云端生成、退款或重新生成。"
                : $"移除 {visibleFailures.Length} 条失败记录。成功图片和正在执行的任务会保留，费用记录不变。",
            "确认移除").ShowAsync();
        if (confirm != ContentDialogResult.Secondary) return;
        CheckIdentity();
        // The dialog awaits the user, so client, garment or scope may have changed meanwhile; bail
        // out rather than act on a different context.
        if (!ReferenceEquals(client, _client) || garment != _garment || scope != _scope) return;
        // Entries neither FAILED nor RESULT_UNKNOWN are still running: they are not dismissed
        // remotely, only hidden locally with polling paused.
        var latestVisible = visibleFailures
            .Where(x => x.State != "FAILED" && x.State != "RESULT_UNKNOWN")
            .ToArray();
        // Only FAILED and RESULT_UNKNOWN entries with an operation id are dismissed at the
        // service, each id once, sent in batches of at most 256.
        var operations = visibleFailures
            .Except(latestVisible)
            .Select(x => x.Operation)
            .Where(x => !string.IsNullOrEmpty(x))
            .Distinct()
            .ToArray();
        foreach (var operationsChunk in operations.Chunk(256))
        {
            await client.DismissFailedGarmentRequestsAsync(
                garment, operationsChunk, _lifetime.Token);
        }
        CheckIdentity();
        // The dismiss calls await too, so the context is checked again before local state changes.
        if (!ReferenceEquals(client, _client) || garment != _garment || scope != _scope) return;
        var clearedKeys = visibleFailures.Select(x => x.Key).ToHashSet();
        var previous = _pending.ToList();
        _pending.RemoveAll(x => clearedKeys.Contains(x.Key));
        _pending.AddRange(latestVisible.Select(x => x with
        {
            Hidden = true,
            PollingPaused = true
        }));
        // If saving fails, the in-memory list is restored so it keeps matching what was last
        // persisted.
        try { SavePending(); }
        catch { _pending = previous; throw; }
        _groupActivity.RemoveAll(a => clearedKeys.Contains(a.Key));
        await RenderGalleryAsync();
        SetEnabled();
        Message($"已移除 {visibleFailures.Length} 条异常占位。",
            InfoBarSeverity.Success);
    }

#if false // uncalled lesser copy of ProductGroupChanged (.GroupActions.cs), which the xaml hooks
    private async void ProductGroupFilter_SelectionChanged(
        object sender, SelectionChangedEventArgs e)
    {
        if (ProductGroupFilter.SelectedItem is not ComboBoxItem item) return;
        var groupId = item.Tag?.ToString();
        // Demo mode and items without a Tag never switch the group version.
        if (!_demo && !string.IsNullOrEmpty(groupId))
            await RunMaterialActionAsync(() =>
                SelectProductGroupVersionAsync(groupId));
    }
#endif
}
