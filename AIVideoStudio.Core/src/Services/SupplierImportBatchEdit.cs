namespace AIVideoStudio.Core.Services;

/// <summary>Sets kind, storage, view or colour on many files at once, and undoes it.</summary>
public static class SupplierImportBatchEdit
{
    /// <summary>A file can be edited while its style is open and it is neither uploaded nor failed.</summary>
    public static bool CanEdit(SupplierImportBatchEntry entry) =>
        !entry.Style.Completed && entry.Image.UploadedId.Length == 0 && entry.Image.Error.Length == 0;
}
