using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App;

public partial class App
{
    /// <summary>The page the main window's frame shows (the shell).</summary>
    public static Page? MainPage => ((Window?.Content as FrameworkElement)?.FindName("RootFrame") as Frame)?.Content as Page;

    /// <summary>
    /// The in-app preview surfaces a preview page registers when it is shown. This build has no
    /// preview page, so they stay unset and previews open in the system's viewer instead.
    /// </summary>
    public static WebView2? PreviewWeb { get; set; }

    public static MediaPlayerElement? PreviewVideo { get; set; }
}
