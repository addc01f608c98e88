using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage
{
    internal static class WindowHelpers
    {
        /// <summary>
        /// Hides the app window that shows the page named <paramref name="pageName"/> once a dialog has
        /// opened on another root, unless that window still has a popup of its own open.
        /// </summary>
        internal static void HideMatchingOwnerWindowIfNoPopups(XamlRoot? dialogRoot, string pageName)
        {
            if (App.Window is not { Content: { XamlRoot: { } ownerRoot } content } window || ReferenceEquals(ownerRoot, dialogRoot)) return;
            if (!Shows(content, pageName) || VisualTreeHelper.GetOpenPopupsForXamlRoot(ownerRoot).Count > 0) return;
            window.AppWindow.Hide();
        }

        private static bool Shows(DependencyObject element, string pageName)
        {
            if (element.GetType().Name == pageName) return true;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                if (Shows(VisualTreeHelper.GetChild(element, i), pageName)) return true;
            return false;
        }
    }
}
