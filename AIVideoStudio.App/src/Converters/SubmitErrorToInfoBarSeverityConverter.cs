using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace AIVideoStudio.App.Converters;

/// <summary>A submission's error text to an InfoBar: any text is an error, none plain information.</summary>
public sealed class SubmitErrorToInfoBarSeverityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language) =>
        string.IsNullOrWhiteSpace(value as string) ? InfoBarSeverity.Informational : InfoBarSeverity.Error;

    public object ConvertBack(object value, Type targetType, object parameter, string language) =>
        throw new NotSupportedException();
}
