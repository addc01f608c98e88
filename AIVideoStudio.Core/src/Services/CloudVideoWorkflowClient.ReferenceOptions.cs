using System.Text.Json;

namespace AIVideoStudio.Core.Services;

// Talking remakes of a reference video ("remake" workflows): the plans made for the main window's
// people, products and theme, and the ones made earlier, each with the quote it was priced at.
public sealed partial class CloudVideoWorkflowClient
{
    private const string ReferenceKind = "remake";

    /// <summary>Prices and creates a remake for these materials and reads its plans back (they are made when read).</summary>
    public async Task<VideoWorkflowGenerationResult> TakeReferenceVideoOptionsAsync(IReadOnlyList<string> persons, IReadOnlyList<string> images, string theme)
    {
        var quote = await JsonAsync(HttpMethod.Post, "quote",
            new { kind = ReferenceKind, outputSeconds = VideoWorkflowInputs.OutputSeconds(ReferenceKind, 0, 5, 4) }, CancellationToken.None);
        var created = await JsonAsync(HttpMethod.Post, "", new
        {
            kind = ReferenceKind,
            materials = persons.Concat(images).Select(Path.GetFileName),
            options = new { theme = theme.Trim() },
            quote,
        }, CancellationToken.None);
        var options = await JsonAsync(HttpMethod.Get, Uri.EscapeDataString(created.GetProperty("workflowId").GetString()!), null, CancellationToken.None);
        return new VideoWorkflowGenerationResult(options, quote, true);
    }

    /// <summary>New plans when the materials or theme differ from those workflow <paramref name="workflowId"/> was made from; null when they don't.</summary>
    public async Task<VideoWorkflowGenerationResult?> TakeReferenceVideoOptionsIfChangedAsync(IReadOnlyList<string> persons, IReadOnlyList<string> images,
        string theme, string workflowId)
    {
        var made = await JsonAsync(HttpMethod.Get, Uri.EscapeDataString(workflowId), null, CancellationToken.None);
        var materials = made.TryGetProperty("materials", out var list) && list.ValueKind == JsonValueKind.Array
            ? list.EnumerateArray().Select(item => item.ToString()) : [];
        var madeTheme = made.TryGetProperty("options", out var options) && options.ValueKind == JsonValueKind.Object
            && options.TryGetProperty("theme", out var text) ? text.GetString() ?? "" : "";
        return materials.SequenceEqual(persons.Concat(images).Select(Path.GetFileName)!) && madeTheme == theme.Trim()
            ? null
            : await TakeReferenceVideoOptionsAsync(persons, images, theme);
    }

    /// <summary>The account's remakes under "data", newest first: each row is the workflow's fields, with the whole workflow under "options".</summary>
    public async Task<Dictionary<string, List<Dictionary<string, object?>>>> LastReferenceVideoOptionsAsync()
    {
        var root = await JsonAsync(HttpMethod.Get, "", null, CancellationToken.None);
        var rows = (root.TryGetProperty("items", out var items) && items.ValueKind == JsonValueKind.Array ? items.EnumerateArray().ToArray() : [])
            .Where(item => item.TryGetProperty("kind", out var kind) && kind.GetString() == ReferenceKind)
            .Select(item =>
            {
                var row = item.EnumerateObject().ToDictionary(field => field.Name, field => (object?)field.Value.Clone());
                row["options"] = item.Clone();
                return row;
            })
            .OrderByDescending(row => row.TryGetValue("updated_at", out var updated) ? updated?.ToString() : "", StringComparer.Ordinal)
            .ToList();
        return new() { ["data"] = rows };
    }
}
