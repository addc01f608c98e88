namespace AIVideoStudio.Core.Services;

/// <summary>Which styles the batch options apply to.</summary>
public enum SupplierImportBatchScope
{
    SingleStyle,
    SameGroup,
}
