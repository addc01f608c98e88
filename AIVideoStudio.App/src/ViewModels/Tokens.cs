using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace AIVideoStudio.App.ViewModels;

/// <summary>Design tokens for text drawn on the app's dark glass surfaces.</summary>
public static class Tokens
{
    /// <summary>White ink at the given opacity (0..1), as the glass text brushes use.</summary>
    public static Brush Ink(double opacity) =>
        new SolidColorBrush(Color.FromArgb((byte)Math.Round(Math.Clamp(opacity, 0, 1) * 255), 255, 255, 255));
}
