/*
 * Wires page properties to controls with one-way bindings built in code, using the page itself as
 * the binding source rather than a data context. PageBinding builds each binding and, when given a
 * converter key, resolves the converter through FindConverter, which checks page resources before
 * application resources. Each Bind method receives the controls to wire. BindAssets also parses a
 * tile template from a XAML string before binding the list's items.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;

namespace AIVideoStudio.App.Pages;

public sealed partial class OotdPage
{
    /// <summary>
    /// Tiles bind Name and Path once per item, so later changes to an item's properties do not
    /// refresh its tile. The PathToImage StaticResource must be resolvable when XamlReader.Load
    /// parses this string.
    /// </summary>
    private const string AssetTileTemplateXaml =
        "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" " +
        "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">" +
        "<Grid>" +
        "<Button AutomationProperties.Name=\"{Binding Name, Mode=OneTime}\">" +
        "<Image Source=\"{Binding Path=Path, Mode=OneTime, Converter={StaticResource PathToImage}, ConverterParameter=tile}\" />" +
        "</Button>" +
        "</Grid>" +
        "</DataTemplate>";

    private IValueConverter FindConverter(string key)
    {
        // A key absent from both dictionaries makes the application lookup fail, and a resource
        // that is not an IValueConverter fails the cast.
        return (IValueConverter)(Resources.ContainsKey(key) ? Resources[key] : Application.Current.Resources[key]);
    }

    private Binding PageBinding(string path, string? converterKey = null, object? converterParameter = null)
    {
        var binding = new Binding
        {
            Source = this,
            Path = new PropertyPath(path),
            Mode = BindingMode.OneWay
        };
        // The converter parameter is applied only together with a converter, so a parameter passed
        // without a key is dropped.
        if (converterKey != null)
        {
            binding.Converter = FindConverter(converterKey);
            binding.ConverterParameter = converterParameter;
        }
        return binding;
    }

    private void BindQuote(StackPanel quotePanel, TextBlock quoteText)
    {
        quotePanel.SetBinding(ToolTipService.ToolTipProperty, PageBinding(nameof(QuoteDetail)));
        quoteText.SetBinding(TextBlock.TextProperty, PageBinding(nameof(QuoteText)));
    }

    private void BindIdentity(TextBlock identityLabel, Image identityPhoto, TextBlock identityPlaceholder, Button clearIdentityButton, RadioButton keepOriginalOption)
    {
        identityLabel.SetBinding(TextBlock.TextProperty, PageBinding(nameof(IdentityLabel)));
        identityLabel.SetBinding(UIElement.VisibilityProperty, PageBinding(nameof(HasIdentityOrOriginal), "BoolToVisibility"));
        identityPhoto.SetBinding(Image.SourceProperty, PageBinding(nameof(IdentityPhotoPath), "PathToImage", "preview"));
        // The placeholder uses the same flag as the label but passes Invert to the converter.
        identityPlaceholder.SetBinding(UIElement.VisibilityProperty, PageBinding(nameof(HasIdentityOrOriginal), "BoolToVisibility", "Invert"));
        clearIdentityButton.SetBinding(UIElement.VisibilityProperty, PageBinding(nameof(HasIdentity), "BoolToVisibility"));
        keepOriginalOption.SetBinding(Control.IsEnabledProperty, PageBinding(nameof(CanKeepOriginal)));
    }

    private void BindPreview(Image previewImage, Button emptyPreviewButton, Button filledPreviewButton)
    {
        previewImage.SetBinding(Image.SourceProperty, PageBinding(nameof(PreviewPath), "PathToImage", "preview"));
        emptyPreviewButton.SetBinding(UIElement.VisibilityProperty, PageBinding(nameof(HasPreview), "BoolToVisibility", "Invert"));
        filledPreviewButton.SetBinding(UIElement.VisibilityProperty, PageBinding(nameof(HasPreview), "BoolToVisibility"));
    }

    private void BindAssets(TextBlock assetCountText, ItemsControl assetList)
    {
        assetCountText.SetBinding(TextBlock.TextProperty, PageBinding(nameof(AssetCountText)));
        // The template is assigned before ItemsSource, so items generated from the first bind
        // already use it.
        assetList.ItemTemplate = (DataTemplate)XamlReader.Load(AssetTileTemplateXaml);
        assetList.SetBinding(ItemsControl.ItemsSourceProperty, PageBinding(nameof(Assets)));
    }
}
