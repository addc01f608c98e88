using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    // A recipe batch's detail is its workbench: what was chosen there decides what the batch
    // list does next (open a product, go back to the original styling, or look at continuing).
    async Task<(int Version, string? Product, bool LegacyHistory, bool ResearchContinuation)> ShowRecipeBatchDetailAsync(
        StyleLibraryStyle style, string batch, StylingBatchConfirmation? draft, CancellationToken ct, int version)
    {
        var (retry, reuse, garment, settled) = await ShowRecipeBatchWorkbenchAsync(style, batch, version, draft!, ct);
        return (settled, garment, reuse, retry);
    }
}
