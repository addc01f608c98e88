namespace AIVideoStudio.Core.Services;

/// <summary>A subaccount of a main account, as the cloud reports it; amounts are in cents.</summary>
public sealed record CloudSubaccountInfo
{
    public int Id { get; init; }
    public string Name { get; init; } = "";
    /// <summary>The sign-in email; a subaccount without one cannot sign in.</summary>
    public string? Email { get; init; }
    public bool Enabled { get; init; }
    /// <summary>Spending cap; 0 means no limit.</summary>
    public int QuotaCent { get; init; }
    public int SpentCent { get; init; }
    /// <summary>Held by generations that are authorized but not yet settled.</summary>
    public int ReservedCent { get; init; }
    /// <summary>What is left under the cap; null when there is no cap.</summary>
    public int? RemainingCent { get; init; }
    public bool Qianchuan { get; init; }
    public bool HasPassword { get; init; }
    public bool GarmentManageAll { get; init; }
    /// <summary>Unix seconds; 0 when unknown.</summary>
    public long CreatedAt { get; init; }
}
