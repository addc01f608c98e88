namespace AIVideoStudio.Core.Services;

/// <summary>
/// Who is signed in, as kept in the settings: the main account's token and email, and, when a
/// subaccount is in use, that subaccount's id, token and email as well.
/// </summary>
public static class CloudIdentity
{
    public static bool IsSignedIn(AppSettings settings) =>
        !string.IsNullOrWhiteSpace(settings.CloudAccountToken) || !string.IsNullOrWhiteSpace(settings.CloudSubaccountToken);

    public static bool IsUsingMainAccount(AppSettings settings) =>
        !string.IsNullOrWhiteSpace(settings.CloudAccountToken) && string.IsNullOrWhiteSpace(settings.CloudSubaccountToken);

    /// <summary>The token of the identity in use: the subaccount's when one is in use, else the main account's.</summary>
    internal static string? ActiveToken(AppSettings settings) =>
        IsUsingMainAccount(settings) ? settings.CloudAccountToken : settings.CloudSubaccountToken;

    public static string? SignedInEmail(AppSettings settings) =>
        !IsSignedIn(settings) ? null
        : IsUsingMainAccount(settings) ? settings.CloudAccountEmail
        : settings.CloudSubaccountEmail;

    /// <summary>The main account's email while a subaccount is in use; null otherwise.</summary>
    public static string? ParentAccountEmail(AppSettings settings) =>
        IsSignedIn(settings) && !IsUsingMainAccount(settings) ? settings.CloudAccountEmail : null;

    /// <summary>The email the login dialog starts with: the one last used to sign in.</summary>
    public static string LoginEmailPrefill(AppSettings settings) =>
        (string.IsNullOrWhiteSpace(settings.CloudSubaccountEmail) ? settings.CloudAccountEmail : settings.CloudSubaccountEmail) ?? "";

    public static void ApplyMainAccount(AppSettings settings, string token, string? email)
    {
        settings.CloudAccountToken = token;
        settings.CloudAccountEmail = email;
        settings.CloudSubaccountId = null;
        settings.CloudSubaccountToken = null;
        settings.CloudSubaccountEmail = null;
    }

    /// <summary>Signs in as subaccount <paramref name="subaccountId"/> of the main account; <paramref name="subaccountName"/> is only shown, not kept.</summary>
    public static void ApplySubaccount(AppSettings settings, string token, string? email, int subaccountId,
        string? subaccountName, string subaccountToken, string? subaccountEmail)
    {
        settings.CloudAccountToken = token;
        settings.CloudAccountEmail = email;
        settings.CloudSubaccountId = subaccountId;
        settings.CloudSubaccountToken = subaccountToken;
        settings.CloudSubaccountEmail = subaccountEmail;
    }
}
