using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The entry to the supplier import dialog (GarmentLibraryPage.ImportDialog.cs).
public sealed partial class GarmentLibraryPage
{
    // Files go with the product being edited when one is open, else to the cloud.
    private string Stage => _garment is null ? StagingMode.Cloud : StagingMode.Garment;

    private static bool HasExactTarget(SupplierImportStyle style) => style.ImportMode != "NEW" && !string.IsNullOrWhiteSpace(style.ProductId);

    /// <summary>
    /// Opens the import for the given pictures, a preview plan's pictures, or a picked folder's files; while an
    /// import runs, its progress instead. The Qianchuan dialog hands in its downloaded pictures as the preview plan,
    /// which the dialog opens with as it is (its names, categories and supplier).
    /// </summary>
    private async Task ShowSupplierImportAsync(string? targetProductId = null, bool singleProduct = false, IReadOnlyList<string>? files = null,
        SupplierImportPlan? preview = null, QianchuanSupplierImportPlan? prepared = null, string? preparedKey = null)
    {
        if (_supplierImportBusy || _supplierImportActivity is { Running: true }) { await ShowSupplierImportProgressAsync(); return; }
        files ??= preview?.Styles.SelectMany(s => s.Images).Select(i => i.Path).ToArray();
        var folder = files is null ? await FilePickerHelpers.PickFolderAsync(App.MainWindowHandle) : null;
        if (files is null && folder is null) return;
        if (singleProduct) targetProductId ??= _garment;
        var activity = _supplierImportActivity ??= new SupplierImportActivity();
        _supplierImportBusy = true;
        try
        {
            if (folder is not null)
            {
                // A single product's folder is one product; otherwise each first-level folder is one, and loose
                // pictures go by the style number their names start with. The scan runs as the import's activity, so
                // 停止任务 ends it.
                Action<SupplierImportScanProgress> report = p =>
                {
                    activity.Status = $"正在扫描：{p.Files} 个文件";
                    DispatcherQueue.TryEnqueue(() => { StatusText.Text = $"已发现 {p.Files} 个文件 · {p.Styles} 款"; DetailText.Text = string.IsNullOrWhiteSpace(p.CurrentPath) ? "" : "当前：" + p.CurrentPath; });
                };
                using var scan = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
                var scanning = Task.Run(() => singleProduct ? SupplierImportPlan.ScanSingleLight(folder, report, scan.Token) : SupplierImportPlan.ScanLight(folder, report, scan.Token), scan.Token);
                await activity.Run(() => scanning);
                // A stop ends the activity's wait at once, and the scan at its next check.
                scan.Cancel();
                if (activity.Error is { } error) { Message("供应商导入未完成：" + error, InfoBarSeverity.Error); return; }
                if (!scanning.IsCompletedSuccessfully) return;
                preview = scanning.Result;
                files = preview.Styles.SelectMany(s => s.Images).Select(i => i.Path).ToArray();
            }
            var root = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl;
            await ShowImportDialogAsync(files!, _demo, Services.Settings.CloudAccountToken, root, _supplierImportActivity, targetProductId, preview);
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { Message("供应商导入未完成：" + ex.Message, InfoBarSeverity.Error); }
        finally { _supplierImportBusy = false; }
    }

    private static async Task ClickAsync(Button button)
    {
        // Raised through the automation invoke pattern so the button's own Click handlers run, then the UI settles.
        var peer = new Microsoft.UI.Xaml.Automation.Peers.ButtonAutomationPeer(button);
        ((Microsoft.UI.Xaml.Automation.Provider.IInvokeProvider)peer.GetPattern(Microsoft.UI.Xaml.Automation.Peers.PatternInterface.Invoke)).Invoke();
        await Task.Delay(70);
        button.UpdateLayout();
    }
}
