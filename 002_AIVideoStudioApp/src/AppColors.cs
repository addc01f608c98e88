using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace AIVideoStudio.App;

/// <summary>Status text colours for panels built in code: failure, done, still to do, and neutral.</summary>
public static class AppColors
{
    public static readonly SolidColorBrush DangerText = new(Color.FromArgb(255, 255, 122, 122));
    public static readonly SolidColorBrush SuccessText = new(Color.FromArgb(255, 111, 211, 155));
    public static readonly SolidColorBrush WarningText = new(Color.FromArgb(255, 240, 180, 94));
    public static readonly SolidColorBrush MutedText = new(Color.FromArgb(255, 154, 163, 178));
}
