namespace AIVideoStudio.Core.Services;

/// <summary>What a batch edit changed on one file: the fields it set, with their values before and after.</summary>
public sealed record SupplierImportBatchChange(SupplierImportBatchEntry Entry, SupplierImportBatchValues Before, SupplierImportBatchValues After);
