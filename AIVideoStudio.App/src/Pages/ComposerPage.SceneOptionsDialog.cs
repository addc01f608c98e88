/*
 * Builds the scene-options dialog entirely in code, storing each control and each piece of per-run
 * state in fields of the session object. The event handlers are wired to those fields only after
 * every field is set. A scene-analysis quote request starts before the dialog opens and is awaited
 * only after it closes, once the finally block has cancelled the shared token source and released
 * the media player. If the user asked for a reference video, the method picks one and, when it
 * turns out valid, calls itself again. That second run reassigns the same fields.
 */
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private sealed partial class SceneOptionsSession {
    /// <summary>
    /// Builds and shows the scene-options dialog, then after it closes optionally lets the user
    /// pick a reference video and reopens itself with the same route. The session's fields hold the dialog's
    /// controls and state, so only one instance of this flow should run at a time.
    /// </summary>
    internal async Task ShowVideoSceneOptionsAsync(string initialMode)
    {
        // Runs before any control exists, so if this throws, the session fields keep their
        // previous values.
        ViewModel.EnsureSingleVideoConfigurationAllowed();
        // The field lets handlers reach the token source, while the local owns its disposal. A
        // recursive reopen reassigns the field, but this call still disposes its own source.
        using var ownedLifetime = lifetime = new CancellationTokenSource();
        // Joins the two account tokens with a separator into one string kept for the rest of the
        // session.
        accountToken = Services.Settings.CloudSubaccountToken + "|" + Services.Settings.CloudAccountToken;
        // Clamps the content width to 280–880. A 1200-wide root gives 1100, capped to 880. A
        // 300-wide root gives 200, raised to 280.
        var contentWidth = Math.Max(280, Math.Min(880, (XamlRoot?.Size.Width ?? ActualWidth) - 100));
        content = new StackPanel { Spacing = 14, Width = contentWidth };
        content.Children.Add(Muted("素材只从主窗口读取。这里选择原创内容，确认后回主窗口生成。"));
        mode = new ComboBox { Header = "想怎么玩", HorizontalAlignment = HorizontalAlignment.Stretch };
        mode.Items.Add("换背景 · 保留原动作");
        mode.Items.Add("参考重拍 · 动作迁移");
        mode.Items.Add("口播重拍 · 三套简洁方案");
        mode.Items.Add("视频续写");
        // "extend" maps to index 3, "remake" to 1 and "background" to 0. Any other value falls
        // back to the saved edit's mode, where "remake" maps to 1 and everything else to 0. Index
        // 2 is never chosen at start.
        mode.SelectedIndex = initialMode == "extend" ? 3 : initialMode == "remake" ? 1
            : initialMode == "background" ? 0 : (ViewModel.SelectedSceneEdit?.Mode == "remake" ? 1 : 0);
        content.Children.Add(mode);
        help = Muted("");
        content.Children.Add(help);
        theme = new TextBox
        {
            Header = "创作主题（可选）",
            PlaceholderText = "例如：秋日校园、雨后城市。留空自动推荐。",
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MaxLength = 3000,
            MinHeight = 70,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        content.Children.Add(theme);
        // The player is disposed when the method ends. The finally block detaches and releases its
        // source first.
        using var ownedPlayer = player = new Windows.Media.Playback.MediaPlayer { AutoPlay = false };
        var host = new MediaPlayerElement(); host.Height = 200; host.AreTransportControlsEnabled = true;
        host.AutoPlay = false; host.Stretch = Stretch.Uniform; host.SetMediaPlayer(player);
        content.Children.Add(WorkflowMaterialsPreview(host, false, false));
        materialText = Muted("");
        content.Children.Add(materialText);
        backgroundText = Muted("可选：上传一张背景图，整条片子的环境锁定这张图；不上传时推荐 3 个场景。");
        backgroundText.FontSize = 12; backgroundText.Opacity = .82;
        var backgroundTitle = new TextBlock
        {
            Text = "自定义背景", FontSize = 15, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
        };
        backgroundButtonText = new TextBlock
        {
            Text = "选择背景图", FontSize = 14, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        var backgroundButtonIcon = new FontIcon { Glyph = "\uEB9F", FontSize = 16 };
        var buttonContent = new StackPanel
        {
            Orientation = Orientation.Horizontal, Spacing = 8
        };
        buttonContent.Children.Add(backgroundButtonIcon);
        buttonContent.Children.Add(backgroundButtonText);
        backgroundButton = new Button
        {
            Content = buttonContent,
            HorizontalAlignment = HorizontalAlignment.Left,
            MinHeight = 40,
            Padding = new Thickness(16, 8, 16, 8),
            CornerRadius = new CornerRadius(6),
            Background = (Brush)Application.Current.Resources["PrimaryActionBrush"],
            Foreground = (Brush)Application.Current.Resources["TextOnAccentBrush"]
        };
        clearBackgroundButton = new Button
        {
            Content = "清除背景图", FontSize = 12, Padding = new Thickness(10, 4, 10, 4),
            MinHeight = 32, Visibility = Visibility.Collapsed,
            VerticalAlignment = VerticalAlignment.Center
        };
        backgroundPreview = new Image
        { Width = 88, Height = 112, Stretch = Stretch.Uniform, Visibility = Visibility.Collapsed };
        var placeholderImage = new FontIcon { Glyph = "\uEB9F", FontSize = 24 };
        var placeholderText = new TextBlock { Text = "背景图", FontSize = 11, HorizontalAlignment = HorizontalAlignment.Center };
        var placeholder = new StackPanel
        {
            Spacing = 4,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        placeholder.Children.Add(placeholderImage);
        placeholder.Children.Add(placeholderText);
        backgroundPlaceholder = new Border
        {
            Width = 88, Height = 112, BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            BorderBrush = (Brush)Application.Current.Resources["StrokeGlassBrush"], Child = placeholder
        };
        var previewFrame = new Grid { Width = 88, Height = 112 };
        previewFrame.Children.Add(backgroundPlaceholder);
        previewFrame.Children.Add(backgroundPreview);
        // Two callbacks are registered on the same property, so every source change both animates
        // the preview and runs OnPreviewSourceChanged.
        backgroundPreview.RegisterPropertyChangedCallback(Image.SourceProperty,
            (_, _) => Expand.FadeAndSlide(backgroundPreview));
        backgroundPreview.RegisterPropertyChangedCallback(Image.SourceProperty, OnPreviewSourceChanged);
        var backgroundActions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        backgroundActions.Children.Add(backgroundButton);
        backgroundActions.Children.Add(clearBackgroundButton);
        var backgroundInfo = new StackPanel
        { Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
        backgroundInfo.Children.Add(backgroundTitle);
        backgroundInfo.Children.Add(backgroundText);
        backgroundInfo.Children.Add(backgroundActions);
        var backgroundLayout = new Grid { ColumnSpacing = 12 };
        backgroundLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        backgroundLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        backgroundLayout.Children.Add(previewFrame);
        Grid.SetColumn(backgroundInfo, 1);
        backgroundLayout.Children.Add(backgroundInfo);
        backgroundPanel = new Border
        {
            Visibility = Visibility.Collapsed, Padding = new Thickness(12),
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(1),
            Background = (Brush)Application.Current.Resources["LayerFillColorDefaultBrush"],
            BorderBrush = (Brush)Application.Current.Resources["StrokeGlassBrush"],
            Child = backgroundLayout
        };
        content.Children.Add(backgroundPanel);
        // The status text depends on whether a reference video is already valid.
        status = Muted(ViewModel.Video.IsValid ? "正在获取场景分析报价…" : "先选择参考视频，才能获取场景分析报价。");
        content.Children.Add(status);
        // Reset here and read after the dialog closes. It decides whether the method picks a video
        // and reopens.
        reopenForVideo = false;
        analysisProgress = new VideoAnalysisProgress("正在分析视频并生成方案，请稍候…");
        content.Children.Add(analysisProgress);
        // Starts disabled.
        analyze = new Button
        {
            Content = "分析背景并推荐 3 个场景", IsEnabled = false,
            HorizontalAlignment = HorizontalAlignment.Stretch, MinHeight = 40
        };
        // The shared style is applied only when the resource exists and really is a Style.
        // Otherwise the default button look stays.
        if (Application.Current.Resources.TryGetValue("PrimaryActionButtonStyle", out var btnStyle)
            && btnStyle is Style s)
            analyze.Style = s;
        content.Children.Add(analyze);
        // Visible only when no valid video is loaded and the mode is index 0 or 1.
        pickVideo = new Button
        {
            Content = "选择参考视频", HorizontalAlignment = HorizontalAlignment.Stretch, MinHeight = 36,
            Visibility = !ViewModel.Video.IsValid && mode.SelectedIndex < 2 ? Visibility.Visible : Visibility.Collapsed
        };
        pickVideo.Click += OnReopenForVideo;
        content.Children.Add(pickVideo);
        choices = new StackPanel { Spacing = 10 };
        content.Children.Add(choices);
        injection = Muted(ViewModel.SceneEditPreview);
        content.Children.Add(new Expander
        {
            Header = "查看将注入的内容", Content = injection, HorizontalAlignment = HorizontalAlignment.Stretch
        });
        apply = new Button
        {
            Content = "引用到视频", IsEnabled = ViewModel.HasSceneEdit,
            HorizontalAlignment = HorizontalAlignment.Stretch, MinHeight = 40
        };
        content.Children.Add(apply);
        clear = new Button { Content = "清除当前场景配置", Visibility = ViewModel.HasSceneEdit ? Visibility.Visible : Visibility.Collapsed };
        content.Children.Add(clear);
        dialog = new ContentDialog
        {
            Title = "原创内容设置", XamlRoot = XamlRoot,
            CloseButtonText = "关闭",
            RequestedTheme = ElementTheme.Dark
        };
        // Caps the scroll height to 260–650. A 900-high root gives 720, capped to 650. A 400-high
        // root gives 220, raised to 260.
        dialog.Content = new ScrollViewer
        {
            Content = content,
            MaxHeight = Math.Max(260, Math.Min(650, (XamlRoot?.Size.Height ?? ActualHeight) - 180))
        };
        // Raises the dialog's width limit so content up to 880 wide is not squeezed.
        dialog.Resources["ContentDialogMaxWidth"] = 1000d;
        // Reuses the saved edit only if its mode matches the selected index: 0 is "background", 1
        // is "remake", and any other index compares against an empty string.
        selected = ViewModel.SelectedSceneEdit is { } existing &&
                   existing.Mode == (mode.SelectedIndex == 0 ? "background" : mode.SelectedIndex == 1 ? "remake" : "")
                   ? existing.Snapshot()
                   : null;
        backgroundPath = null;
        // A saved background image is restored only in mode 0 and only if the file still exists on
        // disk.
        if (mode.SelectedIndex == 0)
        {
            var existingBackground = selected?.BackgroundImagePath;
            if (!string.IsNullOrEmpty(existingBackground) && File.Exists(existingBackground))
            {
                backgroundPath = existingBackground;
                AsyncImage.SetPath(backgroundPreview, backgroundPath);
                backgroundPreview.Visibility = Visibility.Visible;
            }
        }
        // With no matching saved edit, the injection preview starts empty.
        injection.Text = selected is null ? "" : VideoSceneEdit.Injection(selected, null, null);
        // Every per-run field is reset here, because a reopen reuses the same session object.
        sceneChoices = new List<VideoSceneEdit>();
        sourceSignature = SceneSignature();
        option = null;
        price = null;
        busy = false;
        closed = false;
        previewPath = null;
        // Handlers are attached only now, so the earlier SelectedIndex assignment does not fire
        // OnModeChanged.
        mode.SelectionChanged += OnModeChanged;
        theme.TextChanged += OnThemeChanged;
        clear.Click += OnClear;
        clearBackgroundButton.Click += OnClearBackground;
        backgroundButton.Click += OnPickBackground;
        apply.Click += OnApply;
        analyze.Click += (_, _) => AnalyzeScenes();
        // A matching saved edit is shown as the only choice until a new analysis runs.
        if (selected is not null)
        {
            sceneChoices.Add(selected);
            RenderChoices();
        }
        UpdateScene();
        // The task is started but not awaited yet. It runs while the dialog is open.
        var preview = LoadAnalysisQuoteAsync();
        // Each probe hook is attached only when the probe flag is on and its environment variable
        // is exactly "1".
        if (OriginalWorkflowProbeEnabled && Environment.GetEnvironmentVariable("AIVIDEO_SCENE_READONLY_PROBE") == "1")
            dialog.Opened += OnReadOnlyProbeOpened;
        if (OriginalWorkflowProbeEnabled && Environment.GetEnvironmentVariable("AIVIDEO_INLINE_WORKFLOW_PROBE") == "1")
            dialog.Opened += OnInlineWorkflowProbeOpened;
        try
        {
            await dialog.ShowAsync();
        }
        finally
        {
            // Marks the run closed and stops progress, then cancels the token so pending work can
            // stop. The source is captured before it is set to null, so it can still be disposed
            // after the player and host are detached.
            closed = true;
            analysisProgress.Stop();
            lifetime.Cancel();
            var mediaSource = player.Source;
            if (player.PlaybackSession.CanPause) player.Pause();
            player.Source = null;
            host.SetMediaPlayer(null);
            (mediaSource as IDisposable)?.Dispose();
        }
        // Only cancellation is swallowed. Any other failure from the quote task propagates out of
        // this method.
        try { await preview; } catch (OperationCanceledException) { }
        if (reopenForVideo)
        {
            // The dialog is already closed at this point, so the file picker runs with no dialog
            // open.
            await PickSingleReferenceVideoAsync();
            if (ViewModel.Video.IsValid)
            {
                // Keeps the caller's route. With no route, index 1 gives "remake" and every other
                // index gives "background". Reopening happens only if the pick produced a valid
                // video.
                var route = initialMode ?? (mode.SelectedIndex == 1 ? "remake" : "background");
                await ShowVideoSceneOptionsAsync(route);
            }
        }
    }
}
}
