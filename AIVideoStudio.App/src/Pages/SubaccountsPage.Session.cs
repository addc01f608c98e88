using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class SubaccountsPage : Page
{
    /// <summary>The page stays open only while the account it opened with is still signed in and may
    /// still use it (the same rule as the model's Authorized); the shell checks this when settings change.</summary>
    public bool IsSessionValid
    {
        get
        {
            var settings = Services.Settings;
            return _sessionRoot == (settings.CloudBaseUrl ?? "") && _sessionToken == (settings.CloudAccountToken ?? "")
                && CloudIdentity.IsUsingMainAccount(settings)
                && (!_model.GlobalTasks || CloudAdmin.IsSignedInAsOwner(settings));
        }
    }
}
