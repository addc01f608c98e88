namespace AIVideoStudio.Core.Services;

/// <summary>Sets kind, storage, view or colour on many files at once, and undoes it.</summary>
public static class SupplierImportBatchEdit
{
    /// <summary>A file can be edited while its style is open and it is neither uploaded nor failed.</summary>
    public static bool CanEdit(SupplierImportBatchEntry entry) =>
        !entry.Style.Completed && entry.Image.UploadedId.Length == 0 && entry.Image.Error.Length == 0;

    /// <summary>Sets the values on the editable entries; returns one change per file that changed.</summary>
    public static IReadOnlyList<SupplierImportBatchChange> Apply(IEnumerable<SupplierImportBatchEntry> entries, SupplierImportBatchValues values)
    {
        var changes = new List<SupplierImportBatchChange>();
        foreach (var entry in entries.Where(CanEdit))
        {
            var image = entry.Image;
            string? Changed(string? value, string current) => value is not null && value != current ? value : null;
            var after = new SupplierImportBatchValues(Changed(values.Kind, image.Kind), Changed(values.Storage, image.StorageDisposition),
                Changed(values.View, image.View), Changed(values.Color, image.Color));
            if (!after.HasChanges) continue;
            var before = new SupplierImportBatchValues(after.Kind is null ? null : image.Kind, after.Storage is null ? null : image.StorageDisposition,
                after.View is null ? null : image.View, after.Color is null ? null : image.Color);
            image.Kind = after.Kind ?? image.Kind;
            image.StorageDisposition = after.Storage ?? image.StorageDisposition;
            image.View = after.View ?? image.View;
            image.Color = after.Color ?? image.Color;
            changes.Add(new SupplierImportBatchChange(entry, before, after));
        }
        return changes;
    }

    /// <summary>
    /// Puts back the values the changes replaced, field by field, where the field still holds the
    /// batch value (a field edited by hand since stays); returns how many files got a value back.
    /// </summary>
    public static int Restore(IEnumerable<SupplierImportBatchChange> changes)
    {
        var restored = 0;
        foreach (var (entry, before, after) in changes)
        {
            var image = entry.Image;
            var any = false;
            if (after.Kind is not null && image.Kind == after.Kind) { image.Kind = before.Kind!; any = true; }
            if (after.Storage is not null && image.StorageDisposition == after.Storage) { image.StorageDisposition = before.Storage!; any = true; }
            if (after.View is not null && image.View == after.View) { image.View = before.View!; any = true; }
            if (after.Color is not null && image.Color == after.Color) { image.Color = before.Color!; any = true; }
            if (any) restored++;
        }
        return restored;
    }
}
