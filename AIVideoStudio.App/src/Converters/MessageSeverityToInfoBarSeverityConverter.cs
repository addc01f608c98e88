using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace AIVideoStudio.App.Converters;

/// <summary>
/// A view model's message severity to the InfoBar's: the severities share the InfoBar's names
/// (Informational, Success, Warning, Error), so the name decides; anything else is informational.
/// </summary>
public sealed class MessageSeverityToInfoBarSeverityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language) =>
        Enum.TryParse<InfoBarSeverity>(value?.ToString(), true, out var severity) && Enum.IsDefined(severity)
            ? severity
            : InfoBarSeverity.Informational;

    public object ConvertBack(object value, Type targetType, object parameter, string language) =>
        throw new NotSupportedException();
}
