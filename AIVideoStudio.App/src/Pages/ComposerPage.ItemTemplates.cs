/*
 * Builds four list item templates for the composer page from XAML strings at runtime, instead of
 * declaring them in page markup. Each public property parses its string on first read through
 * LoadItemTemplate and keeps the result in a backing field, so later reads return the same
 * DataTemplate. The bindings inside the templates resolve against each item's data context when a
 * list realizes the item. The templates load image previews through the AsyncImage.Path attached
 * property from the App.Platform namespace, mapped to the platform prefix.
 */
using System;
using System.IO;
using AIVideoStudio.App;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Platform.Windows;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Windowing;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Dispatching;
using Windows.Foundation;
using Windows.Storage.Pickers;
using WinUiStackPanel = Microsoft.UI.Xaml.Controls.StackPanel;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    // Item layout for a reference image that can be picked for a batch run.
    private const string ReferenceBatchItemTemplateXaml = """
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:platform="using:AIVideoStudio.App.Platform">
            <Grid>
                <Image platform:AsyncImage.Path="{Binding Path}" />
                <CheckBox Name="Element139" IsChecked="{Binding IsSelected}" Tag="{Binding}" />
                <TextBlock Text="{Binding Name}" />
            </Grid>
        </DataTemplate>
        """;

    // Item layout for a local image tile; the tile is hidden while it acts as the add placeholder.
    private const string LocalImageItemTemplateXaml = """
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:platform="using:AIVideoStudio.App.Platform">
            <Grid Visibility="{Binding IsAddPlaceholder, Converter={StaticResource BoolToVisibility}, ConverterParameter=Invert}">
                <Button Name="Element145" Tag="{Binding}" Padding="0">
                    <Image platform:AsyncImage.Path="{Binding PreviewPath}" />
                </Button>
                <Button Name="Element146" Tag="{Binding}" Content="✕" HorizontalAlignment="Right" VerticalAlignment="Top" />
            </Grid>
        </DataTemplate>
        """;

    // Item layout for a buyer-show preview thumbnail (the photo's path).
    private const string BuyerShowPreviewItemTemplateXaml = """
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:platform="using:AIVideoStudio.App.Platform">
            <Border Name="Element163" Tag="{Binding}">
                <Image platform:AsyncImage.Path="{Binding}" />
            </Border>
        </DataTemplate>
        """;

    // Item layout for the message of an extra image slot.
    private const string ExtraImageSlotTemplateXaml = """
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
            <TextBlock Text="{Binding Message}"
                       Visibility="{Binding HasProblem, Converter={StaticResource BoolToVisibility}}" />
        </DataTemplate>
        """;

    /// <summary>
    /// Each backing field stays null until its matching property is first read. The ??= operator
    /// then fills it once.
    /// </summary>
    private DataTemplate _referenceBatchItemTemplate;
    private DataTemplate _localImageItemTemplate;
    private DataTemplate _buyerShowPreviewItemTemplate;
    private DataTemplate _extraImageSlotTemplate;

    /// <summary>
    /// The first read parses the XAML and later reads reuse the cached instance, so every list
    /// bound to this property shares one template object.
    /// </summary>
    public DataTemplate ReferenceBatchItemTemplate =>
        _referenceBatchItemTemplate ??= LoadItemTemplate(ReferenceBatchItemTemplateXaml);

    /// <summary>
    /// Uses the same lazy pattern. The tile's Grid visibility is inverted from IsAddPlaceholder, so
    /// a placeholder item renders as a hidden tile.
    /// </summary>
    public DataTemplate LocalImageItemTemplate =>
        _localImageItemTemplate ??= LoadItemTemplate(LocalImageItemTemplateXaml);

    /// <summary>
    /// Uses the same lazy pattern. The template binds the whole item as the image path, so each
    /// item is expected to be a path string.
    /// </summary>
    public DataTemplate BuyerShowPreviewItemTemplate =>
        _buyerShowPreviewItemTemplate ??= LoadItemTemplate(BuyerShowPreviewItemTemplateXaml);

    /// <summary>
    /// Uses the same lazy pattern. The message text shows only while HasProblem is true.
    /// </summary>
    public DataTemplate ExtraImageSlotTemplate =>
        _extraImageSlotTemplate ??= LoadItemTemplate(ExtraImageSlotTemplateXaml);

    /// <summary>
    /// If parsing throws, ??= assigns nothing, so the field stays null and the next property read
    /// tries to parse again.
    /// </summary>
    private static DataTemplate LoadItemTemplate(string xaml)
    {
        // XamlReader.Load returns object, so the cast throws if the string's root element is not a
        // DataTemplate.
        return (DataTemplate)XamlReader.Load(xaml);
    }
}
