using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// A styling batch as the user confirmed it, recorded before it is sent: its fixed id, the recipe
/// (as JSON), the chosen product colours, the sample count, the quote shown, and the generated
/// outfit it replaces when it is a remake.
/// </summary>
public sealed record StylingBatchConfirmation(
    string BatchId,
    string SourceStyleId,
    string RequestJson,
    string[] SelectedSelectionIds,
    int SampleCount,
    StylingBatchQuote? Quote,
    string? ReplacesAssetId = null)
{
    public StylingBatchRequest Request() =>
        JsonSerializer.Deserialize<StylingBatchRequest>(RequestJson) ?? throw new InvalidOperationException("批次配方记录不完整。");
}
