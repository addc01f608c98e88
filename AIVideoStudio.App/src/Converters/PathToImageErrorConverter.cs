using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Data;

namespace AIVideoStudio.App.Converters;

/// <summary>
/// Why an image path cannot be shown, for the text beside an image bound to the same path; empty
/// when it can, or when there is no path yet.
/// </summary>
public sealed class PathToImageErrorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        if (value is not string path || string.IsNullOrWhiteSpace(path)) return "";
        var preview = ImagePreviewFactory.Load(path, PathToImageConverter.Edge(parameter));
        return preview.Succeeded ? "" : preview.Message ?? "";
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language) =>
        throw new NotSupportedException();
}
