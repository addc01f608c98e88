/*
 * Code-behind for the batch page: it binds a BatchViewModel and forwards radio, button and
 * double-tap events to it. Most handlers await a picker or clear action on the view model, then
 * write a Chinese status message to the main view model's status bar. Two layout handlers cap the
 * content width and move the summary panel under the workbench when space is narrow. The
 * constructor syncs the kind radios from the view model while _initializing suppresses
 * OnTaskKindChanged. Environment-variable presets can then override that state for automated runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using AppServices = AIVideoStudio.App.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class BatchPage : Page
{
    /// <summary>
    /// Guards OnTaskKindChanged while the constructor sets the kind radios, so syncing them from
    /// the view model does not write back into IsImageBatch; it is cleared at the end of the
    /// constructor.
    /// </summary>
    private bool _initializing = true;

    public BatchViewModel ViewModel { get; }

    public BatchPage()
    {
        // Without an app-level view model, a standalone BatchViewModel with two no-op callbacks
        // and NullAssetPicker is used, so the page can still be built.
        ViewModel = App.ViewModel?.Batch ?? new BatchViewModel(_ => { }, _ => { }, NullAssetPicker.Instance);
        InitializeComponent();
        // The radios are set only after InitializeComponent, because the named elements exist only
        // from then on.
        ImageKindRadio.IsChecked = ViewModel.IsImageBatch;
        VideoKindRadio.IsChecked = !ViewModel.IsImageBatch;
        _initializing = false;
        // Runs after _initializing is cleared, so radios checked here raise OnTaskKindChanged
        // normally, and any preset overwrites the state just synced.
        ApplyPresetFromEnvironment();
    }

    private void OnPageSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (PageContent == null || PageScroll == null) return;
        // Width is the page width minus the scroll viewer's horizontal padding, capped at 1480.
        // For example, 1600 wide with 24 padding on each side gives 1552, so the width becomes
        // 1480; 1000 wide gives 952.
        var available = e.NewSize.Width - PageScroll.Padding.Left - PageScroll.Padding.Right;
        if (available <= 0) return;
        PageContent.Width = Math.Min(1480, available);
    }

    private void OnWorkbenchSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (SummaryPanel == null || SummaryColumn == null) return;
        // Below 980 the summary column collapses to zero and the panel moves under the workbench
        // (column 0, row 1). At 980 or more it sits in a 360-wide second column with 20 spacing.
        var stack = e.NewSize.Width < 980;
        SummaryColumn.Width = stack ? new GridLength(0) : new GridLength(360);
        WorkbenchGrid.ColumnSpacing = stack ? 0 : 20;
        Grid.SetColumn(SummaryPanel, stack ? 0 : 1);
        Grid.SetRow(SummaryPanel, stack ? 1 : 0);
    }

    private void OnModeChanged(object sender, RoutedEventArgs e)
    {
        if (ViewModel == null) return;
        // Group takes precedence over compilation: index 2 for group, 1 for compilation, and 0
        // when neither is checked or the radios do not exist yet.
        ViewModel.VideoPresentationIndex = GroupModeRadio?.IsChecked == true
            ? 2 : CompilationModeRadio?.IsChecked == true ? 1 : 0;
    }

    private async void OnPickVideoLibraryModel(object sender, RoutedEventArgs e)
    {
        // Picking is allowed only for a single-model video batch that is not running. The button
        // is disabled during the pick so it cannot open a second dialog.
        if (!ViewModel.IsVideoSingle || ViewModel.IsRunning) return;
        if (sender is Button button) button.IsEnabled = false;
        try
        {
            var selected = await ModelLibraryPage.PickAsync(XamlRoot);
            // State is rechecked after each await, because the batch type may change or a run may
            // start while the dialog or identity lookup is pending. A null result ends the handler
            // without changes.
            if (selected is not { } choice || !ViewModel.IsVideoSingle || ViewModel.IsRunning) return;
            var identity = await ModelLibraryIdentity.ResolveForAppAsync(
                choice.Model, choice.Path, System.Threading.CancellationToken.None);
            if (!ViewModel.IsVideoSingle || ViewModel.IsRunning) return;
            ViewModel.SelectVideoLibraryModel(identity, choice.Model.Name);
        }
        catch (Exception ex)
        {
            // Failures are logged, and shown in the status bar when the main view model exists,
            // instead of escaping the async void handler.
            AppServices.Logger.Write("批量选择模特失败：" + ex.Message);
            var main = App.ViewModel;
            if (main != null) main.StatusBar = ex.Message;
        }
        finally
        {
            // Re-enabling in finally restores the button after early returns and exceptions alike.
            if (sender is Button enabledButton) enabledButton.IsEnabled = true;
        }
    }

    private void OnTaskKindChanged(object sender, RoutedEventArgs e)
    {
        // Also ignores events raised while XAML is still creating the radios and either one is
        // null.
        if (_initializing || ViewModel == null || VideoKindRadio == null || ImageKindRadio == null) return;
        ViewModel.IsImageBatch = ImageKindRadio.IsChecked == true;
    }

    private async void OnPickReferenceDirectory(object sender, RoutedEventArgs e)
    {
        await ViewModel.PickReferenceDirectoryAsync();
        // Status is updated only when reference images exist after the pick, so a pick that leaves
        // none keeps the status bar unchanged.
        if (ViewModel.HasReferenceImages)
        {
            App.ViewModel.StatusBar = "已选参考图目录：" + ViewModel.ReferenceImagesDisplay + "。";
        }
    }

    private void OnClearReferenceDirectory(object sender, RoutedEventArgs e)
    {
        ViewModel.ClearReferenceImages();
        App.ViewModel.StatusBar = "已清除参考图目录：图片批量必须有一个参考图目录才能开始。";
    }

    // 模特图
    private async void OnPickSingleImage(object sender, RoutedEventArgs e)
    {
        await ViewModel.PickSingleImagesAsync();
        if (ViewModel.HasSingleImageTiles)
            App.ViewModel.StatusBar = "已选模特图：" + ViewModel.SingleImageDisplay + "。";
    }

    private void OnRemoveSingleImage(object sender, RoutedEventArgs e)
    {
        // The tile's Tag carries the LocalImageItem to remove; any other sender or tag is ignored.
        if ((sender as FrameworkElement)?.Tag is LocalImageItem item)
        {
            ViewModel.RemoveSingleImage(item);
            App.ViewModel.StatusBar = "已去掉这张模特图（现在：" + ViewModel.SingleImageDisplay + "）。";
        }
    }
    // 群模特
    private async void OnPickGroup(object sender, RoutedEventArgs e) => await ViewModel.PickGroupAsync();

    // 图片批量
    private async void OnPickImageDirectory(object sender, RoutedEventArgs e) => await ViewModel.PickImageDirectoryAsync();

    private async void OnPickSingleVideo(object sender, RoutedEventArgs e) => await ViewModel.PickSingleVideoAsync();
    private async void OnPickVideoDirectory(object sender, RoutedEventArgs e) => await ViewModel.PickVideoDirectoryAsync();

    // 模特形象图（与参考图分离）
    private async void OnPickAppearanceImage(object sender, RoutedEventArgs e)
    {
        await ViewModel.PickAppearanceImageAsync();
        if (ViewModel.HasAppearanceImage)
            App.ViewModel.StatusBar = "已选择模特形象图：" + ViewModel.AppearanceImageDisplay +
                "。整批共用一张，只定长相/发型（不提供服装）。";
    }

    private void OnClearAppearanceImage(object sender, RoutedEventArgs e)
    {
        ViewModel.ClearAppearanceImage();
        App.ViewModel.StatusBar = "已清除模特形象图：这批只用模特图。";
    }

    private void OnClearSingleImage(object sender, RoutedEventArgs e)
    {
        ViewModel.ClearSingleImage();
        App.ViewModel.StatusBar = "已去掉这张模特图。";
    }

    private void OnClearSingleVideo(object sender, RoutedEventArgs e)
    {
        ViewModel.ClearSingleVideo();
        App.ViewModel.StatusBar = "已去掉参考视频。";
    }

    /// <summary>双击本批素材：图片直接预览而不是让系统图片查看器闪开。</summary>
    private void OnOpenBatchAsset(object sender, DoubleTappedRoutedEventArgs e)
    {
        // Tag holds the file path. A missing or blank path does nothing, and a path that no longer
        // exists only updates the status bar.
        if ((sender as FrameworkElement)?.Tag is not string path || string.IsNullOrWhiteSpace(path)) return;
        if (!File.Exists(path))
        {
            App.ViewModel.StatusBar = "这个文件已经不在了，可能已被移动或删除。";
            return;
        }
        try
        {
            // Images open in the in-app viewer without awaiting it; other files go to the shell's
            // default handler. Exceptions thrown while starting either one are logged and
            // reported.
            if (ImageViewer.IsImagePath(path)) { _ = ImageViewer.ShowAsync(XamlRoot, path, null); return; }
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            AppServices.Logger.Write("打开素材失败：" + ex.Message);
            App.ViewModel.StatusBar = "打不开这个文件：" + ex.Message;
        }
    }

    /// <summary>自动化预设：AIVIDEO_PRESET_BATCH_KIND=image + IMAGE_DIR/STYLE/IMAGE/SHOTS/REPLICATE；
    /// 否则按 SHAPE/MODE/IMAGE/GROUP/IMAGE_DIR/VIDEO/VIDEO_DIR 走视频预设。</summary>
    private void ApplyPresetFromEnvironment()
    {
        // All variables are read up front, because IMAGE and IMAGE_DIR feed both the image and the
        // video preset.
        var kind = Environment.GetEnvironmentVariable("AIVIDEO_PRESET_BATCH_KIND");
        var shape = Environment.GetEnvironmentVariable("AIVIDEO_PRESET_BATCH_SHAPE");
        var mode = Environment.GetEnvironmentVariable("AIVIDEO_PRESET_BATCH_MODE");
        var image = Environment.GetEnvironmentVariable("AIVIDEO_PRESET_BATCH_IMAGE");
        var imageDir = Environment.GetEnvironmentVariable("AIVIDEO_PRESET_BATCH_IMAGE_DIR");
        var video = Environment.GetEnvironmentVariable("AIVIDEO_PRESET_BATCH_VIDEO");
        var videoDir = Environment.GetEnvironmentVariable("AIVIDEO_PRESET_BATCH_VIDEO_DIR");
        var groupEnv = Environment.GetEnvironmentVariable("AIVIDEO_PRESET_BATCH_GROUP");

        // Kind "image", in any case, applies the image preset and returns, so the video variables
        // are ignored. SHOTS defaults to 5 when it is absent or not an integer, and REPLICATE is
        // on only for exactly "1".
        if (string.Equals(kind, "image", StringComparison.OrdinalIgnoreCase))
        {
            var shots = int.TryParse(Environment.GetEnvironmentVariable("AIVIDEO_PRESET_BATCH_SHOTS"), out var n) ? n : 5;
            ViewModel.ApplyImagePreset(
                string.IsNullOrWhiteSpace(imageDir) ? null : imageDir,
                Environment.GetEnvironmentVariable("AIVIDEO_PRESET_BATCH_STYLE"),
                string.IsNullOrWhiteSpace(image) ? null : image,
                shots,
                string.Equals(Environment.GetEnvironmentVariable("AIVIDEO_PRESET_BATCH_REPLICATE"), "1", StringComparison.Ordinal));
            // Set after _initializing is false, so OnTaskKindChanged picks it up and sets
            // IsImageBatch.
            ImageKindRadio.IsChecked = true;
            return;
        }

        // With none of these variables set, the page keeps its current state; GROUP alone does not
        // apply a preset.
        if (string.IsNullOrWhiteSpace(shape) && string.IsNullOrWhiteSpace(mode) &&
            string.IsNullOrWhiteSpace(image) && string.IsNullOrWhiteSpace(imageDir) &&
            string.IsNullOrWhiteSpace(video) && string.IsNullOrWhiteSpace(videoDir)) return;
        // Shape matching is case-sensitive, and any other value, including none, gives OneToN; for
        // example "nton" gives OneToN.
        var shapeValue = shape switch { "NtoN" => BatchShape.NtoN, "Nto1" => BatchShape.Nto1, _ => BatchShape.OneToN };
        var compilation = string.Equals(mode, "compilation", StringComparison.OrdinalIgnoreCase);
        // Only "compilation", in any case, selects compilation. GROUP is split on ';' with entries
        // trimmed and blanks dropped, so "a.png; ;b.png" gives two paths.
        ViewModel.ApplyPreset(
            compilation,
            shapeValue,
            string.IsNullOrWhiteSpace(image) ? null : image,
            string.IsNullOrWhiteSpace(groupEnv) ? null : groupEnv.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
            string.IsNullOrWhiteSpace(imageDir) ? null : imageDir,
            string.IsNullOrWhiteSpace(video) ? null : video,
            string.IsNullOrWhiteSpace(videoDir) ? null : videoDir);
        // The mode radios are set to match the preset, so the page shows single or compilation
        // mode.
        SingleModeRadio.IsChecked = !compilation;
        CompilationModeRadio.IsChecked = compilation;
    }
}
