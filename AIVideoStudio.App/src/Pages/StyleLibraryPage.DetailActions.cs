using System.Text.Json;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The style detail toolbar and its "更多" menu (ShowDetail) name these entries; each opens the
// flow written for it elsewhere in the page, on the style that is open.
public sealed partial class StyleLibraryPage : Page
{
    async Task RunAnalysisAsync(CancellationToken ct)
    {
        if (_selected is not { } style || ct.IsCancellationRequested) return;
        await ExtractAsync(style, analysis: true);
    }

    async Task ReanalyzeAccessoriesAsync()
    {
        if (_selected is { } style) await ExtractAsync(style, analysis: false);
    }

    async Task CreateBatchOutfitsAsync(CancellationToken ct)
    {
        if (_selected is not { } style || ct.IsCancellationRequested) return;
        await ShowBatchActionsAsync(style, null);
    }

    async Task OpenPoolSettingsAsync()
    {
        if (_selected is { } style) await StyleItemPolicyAsync(style);
    }

    async Task OpenVisibilityAsync(CancellationToken ct)
    {
        if (_selected is not { } style || ct.IsCancellationRequested) return;
        // The menu entry 封面与公共风格 opens the dialog of that title, the fuller of the two cover
        // flows (upload, generate, clear, publish, unpublish).
        await EditStyleCover(style);
    }

    async Task AddAccessoriesAsync(CancellationToken ct)
    {
        if (_selected is not { } style || ct.IsCancellationRequested) return;
        await UploadStyleAccessoryAsync(style);
    }

    async Task OpenPublicAccessoriesAsync()
    {
        if (_selected is { } style) await AddPublicAccessoriesAsync(style);
    }

    Task ShowMakeupFixAsync(StyleLibraryStyle style) => FixMakeupAsync(style);

    // The dry run's quote of the products (QuoteDialogScope) is confirmed before the matching
    // starts; the report then opens on the new run.
    async Task AnalyzeStyleMatches(StyleLibraryStyle style)
    {
        if (_dialogOpen || _busy || _client is null) return;
        _dialogOpen = true;
        var ct = _lifetime.Token;
        var started = false;
        try
        {
            CheckSession();
            var request = new StyleMatchStartRequest(await EnsureStyleStoredAsync(style, ct), 0.78d, AddedProductCount: 0, MaxProducts: 0, DryRun: true);
            var preview = JsonSerializer.SerializeToElement((await MatchClient.StartMatchingAsync(request, ct)).Products ?? []);
            CheckSession();
            var scope = new QuoteDialogScope { preview = preview, selected = new(StringComparer.Ordinal), total = Text("", 13), checks = [], page = this,
                coversLifetime = CancellationTokenSource.CreateLinkedTokenSource(ct), coversGate = new SemaphoreSlim(4), coverTasks = [], coverStarts = [] };
            var grid = new OverviewWrapPanel { MinimumCellWidth = 200, MaximumColumns = 4 };
            foreach (var row in preview.EnumerateArray()) grid.Children.Add(scope.Card(row));
            var all = new Button { Content = "全选" };
            var none = new Button { Content = "全不选" };
            all.Click += (_, _) => scope.CheckAll();
            none.Click += (_, _) => scope.UncheckAll();
            scope.dialog = MatchConfirmation($"商品匹配分析 · {style.Name}",
                Scroll(new StackPanel { Spacing = 10, Children = { new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { all, none } }, grid, scope.total } }), "确认分析");
            scope.dialog.Opened += scope.OnDialogOpened;
            scope.dialog.Closed += scope.OnDialogClosed;
            scope.CheckAll();
            scope.UpdateTotal();
            if (await scope.dialog.ShowAsync() != ContentDialogResult.Secondary) return;
            CheckSession();
            await MatchClient.StartMatchingAsync(request with { DryRun = false }, ct);
            started = true;
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = "商品匹配分析未开始：" + ex.Message; }
        finally { _dialogOpen = false; }
        if (started) await StartMatchBatch(style);
    }

    // The match report dialog lists the earlier runs and starts a new one from inside.
    Task ShowStyleMatches(StyleLibraryStyle style) => StartMatchBatch(style);
}
