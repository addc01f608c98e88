namespace AIVideoStudio.Core.Services;

/// <summary>The values a batch edit sets; null leaves that field as it is.</summary>
public sealed record SupplierImportBatchValues(string? Kind, string? Storage, string? View, string? Color)
{
    public bool HasChanges => Kind is not null || Storage is not null || View is not null || Color is not null;
}
