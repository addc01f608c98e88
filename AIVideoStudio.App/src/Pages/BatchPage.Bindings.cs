using AIVideoStudio.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class BatchPage
{
    /// <summary>Ties the controls BuildLayout made to the view model: texts one way, the editable choices both ways.</summary>
    private void ConfigureBindings()
    {
        Bind(PlanError, TextBlock.TextProperty, nameof(BatchViewModel.PlanError));
        Bind(PreviewText, TextBlock.TextProperty, nameof(BatchViewModel.PreviewText));
        Bind(ProgressText, TextBlock.TextProperty, nameof(BatchViewModel.ProgressText));
        Bind(CountersText, TextBlock.TextProperty, nameof(BatchViewModel.CountersText));
        Bind(SummaryText, TextBlock.TextProperty, nameof(BatchViewModel.SummaryText));
        Bind(ModeHint, TextBlock.TextProperty, nameof(BatchViewModel.ModeHint));
        Bind(StartButton, ButtonBase.CommandProperty, nameof(BatchViewModel.StartCommand));
        Bind(StopButton, ButtonBase.CommandProperty, nameof(BatchViewModel.StopCommand));
        Bind(CostStatusText, TextBlock.TextProperty, nameof(BatchViewModel.CostStatusText));
        Bind(CostPriceLine, TextBlock.TextProperty, nameof(BatchViewModel.CostPriceLine));
        Bind(RefreshEstimateButton, ButtonBase.CommandProperty, nameof(BatchViewModel.RefreshEstimateCommand));
        StartButton.Content = "开始批量";
        StopButton.Content = "停止";
        RefreshEstimateButton.Content = "刷新报价";
        VideoKindRadio.Content = "视频批量";
        ImageKindRadio.Content = "图片批量";
        SingleModeRadio.Content = "单人";
        CompilationModeRadio.Content = "合集";
        GroupModeRadio.Content = "群模特";
        Bind(ImageShotsBox, NumberBox.ValueProperty, nameof(BatchViewModel.ImageShotsPerModelValue), BindingMode.TwoWay);
        ShapeBox.ItemsSource = ViewModel.Shapes;
        ShapeBox.ItemTemplate = BatchShapeOptionTemplate;
        Bind(ShapeBox, Selector.SelectedItemProperty, nameof(BatchViewModel.SelectedShape), BindingMode.TwoWay);
        Bind(ShapeDetail, TextBlock.TextProperty, nameof(BatchViewModel.SelectedShape) + "." + nameof(BatchShapeOption.Detail));
    }

    private void Bind(FrameworkElement target, DependencyProperty property, string path, BindingMode mode = BindingMode.OneWay) =>
        target.SetBinding(property, new Binding { Source = ViewModel, Path = new PropertyPath(path), Mode = mode });

    /// <summary>Makes a tap area hittable and shows what it holds, or the hint while it holds nothing; its Tag is that value.</summary>
    private void ShowPicked(Grid area, string path, string hint)
    {
        area.Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        Bind(area, FrameworkElement.TagProperty, path);
        var text = new TextBlock { TextWrapping = TextWrapping.Wrap };
        text.SetBinding(TextBlock.TextProperty, new Binding { Source = ViewModel, Path = new PropertyPath(path), TargetNullValue = hint });
        area.Children.Add(text);
    }

    /// <summary>
    /// A strip of picked images: double-tapping a tile opens its file (the tile's Tag is its path), and the button
    /// LocalImageItemTemplate puts on a tile (its Tag is the item) takes that image out.
    /// </summary>
    private GridView PickedImages(object items, DataTemplate template)
    {
        var strip = new GridView { ItemsSource = items, ItemTemplate = template, SelectionMode = ListViewSelectionMode.None };
        strip.ContainerContentChanging += (_, args) =>
        {
            if (args.ItemContainer.ContentTemplateRoot is not Panel root || root.Children[0] is not Border tile) return;
            // Recycled containers keep their template root, so each handler is removed before it is added.
            tile.DoubleTapped -= OnOpenBatchAsset;
            tile.DoubleTapped += OnOpenBatchAsset;
            if ((tile.Child as Panel)?.Children.OfType<Button>().FirstOrDefault() is not { } remove) return;
            remove.Content = "×";
            remove.Click -= OnRemoveSingleImage;
            remove.Click += OnRemoveSingleImage;
        };
        return strip;
    }
}
