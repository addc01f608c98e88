/*
 * Builds the batch task page's whole visual tree in code. A scroll viewer holds a vertical stack:
 * first a two-column workbench with material pickers on the left and plan, progress and cost
 * readouts plus start, stop and refresh buttons on the right, then the mode, shape and task-kind
 * controls. InitializeComponent runs BuildLayout before ConfigureBindings, so every control field
 * below is assigned before binding starts. Three helpers each create a control, attach its handler
 * and append it to a panel, so the order of calls sets the on-screen order.
 */
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SkiaSharp;

namespace AIVideoStudio.App.Pages;

/// <summary>批量任务页。</summary>
public sealed partial class BatchPage : Page
{
    /// <summary>
    /// All of these fields stay null until BuildLayout assigns them; no markup creates them.
    /// </summary>
    private ScrollViewer PageScroll;
    private StackPanel PageContent;
    private Grid WorkbenchGrid;
    private ColumnDefinition SummaryColumn;
    private StackPanel MaterialsPanel;
    private StackPanel SummaryPanel;
    private TextBlock PlanHeadline;
    private TextBlock PlanError;
    private TextBlock PreviewText;
    private TextBlock ProgressText;
    private TextBlock CountersText;
    private TextBlock SummaryText;
    private Button StartButton;
    private Button StopButton;
    private TextBlock CostStatusText;
    private TextBlock CostPriceLine;
    private TextBlock CostBalanceLine;
    private TextBlock CostNotesText;
    private Button RefreshEstimateButton;
    private TextBlock CostGuardReason;
    private TextBlock IdentityCheckText;
    private NumberBox ImageShotsBox;
    private TextBlock ModeHint;
    private ComboBox ShapeBox;
    private TextBlock ShapeDetail;
    private RadioButton SingleModeRadio;
    private RadioButton CompilationModeRadio;
    private RadioButton GroupModeRadio;
    private RadioButton VideoKindRadio;
    private RadioButton ImageKindRadio;

    private void InitializeComponent()
    {
        BuildLayout();
        ConfigureBindings();
    }

