using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Views;

/// <summary>The cloud sign-in as a dialog sees it: the token in use, whether it is an admin's, and changes while the dialog is open.</summary>
public static class CloudLogin
{
    /// <summary>The token of the identity in use; null while nobody is signed in.</summary>
    public static string? TokenOrNull =>
        !CloudIdentity.IsSignedIn(Services.Settings) ? null
        : CloudIdentity.IsUsingMainAccount(Services.Settings) ? Services.Settings.CloudAccountToken
        : Services.Settings.CloudSubaccountToken;

    public static bool IsAdminToken => CloudAdmin.IsSignedInAsAdmin(Services.Settings);

    /// <summary>
    /// Until <paramref name="cancellationToken"/> is cancelled or the dialog closes, calls
    /// <paramref name="changed"/> (signed in or not) on the dialog's thread whenever the token in use
    /// stops being <paramref name="token"/>.
    /// </summary>
    public static void BindDialog(ContentDialog dialog, string? token, Action<bool> changed, CancellationToken cancellationToken)
    {
        var current = token;
        void OnSettingsChanged() => dialog.DispatcherQueue.TryEnqueue(() =>
        {
            if (cancellationToken.IsCancellationRequested || TokenOrNull == current) return;
            current = TokenOrNull;
            changed(current is not null);
        });
        void Unbind() => Services.SettingsChanged -= OnSettingsChanged;
        Services.SettingsChanged += OnSettingsChanged;
        dialog.Closed += (_, _) => Unbind();
        cancellationToken.Register(Unbind);
    }
}
