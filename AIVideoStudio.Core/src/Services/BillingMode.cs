namespace AIVideoStudio.Core.Services;

/// <summary>What an authorization draws on: the account's balance per use, or its credits, catalog allowance or subscription.</summary>
public static class BillingMode
{
    public const string Usage = "usage";
    public const string Credit = "credit";
    public const string Catalog = "catalog";
    public const string UserSubscription = "user_subscription";
}
