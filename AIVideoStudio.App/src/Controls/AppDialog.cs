using Microsoft.UI.Xaml;

namespace AIVideoStudio.App.Controls;

/// <summary>
/// The yes/no question pages ask before a paid or lasting step, under the name some pages call it by:
/// it is <see cref="AppDialogs.ConfirmAsync"/>, which shows it on the main window that holds every page.
/// </summary>
public static class AppDialog
{
    public static Task<bool> ConfirmAsync(XamlRoot root, string title, string message, string confirmText) =>
        AppDialogs.ConfirmAsync(title, message, confirmText);
}
