using System.Text.Json;

namespace AIVideoStudio.Core.Services;

public static class BatchReconciliationClassifier
{
    /// <summary>A journaled entry as a batch record, keeping the fields a newer version wrote.</summary>
    public static JsonElement ForwardCompatibleJson(string originalJson)
    {
        using var document = JsonDocument.Parse(originalJson);
        return document.RootElement.Clone();
    }
}
