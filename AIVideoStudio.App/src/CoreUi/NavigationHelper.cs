using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.Core.Services;

public static class NavigationHelper
{
    /// <summary>Navigates <paramref name="page"/>'s frame to the app page named <paramref name="pageName"/>; false when there is no such page.</summary>
    public static bool NavigateTo(Page page, string pageName) =>
        typeof(NavigationHelper).Assembly.GetType("AIVideoStudio.App.Pages." + pageName) is { } type
        && page.Frame?.Navigate(type) == true;
}
