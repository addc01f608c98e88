namespace AIVideoStudio.Core.Services;

/// <summary>Who a sign-in is for, as the "kind" of its token.</summary>
public static class CloudPrincipalKind
{
    public const string Subaccount = "subaccount";
}
