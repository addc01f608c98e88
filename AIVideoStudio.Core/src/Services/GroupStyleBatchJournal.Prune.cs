using System.Text.Json.Nodes;

namespace AIVideoStudio.Core.Services;

public sealed partial class GroupStyleBatchJournal
{
    /// <summary>Deletes the entries of batches marked finished (covered); open and unknown entries stay.</summary>
    public void PruneCovered()
    {
        var folder = Path.GetDirectoryName(PathOf("_"))!;
        if (!Directory.Exists(folder)) return;
        foreach (var file in Directory.EnumerateFiles(folder, "*.json"))
            if (JsonNode.Parse(File.ReadAllText(file))?["journal_state"]?.ToString() == "COVERED") File.Delete(file);
    }
}
