namespace AIVideoStudio.Core.Services;

/// <summary>A top-up order as the cloud knows it, with the account's balance once the order is paid.</summary>
public sealed record CloudPayStatus(CloudPayStatus.PayOrder Order, string? BalanceDisplay)
{
    public sealed record PayOrder(long OrderId, string Status, bool IsPaid, string AmountDisplay);
}
