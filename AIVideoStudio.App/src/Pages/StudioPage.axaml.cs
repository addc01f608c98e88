/*
 * Builds studio page controls in code: summary text blocks, index combo boxes, a count box, style
 * and material grids, and a task-chip list. Each view-model-bound control gets its binding from
 * CreateViewModelBinding, which names a ViewModel property by a path string. A misspelled or
 * renamed path therefore surfaces only at runtime, not at compile time.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;

namespace AIVideoStudio.App.Pages;

public sealed partial class StudioPage : Page
{
    /// <summary>
    /// XamlReader.Load parses this string each time CreateTaskChipsItemsControl runs. Only the
    /// default namespace is declared, so only built-in controls and markup can appear here. OneTime
    /// bindings (JobId, Title, Meta) are read once per chip; the brushes and StatusText can update
    /// later only if the chip item raises change notifications.
    /// </summary>
    private const string TaskChipTemplateXaml = """
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
            <Button Tag="{Binding JobId, Mode=OneTime}"
                    Background="{Binding ChipBackground}"
                    BorderBrush="{Binding ChipBorderBrush}">
                <StackPanel Orientation="Horizontal">
                    <Ellipse Width="8" Height="8" Fill="{Binding StatusBrush}" />
                    <TextBlock Text="{Binding Title, Mode=OneTime}" />
                    <TextBlock Text="{Binding StatusText}" Foreground="{Binding StatusBrush}" />
                    <TextBlock Text="{Binding Meta, Mode=OneTime}" />
                </StackPanel>
            </Button>
        </DataTemplate>
        """;

    private TextBlock CreateImageFramingPlanSummaryText()
    {
        var textBlock = CreateSummaryText("ImageFramingPlanSummary");
        // The same path drives both the text and Visibility, with the summary string passed
        // through the converter found under the StringToVisibility key.
        var visibilityBinding = CreateViewModelBinding("ImageFramingPlanSummary", BindingMode.OneWay);
        visibilityBinding.Converter = LookupConverter("StringToVisibility");
        textBlock.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
        return textBlock;
    }

    private TextBlock CreatePhotoShotMixSummaryText() => CreateSummaryText("PhotoShotMixSummary");

    private TextBlock CreateImageFramingMixSummaryText() => CreateSummaryText("ImageFramingMixSummary");

    private ComboBox CreatePhotoLineSetComboBox() => CreateIndexComboBox("PhotoLineSetIndex");

    /// <summary>
    /// The position in this list is the stored index: 0 is the follow-photography-reference choice,
    /// 1 is 3:4, 2 is 9:16, and so on.
    /// </summary>
    private ComboBox CreateImageAspectRatioComboBox() => CreateIndexComboBox("ImageAspectRatioIndex", "跟随摄影参考", "3:4", "9:16", "16:9", "1:1", "4:3", "4:5");

    private ComboBox CreateImageResolutionComboBox() => CreateIndexComboBox("ImageResolutionIndex", "2K", "4K");

    private NumberBox CreateImageGenerationCountBox()
    {
        var numberBox = new NumberBox();
        numberBox.SetBinding(NumberBox.ValueProperty, CreateViewModelBinding("ImageGenerationCount", BindingMode.TwoWay));
        return numberBox;
    }

    private GridView CreateStylesGridView() => new() { ItemsSource = Styles };

    private GridView CreateMaterialsGridView() => new() { ItemsSource = Materials };

    private ItemsControl CreateTaskChipsItemsControl() => new()
    {
        ItemsSource = TaskChips,
        ItemTemplate = (DataTemplate)XamlReader.Load(TaskChipTemplateXaml),
    };

    private TextBlock CreateSummaryText(string path)
    {
        var textBlock = new TextBlock();
        textBlock.SetBinding(TextBlock.TextProperty, CreateViewModelBinding(path, BindingMode.OneWay));
        return textBlock;
    }

    /// <summary>The choices are listed in the order of the indexes the view model and the page read.</summary>
    private ComboBox CreateIndexComboBox(string path, params string[] choices)
    {
        // SelectedIndex is two-way, so picking an item writes its position back to the view model
        // property.
        var comboBox = new ComboBox { ItemsSource = choices };
        comboBox.SetBinding(Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, CreateViewModelBinding(path, BindingMode.TwoWay));
        return comboBox;
    }

    /// <summary>
    /// Setting Source explicitly makes these bindings independent of the page's DataContext.
    /// </summary>
    private Binding CreateViewModelBinding(string path, BindingMode mode) => new()
    {
        Source = ViewModel,
        Path = new PropertyPath(path),
        Mode = mode,
    };

    private IValueConverter LookupConverter(string key)
    {
        // Page resources are checked before application resources; the cast throws if the entry
        // found is not an IValueConverter.
        return (IValueConverter)(Resources.ContainsKey(key) ? Resources[key] : Application.Current.Resources[key]);
    }
}
