using AIVideoStudio.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;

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
}
