using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Data;
using Windows.Media.Core;

namespace AIVideoStudio.App.Converters;

/// <summary>A local video path to a media source for a player; none while the path is empty or the file is gone.</summary>
public sealed class PathToMediaSourceConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, string language)
    {
        if (value is not string path || string.IsNullOrWhiteSpace(path)) return null;
        var native = ImagePreviewFactory.NativePath(path);
        return File.Exists(native) ? MediaSource.CreateFromUri(new Uri(Path.GetFullPath(native))) : null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language) =>
        throw new NotSupportedException();
}
