namespace AIVideoStudio.Core.Services;

/// <summary>How far a folder scan has got: files found, styles formed and the file being looked at.</summary>
public sealed record SupplierImportScanProgress(int Files, int Styles, string? CurrentPath);
