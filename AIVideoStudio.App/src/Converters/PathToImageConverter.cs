using System.Globalization;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Converters;

/// <summary>
/// A local image path to a bitmap decoded by <see cref="ImagePreviewFactory"/>, so odd formats and
/// very large photos show the same way everywhere. ConverterParameter "preview" asks for a grid tile,
/// a number for that longest edge; without one the image is decoded for a detail view.
/// </summary>
public sealed class PathToImageConverter : IValueConverter
{
    private const int DetailEdge = 1024;

    /// <summary>The bitmap of a preview decoded off the UI thread; call it on the UI thread.</summary>
    public static ImageSource? ThumbnailSource(ImagePreview preview) => preview.Image;

    public object? Convert(object value, Type targetType, object parameter, string language)
    {
        if (value is not string path || string.IsNullOrWhiteSpace(path)) return null;
        var preview = ImagePreviewFactory.Load(path, Edge(parameter));
        if (preview.Succeeded) return ThumbnailSource(preview);
        ImagePreviewDiagnostics.ReportFailure(path, preview);
        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language) =>
        throw new NotSupportedException();

    internal static int Edge(object parameter) => parameter switch
    {
        "preview" => ImagePreviewFactory.GridLimit,
        string text when int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var edge) && edge > 0 => edge,
        _ => DetailEdge
    };
}
