namespace AIVideoStudio.Core.Services;

/// <summary>One file of a style, as batch editing addresses it.</summary>
public sealed record SupplierImportBatchEntry(SupplierImportStyle Style, SupplierImportImage Image);
