namespace AIVideoStudio.Core.Services;

/// <summary>Guide progress is kept per signed-in identity; this names the one in the settings.</summary>
public static class GuidedTourScope
{
    public static string ForSettings(AppSettings settings) =>
        !CloudIdentity.IsSignedIn(settings) ? "signed-out"
        : CloudIdentity.IsUsingMainAccount(settings)
            ? "account:" + (settings.CloudMainAccountId?.ToString() ?? settings.CloudAccountEmail ?? "")
            : "subaccount:" + (settings.CloudSubaccountId?.ToString() ?? settings.CloudSubaccountEmail ?? "");
}
