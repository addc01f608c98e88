using System.Text.Json;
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

    async Task RunProductMatchAnalysisAsync(CancellationToken ct)
    {
        if (_selected is not { } style || ct.IsCancellationRequested) return;
        await StartMatchBatch(style);
    }

    async Task ManageBackgroundsAsync(CancellationToken ct)
    {
        if (_selected is not { } style || ct.IsCancellationRequested) return;
        await ShowBackgroundManagementAsync(style);
    }

    async Task OpenSharedLookSettingsAsync()
    {
        if (_selected is { } style) await FixMakeupAsync(style);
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

    Task AnalyzeStyleMatches(StyleLibraryStyle style) => StartMatchBatch(style);

    // The match report dialog lists the earlier runs and starts a new one from inside.
    Task ShowStyleMatches(StyleLibraryStyle style) => StartMatchBatch(style);

    async Task OpenMatchReportAsync()
    {
        if (_selected is { } style) await StartMatchBatch(style);
    }
}
