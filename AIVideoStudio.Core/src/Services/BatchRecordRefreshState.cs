using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>Remembers the batch page last shown, so polling rebuilds the rows only when they changed.</summary>
public sealed class BatchRecordRefreshState
{
    private string? _shown;

    /// <summary>True, and remembered, when the batch's items or the page differ from the last call.</summary>
    public bool Update(JsonElement batch, int page)
    {
        var shown = page + ":" + (batch.TryGetProperty("items", out var items) ? items.GetRawText() : "");
        if (shown == _shown) return false;
        _shown = shown;
        return true;
    }
}
