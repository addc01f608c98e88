namespace AIVideoStudio.Core.Services;

/// <summary>A subaccount as one row of the subaccount management list.</summary>
public sealed record SubaccountRow(CloudSubaccountInfo Data);
