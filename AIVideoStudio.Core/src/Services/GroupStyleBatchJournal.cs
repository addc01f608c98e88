using System.Text.Json;
using System.Text.Json.Nodes;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Group-style batches recorded on this machine before they are sent, so a batch whose answer was
/// lost can be found again: one JSON file per batch in the folder. An entry stays until it is
/// acknowledged (or removed); a batch found finished is marked covered, no longer loaded, and pruned.
/// </summary>
public sealed partial class GroupStyleBatchJournal(string directory)
{
    private static readonly JsonSerializerOptions SnakeCase = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

    private string PathOf(string batchId) =>
        Path.Combine(directory, string.Concat(batchId.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)) + ".json");

    private void Write(string batchId, JsonObject entry)
    {
        Directory.CreateDirectory(directory);
        var path = PathOf(batchId);
        File.WriteAllText(path + ".tmp", entry.ToJsonString());
        File.Move(path + ".tmp", path, true);
    }

    private JsonObject? Read(string batchId) =>
        File.Exists(PathOf(batchId)) ? JsonNode.Parse(File.ReadAllText(PathOf(batchId))) as JsonObject : null;

    /// <summary>Records the batch as about to be sent; the entry carries its id as batch_id.</summary>
    public void Save(string batchId, JsonElement entry)
    {
        var node = JsonNode.Parse(entry.GetRawText()) as JsonObject ?? [];
        node["batch_id"] = batchId;
        node["recorded_at"] = DateTimeOffset.UtcNow.ToString("O");
        Write(batchId, node);
    }

    /// <summary>Records a billed request on a batch as about to be sent, with its key, price and request hash.</summary>
    public void Record(UnresolvedBatch batch)
    {
        var node = JsonSerializer.SerializeToNode(batch, SnakeCase)!.AsObject();
        node.Remove("original_json");
        Write(batch.BatchId, node);
    }

    /// <summary>The entries still open, as journaled batches whose <see cref="UnresolvedBatch.OriginalJson"/> is the entry as stored.</summary>
    public IReadOnlyList<UnresolvedBatch> Unresolved => [.. Load().Select(entry => new UnresolvedBatch
    {
        BatchId = entry.TryGetProperty("batch_id", out var id) ? id.ToString() : "",
        OriginalJson = entry.GetRawText(),
    })];

    /// <summary>The entries not yet acknowledged or found finished, oldest first.</summary>
    public List<JsonElement> Load()
    {
        if (!Directory.Exists(directory)) return [];
        return [.. Directory.EnumerateFiles(directory, "*.json")
            .Select(file =>
            {
                using var document = JsonDocument.Parse(File.ReadAllText(file));
                return document.RootElement.Clone();
            })
            .Where(entry => !(entry.TryGetProperty("journal_state", out var state) && state.GetString() == "COVERED"))
            .OrderBy(entry => entry.TryGetProperty("recorded_at", out var at) ? at.GetString() : "", StringComparer.Ordinal)];
    }

    /// <summary>The server has the batch: the entry is no longer needed.</summary>
    public void Acknowledge(string batchId) => File.Delete(PathOf(batchId));

    /// <summary>The batch is known finished; it is kept on file but no longer loaded.</summary>
    public void MarkCovered(string batchId) => Mark(batchId, "COVERED");

    /// <summary>The server does not know the batch; the entry stays, marked, and blocks nothing.</summary>
    public void MarkMissingUnknown(string batchId) => Mark(batchId, "MISSING_UNKNOWN");

    /// <summary>The request's outcome could not be confirmed (it may have been charged); the entry stays, marked, until reconciled.</summary>
    public void MarkUnknown(string batchId) => Mark(batchId, "UNKNOWN");

    private void Mark(string batchId, string state)
    {
        if (Read(batchId) is not { } entry) return;
        entry["journal_state"] = state;
        Write(batchId, entry);
    }
}
