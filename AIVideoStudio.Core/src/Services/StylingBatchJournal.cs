using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Styling batches confirmed on this machine and not yet acknowledged by the service, one JSON file
/// per batch in the folder, so a batch whose answer was lost is found again under its fixed id.
/// The workflow version each acknowledged batch ran is remembered (versions.json).
/// </summary>
public sealed class StylingBatchJournal(string directory)
{
    private static readonly object Gate = new();

    private string PathOf(string batchId) =>
        Path.Combine(directory, string.Concat(batchId.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)) + ".json");

    private string VersionsPath => Path.Combine(directory, "versions.json");

    public void Save(StylingBatchConfirmation confirmation)
    {
        lock (Gate)
        {
            Directory.CreateDirectory(directory);
            var path = PathOf(confirmation.BatchId);
            File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(confirmation));
            File.Move(path + ".tmp", path, true);
        }
    }

    /// <summary>The batches not yet acknowledged, oldest first.</summary>
    public List<StylingBatchConfirmation> Load()
    {
        lock (Gate)
        {
            if (!Directory.Exists(directory)) return [];
            return [.. Directory.EnumerateFiles(directory, "*.json").Where(file => file != VersionsPath)
                .OrderBy(File.GetLastWriteTimeUtc)
                .Select(file => JsonSerializer.Deserialize<StylingBatchConfirmation>(File.ReadAllText(file)))
                .OfType<StylingBatchConfirmation>()];
        }
    }

    /// <summary>The service holds the batch: its entry goes, and the version it runs is remembered.</summary>
    public void Acknowledge(string batchId, int workflowVersion)
    {
        lock (Gate)
        {
            File.Delete(PathOf(batchId));
            RememberWorkflowVersion(batchId, workflowVersion);
        }
    }

    /// <summary>The workflow version remembered for the batch; 0 when none is.</summary>
    public int KnownWorkflowVersion(string batchId)
    {
        lock (Gate) return Versions().GetValueOrDefault(batchId);
    }

    public void RememberWorkflowVersion(string batchId, int workflowVersion)
    {
        lock (Gate)
        {
            var versions = Versions();
            versions[batchId] = workflowVersion;
            Directory.CreateDirectory(directory);
            File.WriteAllText(VersionsPath, JsonSerializer.Serialize(versions));
        }
    }

    private Dictionary<string, int> Versions() =>
        File.Exists(VersionsPath) ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(VersionsPath)) ?? [] : [];
}
