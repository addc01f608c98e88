namespace AIVideoStudio.Core.Services;

/// <summary>
/// The catalog as read at <see cref="SavedAt"/>: one entry per product colour. Products whose
/// records could not be read are listed in <see cref="Failures"/>; they are unknown, not excluded.
/// </summary>
public sealed record StyleOutfitCatalogSnapshot(DateTimeOffset SavedAt, IReadOnlyList<StyleOutfitCatalogEntry> Entries, string[] Failures)
{
    public bool IsComplete => Failures.Length == 0;
}
