/*
 * Converts a bool binding to Visibility in both directions, with an optional case-insensitive
 * inversion flag.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace AIVideoStudio.App.Converters;

/// <summary>true shows the element, anything else collapses it; ConverterParameter "Invert" turns that round.</summary>
public sealed class BoolToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// The != works as exclusive or: true with "Invert" gives true != true, so Collapsed; null with
    /// "Invert" gives Visible.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, string language) =>
        value is true != IsInverted(parameter) ? Visibility.Visible : Visibility.Collapsed;

    public object ConvertBack(object value, Type targetType, object parameter, string language) =>
        value is Visibility.Visible != IsInverted(parameter);

    private static bool IsInverted(object parameter) =>
        string.Equals(parameter as string, "Invert", StringComparison.OrdinalIgnoreCase);
}
