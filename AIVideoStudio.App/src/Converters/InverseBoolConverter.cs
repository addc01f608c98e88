using Microsoft.UI.Xaml.Data;

namespace AIVideoStudio.App.Converters;

/// <summary>Binds a check box to the opposite of a flag; an unchecked or indeterminate box reads as true.</summary>
public sealed class InverseBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language) => value is not true;

    public object ConvertBack(object value, Type targetType, object parameter, string language) => value is not true;
}
