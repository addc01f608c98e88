namespace AIVideoStudio.Core.Services;

/// <summary>Where the batch sends the files: as the default says, to the cloud, or kept on this machine.</summary>
public enum SupplierImportBatchStaging
{
    Global,
    Cloud,
    Local,
}
