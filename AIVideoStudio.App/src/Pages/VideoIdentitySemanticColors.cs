using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace AIVideoStudio.App.Pages;

/// <summary>The purple that marks the video's single-identity slot.</summary>
internal static class VideoIdentitySemanticColors
{
    public static Brush Brush() => new SolidColorBrush(Color.FromArgb(255, 154, 102, 218));
}
