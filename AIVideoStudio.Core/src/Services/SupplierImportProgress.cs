namespace AIVideoStudio.Core.Services;

/// <summary>One step of a supplier import run: the style (its place among the styles run) and the files of it done.</summary>
public sealed record SupplierImportProgress(SupplierImportProgressPhase Phase, string StyleNo, int StyleIndex, int StyleCount,
    int Current, int Total, string CurrentFile, string Message, bool Failed);
