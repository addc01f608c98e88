using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace AIVideoStudio.App.Converters;

/// <summary>The readiness dot of a step: green once its input is ready, grey until then.</summary>
public sealed class ReadyToBrushConverter : IValueConverter
{
    private static readonly SolidColorBrush Ready = new(Color.FromArgb(255, 111, 211, 155));
    private static readonly SolidColorBrush Missing = new(Color.FromArgb(255, 154, 163, 178));

    public object Convert(object value, Type targetType, object parameter, string language) => value is true ? Ready : Missing;

    public object ConvertBack(object value, Type targetType, object parameter, string language) =>
        throw new NotSupportedException();
}
