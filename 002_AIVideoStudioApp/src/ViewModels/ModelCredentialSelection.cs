using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.ViewModels;

/// <summary>The composer's selected model and the catalog records its standard credential is kept in.</summary>
public sealed class ModelCredentialSelection(Func<string?> selectedName)
{
    private List<ModelCatalog.Record>? _records;

    public string? SelectedName => selectedName();
    public IReadOnlyList<ModelCatalog.Record> Records => Loaded;
    private List<ModelCatalog.Record> Loaded => _records ??= [.. ModelCatalog.Load()];

    /// <summary>Makes the signature and its score summary the selected model's standard credential.</summary>
    public void UseStandardCredential(string? signature, string? scoreSummary)
    {
        if (SelectedName is not { Length: > 0 } name) return;
        Loaded.RemoveAll(record => string.Equals(record.Name, name, StringComparison.OrdinalIgnoreCase));
        Loaded.Add(new ModelCatalog.Record(name, signature, scoreSummary));
    }

    /// <summary>Reads the catalog again at the next use.</summary>
    public void Reload() => _records = null;
}
