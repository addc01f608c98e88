namespace AIVideoStudio.Core.Services;

/// <summary>
/// AnalyzeWithProgressAsync reports Compressing, Uploading, Classifying, Validating and Completed
/// in that order.
/// </summary>
public enum SupplierImportProgressPhase
{
    Connecting,
    DownloadingFile,
    Compressing,
    Uploading,
    Analyzing,
    Classifying,
    Validating,
    SavingProduct,
    Completed,
    Cancelling,
}
