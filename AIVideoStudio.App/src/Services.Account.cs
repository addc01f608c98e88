using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App;

public static partial class Services
{
    private static CloudBillingClient? _billing;
    private static PaymentService? _pay;

    /// <summary>The billing ledger of the identity signed in now; null while nobody is signed in.</summary>
    public static CloudBillingClient? Billing =>
        CloudIdentity.IsSignedIn(Settings) ? _billing ??= new(HttpClient, () => Settings, message => Logger.Write(message)) : null;

    /// <summary>Paid generations can be authorized: someone is signed in and the cloud address is set.</summary>
    public static bool CanUseCloudBilling
    {
        get
        {
            if (Billing is null) return false;
            try
            {
                CloudEndpointConfiguration.RequireConfiguredBaseUrl(Settings.CloudBaseUrl);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }

    /// <summary>Top-ups of the signed-in account's balance.</summary>
    public static PaymentService Pay() => _pay ??= new(HttpClient, () => Settings);
}
