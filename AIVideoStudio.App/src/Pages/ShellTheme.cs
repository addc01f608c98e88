using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

/// <summary>The shell's colours for text built in code, taken from the theme so they follow light and dark.</summary>
public static class ShellTheme
{
    /// <summary>Secondary text, such as an empty list's note.</summary>
    public static Brush MutedBrush => (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"];
}