    private void BuildLayout()
    {
        // Both the page and the workbench grid report size changes, so width-dependent layout can
        // react to either one.
        SizeChanged += OnPageSizeChanged;

        PageContent = new StackPanel();
        PageScroll = new ScrollViewer { Content = PageContent };
        Content = PageScroll;

        // 工作台：左侧素材，右侧汇总
        WorkbenchGrid = new Grid();
        WorkbenchGrid.SizeChanged += OnWorkbenchSizeChanged;
        // Only the summary column is kept in a field, so it can still be reached after layout; the
        // materials column is added anonymously.
        SummaryColumn = new ColumnDefinition();
        WorkbenchGrid.ColumnDefinitions.Add(new ColumnDefinition());
        WorkbenchGrid.ColumnDefinitions.Add(SummaryColumn);
        // Row 1 holds the summary below 980 px (OnWorkbenchSizeChanged); above it row 1 stays empty.
        WorkbenchGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        WorkbenchGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        MaterialsPanel = new StackPanel();
        SummaryPanel = new StackPanel();
        // MaterialsPanel keeps the default column 0 and both panels start in row 0, giving the
        // side-by-side arrangement.
        Grid.SetColumn(SummaryPanel, 1);
        WorkbenchGrid.Children.Add(MaterialsPanel);
        WorkbenchGrid.Children.Add(SummaryPanel);
        PageContent.Children.Add(WorkbenchGrid);

        // 计划与进度
        PlanHeadline = AddText(SummaryPanel);
        PlanError = AddText(SummaryPanel);
        PreviewText = AddText(SummaryPanel);
        ProgressText = AddText(SummaryPanel);
        CountersText = AddText(SummaryPanel);
        SummaryText = AddText(SummaryPanel);
        StartButton = new Button();
        SummaryPanel.Children.Add(StartButton);
        StopButton = new Button();
        SummaryPanel.Children.Add(StopButton);

        // 费用预估
        CostStatusText = AddText(SummaryPanel);
        CostPriceLine = AddText(SummaryPanel);
        CostBalanceLine = AddText(SummaryPanel);
        CostNotesText = AddText(SummaryPanel);
        RefreshEstimateButton = new Button();
        SummaryPanel.Children.Add(RefreshEstimateButton);
        CostGuardReason = AddText(SummaryPanel);

        // The identity check text and the image shots box sit at the top of the materials panel,
        // above every picker section.
        IdentityCheckText = AddText(MaterialsPanel);
        ImageShotsBox = new NumberBox();
        MaterialsPanel.Children.Add(ImageShotsBox);

        // 视频素材
        AddButton(MaterialsPanel, OnPickVideoDirectory).Content = "选择参考视频目录";
        var singleVideoArea = new Grid();
        // ShowPicked receives the property name through nameof, so renaming the view-model
        // property keeps this call in step at compile time.
        ShowPicked(singleVideoArea, nameof(ViewModel.SingleVideoPath), "点此选择参考视频（双击打开）");
        // OnPickSingleVideo handles both this tap and the button click below. Its second parameter
        // must therefore be the base RoutedEventArgs, which converts to both handler types.
        singleVideoArea.Tapped += OnPickSingleVideo;
        // The video and appearance areas share OnOpenBatchAsset for double taps.
        singleVideoArea.DoubleTapped += OnOpenBatchAsset;
        MaterialsPanel.Children.Add(singleVideoArea);
        AddButton(MaterialsPanel, OnClearSingleVideo).Content = "去掉参考视频";
        AddButton(MaterialsPanel, OnPickSingleVideo).Content = "选择参考视频";
        AddButton(MaterialsPanel, OnPickVideoLibraryModel).Content = "从模特库选模特";

        // 形象图
        var appearanceArea = new Grid();
        ShowPicked(appearanceArea, nameof(ViewModel.AppearanceImagePath), "点此选择模特形象图（双击查看）");
        appearanceArea.Tapped += OnPickAppearanceImage;
        appearanceArea.DoubleTapped += OnOpenBatchAsset;
        MaterialsPanel.Children.Add(appearanceArea);
        AddButton(MaterialsPanel, OnClearAppearanceImage).Content = "清除形象图";
        AddButton(MaterialsPanel, OnPickAppearanceImage).Content = "选择形象图";

        // 参考目录
        AddButton(MaterialsPanel, OnClearReferenceDirectory).Content = "清除参考图目录";
        AddButton(MaterialsPanel, OnPickReferenceDirectory).Content = "选择参考图目录";
        // Reference images come from a thumbnail template built by a method call, unlike the model
        // image tiles, which use the LocalImageItemTemplate member.
        MaterialsPanel.Children.Add(PickedImages(ViewModel.ReferenceImages, CreateLocalImageThumbnailTemplate()));

        // 图片素材
        AddButton(MaterialsPanel, OnPickImageDirectory).Content = "选择模特图目录";
        AddButton(MaterialsPanel, OnPickGroup).Content = "选择群模特";
        var singleImageArea = new Grid();
        // The model image area gets an empty placeholder and, unlike the other two areas, has no
        // double-tap handler.
        ShowPicked(singleImageArea, nameof(ViewModel.SingleImageDisplay), "");
        singleImageArea.Tapped += OnPickSingleImage;
        MaterialsPanel.Children.Add(singleImageArea);
        MaterialsPanel.Children.Add(PickedImages(ViewModel.SingleImageTiles, LocalImageItemTemplate));
        AddButton(MaterialsPanel, OnClearSingleImage).Content = "清空模特图";
        AddButton(MaterialsPanel, OnPickSingleImage).Content = "添加模特图";

        // 模式与画幅
        ModeHint = AddText(PageContent);
        ShapeBox = new ComboBox();
        PageContent.Children.Add(ShapeBox);
        ShapeDetail = AddText(PageContent);

        var modePanel = new StackPanel { Orientation = Orientation.Horizontal };
        // Radio buttons without a GroupName are grouped by their parent panel. The three mode
        // radios form one exclusive group and the two kind radios another, and moving them into
        // one panel would merge the groups.
        SingleModeRadio = AddRadio(modePanel, OnModeChanged);
        CompilationModeRadio = AddRadio(modePanel, OnModeChanged);
        GroupModeRadio = AddRadio(modePanel, OnModeChanged);
        PageContent.Children.Add(modePanel);

        var kindPanel = new StackPanel { Orientation = Orientation.Horizontal };
        VideoKindRadio = AddRadio(kindPanel, OnTaskKindChanged);
        ImageKindRadio = AddRadio(kindPanel, OnTaskKindChanged);
        PageContent.Children.Add(kindPanel);
    }

    private static TextBlock AddText(Panel panel)
    {
        var text = new TextBlock();
        panel.Children.Add(text);
        return text;
    }

    private static Button AddButton(Panel panel, RoutedEventHandler handler)
    {
        var button = new Button();
        button.Click += handler;
        panel.Children.Add(button);
        return button;
    }

    private static RadioButton AddRadio(Panel panel, RoutedEventHandler handler)
    {
        var radio = new RadioButton();
        // Only Checked is subscribed, so the handler runs when a radio becomes selected, including
        // when IsChecked is set from code. It does not run when a radio is cleared.
        radio.Checked += handler;
        panel.Children.Add(radio);
        return radio;
    }
}
