using AIVideoStudio.App.Controls;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// The library pages' outcome notice. It is raised from handlers that do not wait for it, so it is
/// shown without blocking them; a repeat of the same notice within seconds is not shown twice.
/// </summary>
public static class ErrorBanner
{
    public static void Success(string title, string message) => _ = AppDialogs.ShowSuccessAsync(title, message);
}
