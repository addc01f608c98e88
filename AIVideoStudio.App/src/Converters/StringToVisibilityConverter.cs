/*
 * Maps any bound value to Visibility, one way, by whether it is non-blank text.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace AIVideoStudio.App.Converters;

/// <summary>Shows a status line only while it has text.</summary>
public sealed class StringToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// A non-string value reads as null and collapses, as does text of only whitespace.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, string language) =>
        string.IsNullOrWhiteSpace(value as string) ? Visibility.Collapsed : Visibility.Visible;

    public object ConvertBack(object value, Type targetType, object parameter, string language) =>
        throw new NotSupportedException();
}
