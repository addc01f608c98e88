namespace AIVideoStudio.Core.Services;

/// <summary>An account's Qianchuan material access, as an admin sees it.</summary>
public sealed record CloudAccountAccess(string OwnerEmail, string DisplayName, string Status, int MaterialAccountCount,
    int MaterialAccountLimit, List<CloudAccountAccess.MaterialAccount> Accounts)
{
    /// <summary>One authorized Qianchuan advertiser; Region is "CN" or "US".</summary>
    public sealed record MaterialAccount(string Region, string AdvertiserId, string? Note);
}
