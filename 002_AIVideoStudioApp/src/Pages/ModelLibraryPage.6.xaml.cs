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

    /// <summary>
    /// Builds and shows the makeup and hair asset dialog for one model card. Only one dialog opens
    /// at a time, guarded by _dialogOpen, and the card's counts are refreshed from the local stores
    /// once the dialog closes.
    /// </summary>
    async Task ShowModelGroomingAsync(ModelLibraryCard card)
    {
        var state = new ModelAssetPreviewDialogState { Owner = this };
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
            state.Model = card.Model;
            // Started here without awaiting, so styles load while the controls are built.
            // StylesLoaded stays false until the state marks the load as finished.
            state.StylesTask = LoadGroomingStylesAsync();
            state.Cloud = Client();
            state.SyncReady = Task.CompletedTask;
            // Cloud sync runs on a worker thread only when a cloud client exists. Otherwise
            // SyncReady stays completed, so anything awaiting it continues at once.
            if (state.Cloud != null)
                state.SyncReady = Task.Run(state.SyncWithCloudAsync);
            state.ReferencePath = "";
            state.CropPath = null;
            state.BoardPath = null;
            state.LastPreviewPath = null;
            state.StyleGroomingAsset = null;
            state.ActiveAsset = null;
            state.PreviewRunning = false;
            state.Saving = false;
            state.DialogClosed = false;
            state.StylesLoaded = false;

            state.Status = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12,
                Foreground = (Brush)Application.Current.Resources["TextSecondaryOnGlassBrush"],
            };
            state.Preview = new Image
            {
                Height = 250,
                MaxWidth = 300,
                Stretch = Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            state.Description = new TextBox
            {
                Header = "妆发文字描述（英文）",
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                Height = 100,
            };
            state.DefaultBox = new CheckBox { Content = "设为默认（风格没有绑定资产时使用）" };
            state.ReferenceLabel = new TextBlock
            {
                Text = "尚未选择参考图",
                FontSize = 12,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Foreground = (Brush)Application.Current.Resources["TextTertiaryOnGlassBrush"],
            };
            state.Pick = new Button { Content = "选择参考图" };
            state.Extract = new Button { Content = "抽取妆发", IsEnabled = false };
            state.ViewBoard = new Button { Content = "查看色板", IsEnabled = false };
            state.ExportBoard = new Button { Content = "导出色板", IsEnabled = false };
            state.GeneratePreview = new Button { Content = "生成妆发预览（50 分）", IsEnabled = false };
            // The tooltip promises that closing the window while a preview is running neither
            // loses it nor submits it again. That promise depends on the pending-job lookup done
            // just before the dialog is shown.
            ToolTipService.SetToolTip(state.GeneratePreview, "单击即提交一次 4K 妆发预览，约 50 分；生成中关闭窗口不会丢，也不会重复提交。");
            state.ViewPreview = new Button { Content = "查看预览", IsEnabled = false };
            state.PreviewProgress = new ProgressBar
            {
                Height = 4,
                IsIndeterminate = true,
                Visibility = Visibility.Collapsed,
            };
            state.Save = new Button
            {
                Content = "保存妆发资产",
                IsEnabled = false,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                MinHeight = 40,
                Style = (Style)Application.Current.Resources["PrimaryActionButtonStyle"],
            };

            state.StyleBox = new ComboBox
            {
                Header = "绑定风格（可选；不绑定就是参考图妆发）",
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            // An empty Tag means no style is bound and the reference-image look is used. This
            // entry always sits at index 0 and is the default selection.
            state.StyleBox.Items.Add(new ComboBoxItem { Content = "不绑定风格（参考图妆发）", Tag = "" });
            state.StyleBox.SelectedIndex = 0;
            // Kept hidden. The visible binding UI is the toggle plus the searchable StylePicker
            // list.
            state.StyleBox.Visibility = Visibility.Collapsed;
            state.StyleClient = CreateStyleLibraryClient();

            state.StylePicker = new ListView
            {
                SelectionMode = ListViewSelectionMode.None,
                IsItemClickEnabled = false,
                MaxHeight = 196,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            state.StyleRows = new List<Border>();
            state.StyleSummary = new TextBlock
            {
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                Foreground = ResourceBrush("TextTertiaryOnGlassBrush", Colors.Gray),
            };
            // Called before StyleSearch and StyleEmpty exist, so the summary must not depend on
            // those controls.
            state.UpdateStyleSummary();
            state.StyleSearch = new TextBox
            {
                PlaceholderText = "搜索风格",
                FontSize = 12,
                Height = 32,
                Margin = new Thickness(0, 0, 0, 4),
            };
            state.StyleEmpty = new TextBlock
            {
                Text = "没有匹配的风格",
                FontSize = 12,
                Foreground = ResourceBrush("TextTertiaryOnGlassBrush", Colors.Gray),
                Visibility = Visibility.Collapsed,
            };
            // The handler is attached before the first RebuildStyleRows call, and that first build
            // passes 0 explicitly instead of being driven by a text change.
            state.StyleSearch.TextChanged += state.StyleSearch_TextChanged;
            state.RebuildStyleRows(0);
            state.UseStyleGrooming = new Button
            {
                Content = "载入该风格已有妆发",
                IsEnabled = false,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };

            state.AssetsPanel = new StackPanel { Spacing = 8 };
            var assetsScroll = new ScrollViewer
            {
                MaxHeight = 260,
                Content = state.AssetsPanel,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            state.AssetsTitle = new TextBlock
            {
                Text = "已有妆发资产",
                FontWeight = FontWeights.SemiBold,
                FontSize = 14,
            };
            state.PreviewsPanel = new StackPanel { Spacing = 8 };
            var previewsScroll = new ScrollViewer
            {
                MaxHeight = 340,
                Content = state.PreviewsPanel,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            state.PreviewsTitle = new TextBlock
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
            state.StyleBox.SelectionChanged += state.StyleBox_SelectionChanged;
            state.UseStyleGrooming.Click += state.UseStyleGrooming_Click;
            state.Pick.Click += state.Pick_Click;
            state.Extract.Click += state.Extract_Click;
            state.ViewBoard.Click += state.ViewBoard_Click;
            state.ExportBoard.Click += state.ExportBoard_Click;
            state.GeneratePreview.Click += state.GeneratePreview_Click;
            state.ViewPreview.Click += state.ViewPreview_Click;
            state.Save.Click += state.Save_Click;

            var referenceButtons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            referenceButtons.Children.Add(state.Pick);
            referenceButtons.Children.Add(state.Extract);
            referenceButtons.Children.Add(state.ViewBoard);
            referenceButtons.Children.Add(state.ExportBoard);

            var previewButtons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            previewButtons.Children.Add(state.GeneratePreview);
            previewButtons.Children.Add(state.ViewPreview);

            state.StylePanel = new StackPanel { Spacing = 6, Visibility = Visibility.Collapsed };
            state.StylePanel.Children.Add(state.StyleSearch);
            state.StylePanel.Children.Add(state.StylePicker);
            state.StylePanel.Children.Add(state.StyleEmpty);
            state.StylePanel.Children.Add(state.UseStyleGrooming);

            var styleToggle = new ToggleButton { Content = "绑定风格（可选）", FontSize = 12 };
            styleToggle.Checked += state.StyleToggle_Checked;
            styleToggle.Unchecked += state.StyleToggle_Unchecked;

            var previewFrame = new Border
            {
                MinHeight = 200,
                Padding = new Thickness(8),
                CornerRadius = new CornerRadius(10),
                Background = ResourceBrush("SurfaceAccentSoftBrush", Colors.DimGray),
                BorderBrush = ResourceBrush("CardStrokeColorDefaultBrush", Colors.Gray),
                BorderThickness = new Thickness(1),
                Child = state.Preview,
            };

            var editor = new StackPanel { Spacing = 9 };
            editor.Children.Add(new TextBlock
            {
                Text = "新建 / 更新妆发",
                FontWeight = FontWeights.SemiBold,
                FontSize = 14,
            });
            editor.Children.Add(styleToggle);
            editor.Children.Add(state.StyleSummary);
            editor.Children.Add(state.StylePanel);
            editor.Children.Add(SectionLabel("1 · 选择参考图，抽取妆发"));
            editor.Children.Add(referenceButtons);
            editor.Children.Add(state.ReferenceLabel);
            editor.Children.Add(previewFrame);
            editor.Children.Add(SectionLabel("2 · 妆发描述（英文）"));
            editor.Children.Add(state.Description);
            editor.Children.Add(SectionLabel("3 · 生成预览（50 分）"));
            editor.Children.Add(previewButtons);
            editor.Children.Add(state.PreviewProgress);
            editor.Children.Add(state.DefaultBox);
            editor.Children.Add(state.Save);
            editor.Children.Add(state.Status);

            var lists = new StackPanel { Spacing = 8 };
            lists.Children.Add(state.AssetsTitle);
            lists.Children.Add(assetsScroll);
            lists.Children.Add(state.PreviewsTitle);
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
            state.PendingPreview = ModelGroomingPreviewJobStore.FindPending(state.Model.ModelId);

            var dialog = new ContentDialog
            {
                Title = "模特妆发资产 · " + state.Model.Name,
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
            dialog.Opened += state.Dialog_Opened;
            await dialog.ShowAsync();

            // Set once ShowAsync returns, so background work that finishes after closing can check
            // this flag and skip touching the discarded controls.
            state.DialogClosed = true;
            // The counts are read again from the local stores because assets or previews may have
            // been saved or deleted while the dialog was open.
            card.SetModel(card.Model with
            {
                GroomingCount = ModelGroomingStore.List(state.Model.ModelId).Count,
                LooksCount = ModelGroomingPreviewStore.List(state.Model.ModelId).Count,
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
