using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace AIVideoStudio.App.Converters;

/// <summary>
/// A job's status tone to its badge colours: the translucent fill by default, the solid text colour
/// with ConverterParameter "fg". The hues are the task chips' ones.
/// </summary>
public sealed class JobStatusToneToBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        var (r, g, b) = value switch
        {
            JobStatusTone.Active or JobStatusTone.Busy => ((byte)156, (byte)141, (byte)246),
            JobStatusTone.Success or JobStatusTone.Ok => ((byte)111, (byte)211, (byte)155),
            JobStatusTone.Warning or JobStatusTone.Warn => ((byte)240, (byte)180, (byte)94),
            JobStatusTone.Failure or JobStatusTone.Danger => ((byte)255, (byte)122, (byte)122),
            _ => ((byte)154, (byte)163, (byte)178)
        };
        // 46 of 255 is about 18% opacity, light enough for the text on top to stay readable.
        var alpha = string.Equals(parameter as string, "fg", StringComparison.Ordinal) ? (byte)255 : (byte)46;
        return new SolidColorBrush(Color.FromArgb(alpha, r, g, b));
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language) =>
        throw new NotSupportedException();
}
