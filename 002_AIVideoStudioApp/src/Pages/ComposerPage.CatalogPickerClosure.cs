using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The catalog picker's shared helpers; its state is .8.cs's CatalogDialogSession and CatalogPickerState.
public sealed partial class ComposerPage
{
    private static string CatalogText(JsonElement element, string name) => WorkflowText(element, name);

    private static JsonElement CatalogPayload(JsonElement record) => WorkflowField(record, "payload");

    /// <summary>A small translucent action button over an image preview.</summary>
    private static Button eyj(string text) => new()
    {
        Content = text,
        FontSize = 11,
        Padding = new Thickness(10, 3, 10, 3),
        MinHeight = 0,
        Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(60, 255, 255, 255)),
        BorderThickness = new Thickness(0),
        Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.White),
    };
}
