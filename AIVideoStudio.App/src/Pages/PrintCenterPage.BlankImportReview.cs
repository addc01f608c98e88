/*
 * Reviews a blank-garment import before AI analysis, and also handles two page helpers: dropping
 * designs that are no longer usable and loading cached thumbnails. ForgetTrashedDesignsAsync asks
 * the API about every design the page refers to and passes the ones that are gone to
 * ForgetTrashedDesigns. LoadThumbAsync caches bitmaps per id and width in _images and limits
 * concurrent downloads through _imageLoads. ShowBlankImportReviewAsync builds a dialog with a
 * style list, an image grid and a progress area. It hands those controls to a BlankImportConsole,
 * which handles the clicks, check changes, closing and a 250 ms timer while the dialog stays open.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Markup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Channels;
using System.Threading.Tasks;
using Windows.Storage.Pickers;
using Windows.UI;
using WinRT.Interop;
using SkiaSharp;
using Windows.Storage;
using System.Text.Json.Nodes;
using Windows.Storage.Streams;
using Microsoft.UI.Dispatching;
namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage : Page
{
    private async Task ForgetTrashedDesignsAsync()
    {
        if (!_canDesignTrash) return;
        // Gathers the design id of every face plus the current design, drops empty ids and removes
        // duplicates so each design is queried once; faces holding "a", "a" and "" with current
        // "b" give ["a", "b"].
        var ids = _faces.Values.Select(x => S(x.Design, "id"))
            .Append(S(_design, "id")).Where(x => x.Length > 0).Distinct().ToArray();
        var removed = new List<string>();
        foreach (var id in ids)
        {
            try
            {
                // A design counts as removed when the API response fails UsableDesign or the
                // request returns 404; any other exception leaves the method before anything is
                // forgotten.
                if (!UsableDesign(await Api("designs/" + Uri.EscapeDataString(id))))
                    removed.Add(id);
            }
            catch (CloudPrintRequestException exception) when (exception.StatusCode == 404)
            {
                removed.Add(id);
            }
        }
        // ForgetTrashedDesigns runs only when at least one id was found.
        if (removed.Count > 0) ForgetTrashedDesigns(removed);
    }

    private async Task LoadThumbAsync(string id, Image image, int decodeWidth)
    {
        try
        {
            Check();
            // The key holds the width as well, so "abc:320" and "abc:800" are cached as separate
            // bitmaps.
            string key = id + ":" + decodeWidth; if (_images.TryGetValue(key, out var cached)) { image.Source = cached; return; }
            // The semaphore limits how many loads run at once and is released in the inner
            // finally; waiting ends early when _life.Token is cancelled.
            await _imageLoads.WaitAsync(_life.Token);
            try
            {
                // The cache is checked again after the wait because another load of the same key
                // may have finished while this one was queued.
                Check();
                // Cloud thumbnail first; the original file when there is none.
                if (_images.TryGetValue(key, out cached)) { image.Source = cached; return; }
                byte[] data;
                // A 404 on the thumbnail falls back to downloading the full file; other request
                // errors go to the outer catch.
                try { data = await _client.ThumbnailAsync(id, decodeWidth, _life.Token); }
                catch (CloudPrintRequestException error) when (error.StatusCode == 404)
                { data = await _client.FileAsync(id, _life.Token); }
                Check();
                var stream = new InMemoryRandomAccessStream();
                try
                {
                    using var writer = new DataWriter(stream.GetOutputStreamAt(0));
                    writer.WriteBytes(data); await writer.StoreAsync();
                    // The stream is rewound after writing so the bitmap decodes from the first
                    // byte.
                    stream.Seek(0);
                    // The decode width is clamped to 64 to 1600, so 2000 decodes at 1600 and 40 at
                    // 64, while the cache key keeps the requested width.
                    var bitmap = new BitmapImage { DecodePixelWidth = Math.Clamp(decodeWidth, 64, 1600) };
                    await bitmap.SetSourceAsync(stream);
                    // The guard runs after decoding so a bitmap that finishes late is neither
                    // cached nor shown.
                    Check();
                    _images[key] = bitmap;
                    image.Source = bitmap;
                }
                finally { stream.Dispose(); }
            }
            finally { _imageLoads.Release(); }
        }
        catch (OperationCanceledException) { }
        catch (Exception exception) { image.Tag = exception.Message; }
    }

    private async Task ShowBlankImportReviewAsync(AIVideoStudio.Core.Services.BlankImportSession session)
    {
        // Only one review dialog can exist; the field is set before the first await below, so a
        // second call made while this dialog is open returns immediately.
        if (_blankImportDialog != null) return;
        var plan = session.Plan;

        // Width is the window minus 64, capped at 1050 and never below 320; an 800-wide window
        // gives 736.
        double maxWidth = Math.Max(320, Math.Min(1050, XamlRoot.Size.Width - 64));
        var grid = new Grid { ColumnSpacing = 12, RowSpacing = 8, Width = maxWidth };
        grid.ColumnDefinitions.Add(new ColumnDefinition
        { Width = new GridLength(Math.Min(220, Math.Max(150, maxWidth * 0.28))) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // The image area is the only part that yields height when the window
        // is short; everything else keeps its natural height.
        for (int i = 0; i < 5; i++)
            grid.RowDefinitions.Add(new RowDefinition
            { Height = i == 1 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });

        var sourceInfo = new TextBlock { TextWrapping = TextWrapping.Wrap };
        Grid.SetColumnSpan(sourceInfo, 2);
        grid.Children.Add(sourceInfo);

        var styleList = new ListView { SelectionMode = ListViewSelectionMode.Single };
        Grid.SetRow(styleList, 1);
        grid.Children.Add(styleList);
        var imageGrid = new GridView { SelectionMode = ListViewSelectionMode.None };
        // The wrap grid places at most three images per row.
        imageGrid.ItemsPanel = (ItemsPanelTemplate)XamlReader.Load(
            "<ItemsPanelTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
            "<ItemsWrapGrid Orientation='Horizontal' MaximumRowsOrColumns='3'/></ItemsPanelTemplate>");
        Grid.SetColumn(imageGrid, 1);
        Grid.SetRow(imageGrid, 1);
        grid.Children.Add(imageGrid);

        var reviewStatus = new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = 0.8 };
        Grid.SetColumnSpan(reviewStatus, 2);
        Grid.SetRow(reviewStatus, 2);
        grid.Children.Add(reviewStatus);

        var controls = new StackPanel
        { Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal, Spacing = 8 };
        var allSelected = new Button { Content = "全选当前款" };
        var clearSelected = new Button { Content = "清空当前款" };
        controls.Children.Add(allSelected); controls.Children.Add(clearSelected);
        Grid.SetColumn(controls, 1); Grid.SetRow(controls, 3); grid.Children.Add(controls);

        var phaseProgress = new ProgressBar { Height = 6, Minimum = 0, Maximum = 1, Visibility = Visibility.Collapsed };
        var phaseText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        var stopTask = new Button
        { Content = "停止分析", HorizontalAlignment = HorizontalAlignment.Left, Visibility = Visibility.Collapsed };
        var summary = new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = 0.8 };
        var progressPanel = new StackPanel { Spacing = 5 };
        progressPanel.Children.Add(phaseProgress); progressPanel.Children.Add(phaseText);
        progressPanel.Children.Add(stopTask); progressPanel.Children.Add(summary);
        Grid.SetColumnSpan(progressPanel, 2); Grid.SetRow(progressPanel, 4); grid.Children.Add(progressPanel);

        var styleChoices = new Dictionary<SupplierImportStyle, (CheckBox Check, TextBlock Status)>();
        SupplierImportStyle? currentStyle = null;
        bool rendering = false;
        ContentDialog? dialog = null;
        // The console shares these controls with the handlers; its dialog is assigned later
        // because the dialog is created only after the rows are built.
        var console = new BlankImportConsole { session = session, page = this, sourceInfo = sourceInfo, reviewStatus = reviewStatus, imageGrid = imageGrid, styleChoices = styleChoices, phaseProgress = phaseProgress, phaseText = phaseText, stopTask = stopTask, summary = summary };
        foreach (var style in plan.Styles)
        {
            var itemGrid = new Grid { ColumnSpacing = 8, HorizontalAlignment = HorizontalAlignment.Stretch };
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Each checkbox starts from the style's Selected flag, and styleChoices maps the style
            // to its checkbox and status text so the console can update that row.
            var check = new CheckBox { IsChecked = style.Selected, VerticalAlignment = VerticalAlignment.Center, MinWidth = 32 };
            var styleName = new TextBlock { Text = style.StyleNo, TextTrimming = TextTrimming.CharacterEllipsis };
            var itemStatus = new TextBlock { FontSize = 12, Opacity = 0.8, TextWrapping = TextWrapping.Wrap };
            var textPanel = new StackPanel { Spacing = 4 };
            textPanel.Children.Add(styleName); textPanel.Children.Add(itemStatus);
            itemGrid.Children.Add(check);
            Grid.SetColumn(textPanel, 1);
            itemGrid.Children.Add(textPanel);
            var item = new ListViewItem
            { Content = itemGrid, Tag = style, HorizontalContentAlignment = HorizontalAlignment.Stretch };
            styleList.Items.Add(item);
            styleChoices[style] = (check, itemStatus);
            // StyleSelection forwards check changes for this one style to the console.
            var selection = new StyleSelection { style = style, owner = console };
            check.Checked += selection.Checked;
            check.Unchecked += selection.Unchecked;
            console.RefreshStyleRow(style);
        }
        styleList.SelectionChanged += (_, __) =>
        {
            // Items whose Tag is not a style are ignored, so the current style stays unchanged.
            if (styleList.SelectedItem is not ListViewItem { Tag: SupplierImportStyle style }) return;
            currentStyle = style; console.ShowStyle(style);
        };
        // Selecting the first row raises SelectionChanged, which shows that style's images.
        styleList.SelectedIndex = 0;
        allSelected.Click += console.SelectAnalyzableImages;
        clearSelected.Click += console.ClearImageSelection;

        var scrollHost = new ScrollViewer
        {
            Content = grid,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            MaxHeight = Math.Max(300, XamlRoot.Size.Height - 120)
        };
        dialog = new ContentDialog
        {
            Title = "批量导入 · 核对胚衫资料",
            Content = scrollHost,
            XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark,
            PrimaryButtonText = "取消",
            SecondaryButtonText = "开始 AI 分析",
            DefaultButton = ContentDialogButton.None
        };
        // Overriding these resources lets the dialog grow beyond the default ContentDialog size,
        // up to nearly the whole window.
        dialog.Resources["ContentDialogMaxWidth"] = Math.Max(360, XamlRoot.Size.Width - 24);
        dialog.Resources["ContentDialogMaxHeight"] = Math.Max(300, XamlRoot.Size.Height - 32);
        _blankImportDialog = dialog;
        // The timer ticks every 250 ms so the console can refresh progress while the dialog is
        // open.
        _blankImportTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        _blankImportTimer.Tick += console.TimerTick;
        stopTask.Click += (sender, args) =>
        {
            // The waiting text is set before the stop request, since analysis halts only after the
            // current face finishes.
            reviewStatus.Text = "正在等待当前面完成后停止智能分析...";
            console.StopClicked(sender, args);
        };
        // The primary button, labelled cancel, goes to CloseButtonClick, and the secondary button,
        // which starts AI analysis, goes to the console's PrimaryButtonClick.
        dialog.PrimaryButtonClick += console.CloseButtonClick;
        dialog.SecondaryButtonClick += console.PrimaryButtonClick;
        dialog.Closed += console.DialogClosed;

        // When the plan has no styles, an empty placeholder style is shown instead.
        console.ShowStyle(plan.Styles.FirstOrDefault() ?? new SupplierImportStyle());
        console.dialog = dialog; console.RefreshRows(); console.ShowPhase();
        _blankImportTimer.Start();

        // The method returns only after the dialog closes; DialogClosed is wired to the console
        // above.
        await dialog.ShowAsync();
    }
}
