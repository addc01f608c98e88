/*
 * Compares a bound int with the parameter's integer, one way only.
 */
using System.Globalization;
using Microsoft.UI.Xaml.Data;

namespace AIVideoStudio.App.Converters;

/// <summary>Checks the radio button whose ConverterParameter is the bound index.</summary>
public sealed class IndexEqualsConverter : IValueConverter
{
    /// <summary>
    /// A non-int value or a parameter not parsing as an invariant integer gives false; value 2 with
    /// "2" gives true.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, string language) =>
        value is int index && int.TryParse(parameter as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out var wanted) && index == wanted;

    public object ConvertBack(object value, Type targetType, object parameter, string language) =>
        throw new NotSupportedException();
}
