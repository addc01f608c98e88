using System.Globalization;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Converters;

/// <summary>
/// A web image address to a bitmap that the system downloads and decodes; ConverterParameter is the
/// decode width in pixels, so a thumbnail does not hold the full picture.
/// </summary>
public sealed class UrlToImageSourceConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, string language)
    {
        if (value is not string url || !Uri.TryCreate(url, UriKind.Absolute, out var uri)) return null;
        var image = new BitmapImage();
        if (parameter is string text && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var width) && width > 0)
            image.DecodePixelWidth = width;
        image.UriSource = uri;
        return image;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language) =>
        throw new NotSupportedException();
}
