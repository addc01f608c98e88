using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using static AIVideoStudio.App.Services;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Storage.Pickers;
namespace AIVideoStudio.App.Pages;
public sealed partial class ModelLibraryPage
{
#if false // second copy of the grooming dialog's fields: ShowModelGroomingAsync (below) fills GroomingDialogState (.GroomingDialog.cs, .GroomingScopes.cs)
    sealed partial class ModelAssetPreviewDialogState
    {
        public ModelLibraryPage Owner = null!;

        public Core.Services.LibraryModel Model = null!;

        public Task<List<GroomingStyleChoice>> StylesTask = null!;

        public Core.Services.CloudModelLibraryClient? Cloud;

        public StyleLibraryClient StyleClient = null!;

        public Task SyncReady = Task.CompletedTask;

        public ModelGroomingPreviewJob? PendingPreview;

        public string ReferencePath = "";

        public string? CropPath,
            BoardPath,
            LastPreviewPath;

        public ModelGroomingAsset? StyleGroomingAsset, ActiveAsset;

        public bool PreviewRunning,
            Saving,
            DialogClosed,
            StylesLoaded;

        public TextBlock Status = null!,
            ReferenceLabel = null!,
            StyleSummary = null!,
            StyleEmpty = null!,
            AssetsTitle = null!,
            PreviewsTitle = null!;

        public Image Preview = null!;

        public TextBox Description = null!,
            StyleSearch = null!;

        public CheckBox DefaultBox = null!;

        public Button Pick = null!,
            Extract = null!,
            ViewBoard = null!,
            ExportBoard = null!,
            GeneratePreview = null!,
            ViewPreview = null!,
            Save = null!,
            UseStyleGrooming = null!;

        public ProgressBar PreviewProgress = null!;

        public ComboBox StyleBox = null!;

        public ListView StylePicker = null!;

        public List<Border> StyleRows = null!;

        public StackPanel AssetsPanel = null!,
            PreviewsPanel = null!,
            StylePanel = null!;
    }
#endif

