namespace AIVideoStudio.Core.Services;

/// <summary>A Qianchuan shop: its advertiser account, and how many of its promoted products the shared pool keeps.</summary>
public sealed record QianchuanShop(string? Id, string Name, string AccountId, int SelectedProductCount)
{
    public string DisplayName => string.IsNullOrWhiteSpace(Name) ? Id ?? AccountId : Name;
}
