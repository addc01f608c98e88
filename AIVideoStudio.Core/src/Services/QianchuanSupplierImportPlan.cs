namespace AIVideoStudio.Core.Services;

/// <summary>
/// An import prepared from Qianchuan drafts, which the import entry takes beside its key. The page prepares none:
/// its Qianchuan dialog hands the import a plan of the downloaded pictures instead.
/// </summary>
public sealed class QianchuanSupplierImportPlan;
