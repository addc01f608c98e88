/*
 * Turns two XAML strings into WinUI data templates when the page first asks for them, then reuses
 * each parsed template. The image template shows a card or an add tile depending on the item's
 * placeholder flag, and it uses a BoolToVisibility resource that it does not define itself. The
 * shape template shows only the option's title.
 */
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace AIVideoStudio.App.Pages;

public sealed partial class BatchPage : Page
{
    // Thumbnail of a LocalImageItem: the image card is shown for real items,
    // the add tile for the placeholder item.
    private const string LocalImageItemTemplateXaml =
        @"<DataTemplate
    xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
    xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""
    xmlns:platform=""using:AIVideoStudio.App.Platform"">
    <Grid>
        <Border Tag=""{Binding Path}""
                ToolTipService.ToolTip=""{Binding FileName}""
                Visibility=""{Binding IsAddPlaceholder, Converter={StaticResource BoolToVisibility}, ConverterParameter=Invert}"">
            <Grid>
                <Image platform:AsyncImage.Path=""{Binding Path}"" />
                <FontIcon Visibility=""{Binding HasPreviewError, Converter={StaticResource BoolToVisibility}}"" />
                <Button Tag=""{Binding}"" />
            </Grid>
        </Border>
        <Grid Visibility=""{Binding IsAddPlaceholder, Converter={StaticResource BoolToVisibility}}"" />
    </Grid>
</DataTemplate>";

    // Title of a BatchShapeOption.
    private const string BatchShapeOptionTemplateXaml =
        @"<DataTemplate
    xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
    xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
    <TextBlock Text=""{Binding Title, Mode=OneTime}"" />
</DataTemplate>";

    /// <summary>
    /// Null until LocalImageItemTemplate is first read, and then holds the parsed template.
    /// </summary>
    private DataTemplate localImageItemTemplate;

    /// <summary>
    /// Null until BatchShapeOptionTemplate is first read, and then holds the parsed template.
    /// </summary>
    private DataTemplate batchShapeOptionTemplate;

    /// <summary>
    /// The ??= parses the XAML only while the field is null, so every later read returns that same
    /// DataTemplate instance.
    /// </summary>
    public DataTemplate LocalImageItemTemplate =>
        localImageItemTemplate ??= (DataTemplate)XamlReader.Load(LocalImageItemTemplateXaml);

    /// <summary>
    /// Same lazy parse and cache as LocalImageItemTemplate, using the shape option XAML and its own
    /// field.
    /// </summary>
    public DataTemplate BatchShapeOptionTemplate =>
        batchShapeOptionTemplate ??= (DataTemplate)XamlReader.Load(BatchShapeOptionTemplateXaml);
}