    /// <summary>
    /// Builds and shows the makeup and hair asset dialog for one model card. Only one dialog opens
    /// at a time, guarded by _dialogOpen, and the card's counts are refreshed from the local stores
    /// once the dialog closes.
    /// </summary>
    async Task ShowModelGroomingAsync(ModelLibraryCard card)
    {
        var state = new GroomingDialogState { page = this };
        // The state object is created before this check but is simply dropped when the page is not
        // loaded or another dialog is already open. Nothing has been started yet at that point.
        if (_dialogOpen || !IsLoaded)
            return;
        // Set before any await so that a second click during the asset refresh below returns early
        // instead of opening a second dialog. The finally block clears it on every path, including
        // exceptions.
        _dialogOpen = true;
        try
        {
            state.model = card.Model;
            // Started here without awaiting, so styles load while the controls are built.
            // StylesLoaded stays false until the state marks the load as finished.
            state.stylesTask = LoadGroomingStylesAsync();
            state.cloud = Client();
            state.syncReady = Task.CompletedTask;
            // Cloud sync runs on a worker thread only when a cloud client exists. Otherwise
            // SyncReady stays completed, so anything awaiting it continues at once.
            if (state.cloud != null)
                state.syncReady = Task.Run(state.SyncFromCloudAsync);
            state.referencePath = "";
            state.cropPath = null;
            state.boardPath = null;
            state.lastPreviewPath = null;
            state.styleGroomingAsset = null;
            state.activeAsset = null;
            state.previewRunning = false;
            state.saving = false;
            state.dialogClosed = false;
            state.stylesLoaded = false;

            state.status = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12,
                Foreground = (Brush)Application.Current.Resources["TextSecondaryOnGlassBrush"],
            };
            state.preview = new Image
            {
                Height = 250,
                MaxWidth = 300,
                Stretch = Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            state.description = new TextBox
            {
                Header = "妆发文字描述（英文）",
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                Height = 100,
            };
            state.defaultBox = new CheckBox { Content = "设为默认（风格没有绑定资产时使用）" };
            state.referenceLabel = new TextBlock
            {
                Text = "尚未选择参考图",
                FontSize = 12,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Foreground = (Brush)Application.Current.Resources["TextTertiaryOnGlassBrush"],
            };
            state.pick = new Button { Content = "选择参考图" };
            state.extract = new Button { Content = "抽取妆发", IsEnabled = false };
            state.viewBoard = new Button { Content = "查看色板", IsEnabled = false };
            state.exportBoard = new Button { Content = "导出色板", IsEnabled = false };
            state.generatePreview = new Button { Content = "生成妆发预览（50 分）", IsEnabled = false };
            // The tooltip promises that closing the window while a preview is running neither
            // loses it nor submits it again. That promise depends on the pending-job lookup done
            // just before the dialog is shown.
            ToolTipService.SetToolTip(state.generatePreview, "单击即提交一次 4K 妆发预览，约 50 分；生成中关闭窗口不会丢，也不会重复提交。");
            state.viewPreview = new Button { Content = "查看预览", IsEnabled = false };
            state.previewProgress = new ProgressBar
            {
                Height = 4,
                IsIndeterminate = true,
                Visibility = Visibility.Collapsed,
            };
            state.save = new Button
            {
                Content = "保存妆发资产",
                IsEnabled = false,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                MinHeight = 40,
                Style = (Style)Application.Current.Resources["PrimaryActionButtonStyle"],
            };

            state.styleBox = new ComboBox
            {
                Header = "绑定风格（可选；不绑定就是参考图妆发）",
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            // An empty Tag means no style is bound and the reference-image look is used. This
            // entry always sits at index 0 and is the default selection.
            state.styleBox.Items.Add(new ComboBoxItem { Content = "不绑定风格（参考图妆发）", Tag = "" });
            state.styleBox.SelectedIndex = 0;
            // Kept hidden. The visible binding UI is the toggle plus the searchable StylePicker
            // list.
            state.styleBox.Visibility = Visibility.Collapsed;
            state.styleClient = CreateStyleLibraryClient();

            state.stylePicker = new ListView
            {
                SelectionMode = ListViewSelectionMode.None,
                IsItemClickEnabled = false,
                MaxHeight = 196,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            state.styleRows = new List<Border>();
            state.styleSummary = new TextBlock
            {
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                Foreground = ResourceBrush("TextTertiaryOnGlassBrush", Colors.Gray),
            };
            // Called before StyleSearch and StyleEmpty exist, so the summary must not depend on
            // those controls.
            state.SelectStyle(0);
            state.styleSearch = new TextBox
            {
                PlaceholderText = "搜索风格",
                FontSize = 12,
                Height = 32,
                Margin = new Thickness(0, 0, 0, 4),
            };
            state.styleEmpty = new TextBlock
            {
                Text = "没有匹配的风格",
                FontSize = 12,
                Foreground = ResourceBrush("TextTertiaryOnGlassBrush", Colors.Gray),
                Visibility = Visibility.Collapsed,
            };
            // The handler is attached before the first RebuildStyleRows call, and that first build
            // passes 0 explicitly instead of being driven by a text change.
            state.styleSearch.TextChanged += state.OnStyleSearchTextChanged;
            state.PopulateStylePicker();
            state.useStyleGrooming = new Button
            {
                Content = "载入该风格已有妆发",
                IsEnabled = false,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };

            state.assetsPanel = new StackPanel { Spacing = 8 };
            var assetsScroll = new ScrollViewer
            {
                MaxHeight = 260,
                Content = state.assetsPanel,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            state.assetsTitle = new TextBlock
            {
                Text = "已有妆发资产",
                FontWeight = FontWeights.SemiBold,
                FontSize = 14,
            };
            state.previewsPanel = new StackPanel { Spacing = 8 };
            var previewsScroll = new ScrollViewer
            {
                MaxHeight = 340,
                Content = state.previewsPanel,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            state.previewsTitle = new TextBlock
            {
                Text = "已生成预览",
                FontWeight = FontWeights.SemiBold,
                FontSize = 14,
            };

            // Both lists are filled before any button handler is attached. Clicks cannot reach
            // half-built state, and _dialogOpen is already set during these awaits.
            await state.RefreshAssetsAsync();
            await state.RefreshPreviewsAsync();

            // Handlers are attached only after every control they touch has been created and the
            // lists have been filled.
            state.styleBox.SelectionChanged += state.OnStyleSelectionChanged;
            state.useStyleGrooming.Click += state.OnUseStyleGroomingClick;
            state.pick.Click += state.OnPickReferenceClick;
            state.extract.Click += state.Extract_Click;
            state.viewBoard.Click += state.OnViewBoardClick;
            state.exportBoard.Click += state.ExportBoard_Click;
            state.generatePreview.Click += state.OnGeneratePreviewClick;
            state.viewPreview.Click += state.OnViewPreviewClick;
            state.save.Click += state.OnSaveClick;

            var referenceButtons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            referenceButtons.Children.Add(state.pick);
            referenceButtons.Children.Add(state.extract);
            referenceButtons.Children.Add(state.viewBoard);
            referenceButtons.Children.Add(state.exportBoard);

            var previewButtons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            previewButtons.Children.Add(state.generatePreview);
            previewButtons.Children.Add(state.viewPreview);

            state.stylePanel = new StackPanel { Spacing = 6, Visibility = Visibility.Collapsed };
            state.stylePanel.Children.Add(state.styleSearch);
            state.stylePanel.Children.Add(state.stylePicker);
            state.stylePanel.Children.Add(state.styleEmpty);
            state.stylePanel.Children.Add(state.useStyleGrooming);

            var styleToggle = new ToggleButton { Content = "绑定风格（可选）", FontSize = 12 };
            styleToggle.Checked += state.OnShowStylePanelClick;
            styleToggle.Unchecked += state.OnHideStylePanelClick;

            var previewFrame = new Border
            {
                MinHeight = 200,
                Padding = new Thickness(8),
                CornerRadius = new CornerRadius(10),
                Background = ResourceBrush("SurfaceAccentSoftBrush", Colors.DimGray),
                BorderBrush = ResourceBrush("CardStrokeColorDefaultBrush", Colors.Gray),
                BorderThickness = new Thickness(1),
                Child = state.preview,
            };

            var editor = new StackPanel { Spacing = 9 };
            editor.Children.Add(new TextBlock
            {
                Text = "新建 / 更新妆发",
                FontWeight = FontWeights.SemiBold,
                FontSize = 14,
            });
            editor.Children.Add(styleToggle);
            editor.Children.Add(state.styleSummary);
            editor.Children.Add(state.stylePanel);
            editor.Children.Add(SectionLabel("1 · 选择参考图，抽取妆发"));
            editor.Children.Add(referenceButtons);
            editor.Children.Add(state.referenceLabel);
            editor.Children.Add(previewFrame);
            editor.Children.Add(SectionLabel("2 · 妆发描述（英文）"));
            editor.Children.Add(state.description);
            editor.Children.Add(SectionLabel("3 · 生成预览（50 分）"));
            editor.Children.Add(previewButtons);
            editor.Children.Add(state.previewProgress);
            editor.Children.Add(state.defaultBox);
            editor.Children.Add(state.save);
            editor.Children.Add(state.status);

            var lists = new StackPanel { Spacing = 8 };
            lists.Children.Add(state.assetsTitle);
            lists.Children.Add(assetsScroll);
            lists.Children.Add(state.previewsTitle);
            lists.Children.Add(previewsScroll);

            // The dialog width follows the window width minus 72, kept within 720–1040. A
            // 1400-wide window gives 1040. With no XamlRoot the fallback of 1000 gives 928.
            double dialogWidth = Math.Clamp((XamlRoot?.Size.Width ?? 1000) - 72, 720, 1040);
            // The list column takes about a third of the dialog, kept within 300–360. A width of
            // 928 gives 315.52, and 1040 gives 360.
            double listWidth = Math.Clamp(dialogWidth * 0.34, 300, 360);
            // The height of both columns is the window height minus 265, kept within 300–560. The
            // 800 fallback gives 535.
            double contentHeight = Math.Clamp((XamlRoot?.Size.Height ?? 800) - 265, 300, 560);

            var editorScroll = new ScrollViewer
            {
                Content = editor,
                MaxHeight = contentHeight,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            var listsScroll = new ScrollViewer
            {
                Content = lists,
                MaxHeight = contentHeight,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            var layout = new Grid { Width = dialogWidth, ColumnSpacing = 20 };
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(listWidth) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(listsScroll, 0);
            layout.Children.Add(listsScroll);
            Grid.SetColumn(editorScroll, 1);
            layout.Children.Add(editorScroll);

            // Picks up a preview job still pending for this model from an earlier opening. This
            // lets a reopened dialog resume the job rather than submitting another paid one.
            state.pendingPreview = ModelGroomingPreviewJobStore.FindPending(state.model.ModelId);

            var dialog = new ContentDialog
            {
                Title = "模特妆发资产 · " + state.model.Name,
                Content = layout,
                CloseButtonText = "关闭",
                XamlRoot = XamlRoot,
                RequestedTheme = ElementTheme.Dark,
                MaxWidth = dialogWidth + 80,
                Resources =
                {
                    ["ContentDialogMaxWidth"] = dialogWidth + 80,
                    ["ContentDialogMaxHeight"] = contentHeight + 170,
                },
            };
            ContentDialogCentering.CenterOnOpen(dialog);
            // Anything that needs the visual tree, such as resuming a pending preview, waits for
            // the Opened event.
            dialog.Opened += state.OnDialogOpened;
            await dialog.ShowAsync();

            // Set once ShowAsync returns, so background work that finishes after closing can check
            // this flag and skip touching the discarded controls.
            state.dialogClosed = true;
            // The counts are read again from the local stores because assets or previews may have
            // been saved or deleted while the dialog was open.
            card.SetModel(card.Model with
            {
                GroomingCount = ModelGroomingStore.List(state.model.ModelId).Count,
                LooksCount = ModelGroomingPreviewStore.List(state.model.ModelId).Count,
            });
            Filter();
        }
        catch (Exception ex)
        {
            // Any failure while building the dialog, refreshing its lists, or updating the card is
            // reported in the page's own status line, not inside the dialog.
            Status.Text = "打开模特妆发失败：" + ex.Message;
            Logger.Write($"模特妆发：打开失败：{ex}");
        }
        finally
        {
            _dialogOpen = false;
        }
    }
}
