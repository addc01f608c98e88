/*
 * Builds the inline areas of a history row: a single task-action menu button for the panel tagged
 * "actions", or result tiles for local outputs, a "+N" overflow button, up to three cloud outputs
 * and a hint when nothing is shown. A JSON signature kept per panel skips the rebuild when the
 * key, status, outputs and remote ids are unchanged. Tiles open results on double tap, Enter or
 * Space through OpenLocalResult, which sends live photos to their preview dialog, videos to Launch
 * and images to the image viewer. The page also re-lays out rows by width, updates progress
 * controls in place and decides when public-style cloud inputs stay hidden.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Windows.System;
using DispatcherQueuePriority = Microsoft.UI.Dispatching.DispatcherQueuePriority;

namespace AIVideoStudio.App.Pages;

public sealed partial class HistoryPage : Page
{
    // 结果区：本地产物缩略图与云端结果，每个结果单独预览。
    void RenderInlinePanel(StackPanel panel, HistoryEntry entry)
    {
        // The actions container and the results container both come through this method, and only
        // the Tag tells them apart.
        if (panel.Tag as string == "actions")
        {
            // 操作区和结果区是两个独立容器：每格只保留一个操作菜单按钮。
            if (panel.Children.Count > 0) return;
            panel.Children.Clear();
            var menu = new MenuFlyout();
            // Menu items are rebuilt each time the menu opens, from the panel's current
            // DataContext rather than the captured entry, so a reused panel lists actions for the
            // entry it holds now; without a HistoryEntry the menu stays empty.
            menu.Opening += (_, _) =>
            {
                menu.Items.Clear();
                if (panel.DataContext is not HistoryEntry current) return;
                foreach (var action in BuildTaskActions(current))
                {
                    var item = new MenuFlyoutItem { Text = action.Text };
                    item.Click += (_, _) =>
                    {
                        // The menu is hidden first and the action is queued at low priority, so it
                        // runs after this click handler returns.
                        menu.Hide();
                        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low,
                            () => action.Run());
                    };
                    menu.Items.Add(item);
                }
            };
            panel.Children.Add(new Button
            {
                Content = "任务操作", Flyout = menu,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            });
            return;
        }

        var paths = entry.Outputs;
        // 云端结果只保留已就绪、且本地尚无对应文件的产物。
        var completeRemoteOutputs = entry.Cloud?.Assets
            .Where(a => HistoryEntry.IsOutput(a) && a.Status == "ready"
                && !HistoryResultFiles.MatchesLocal(entry.Local?.Record, a)
                && (!_saved.TryGetValue(FileKey(entry.Id, a.Id), out var saved)
                    || !File.Exists(saved)))
            .ToList() ?? [];
        // Cloud tiles are dropped when local shots reach the expected count and are not fewer than
        // the remote outputs: an image target of 4 with 4 shots and 3 remote clears them, while 3
        // shots keeps them; video and non-image entries expect 1.
        var local = entry.Local;
        if (local is not null)
        {
            var expectedShots = entry.IsImage
                ? Math.Max(1, local.ImageShotTarget) : 1;
            if (entry.ShotOutputCount >= expectedShots
                && entry.ShotOutputCount >= entry.RemoteOutputCount)
                completeRemoteOutputs.Clear();
        }
        // The signature also feeds the set of visible cloud ids, so saving an asset locally
        // changes it and forces a rebuild.
        var resultSignature = JsonSerializer.Serialize(new
        {
            entry.Key, entry.Status, Outputs = paths,
            Remote = completeRemoteOutputs.Select(item => item.Id)
        });
        // An unseen panel yields null here and never matches, so its first render always builds
        // the tiles.
        if (_inlineResultKeys.GetValueOrDefault(panel) == resultSignature) return;
        _inlineResultKeys[panel] = resultSignature;
        panel.Children.Clear();
        // Outputs past the visible count are not tiled; they are reached through the "+N" button
        // below.
        int visibleCount = HistoryInlinePreviews.VisibleCount(entry.IsVideo, paths.Count);
        for (int i = 0; i < visibleCount; i++)
        {
            string path = paths[i];
            // The loop index is copied so each tile's handlers open their own result.
            int resultIndex = i;
            // 预览未就绪时先放可见占位文字，再叠加缩略图。
            var shotImage = new Image { Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
            AttachLocalPreview(path, entry.IsVideo, shotImage, entry,
                _coverGate);
            var tile = new Grid { Width = 76, Height = 104 };
            // The placeholder is added only if the preview left Source empty right after
            // attaching, and it sits beneath the image because the image is added later.
            if (shotImage.Source is null)
            {
                var placeholder = Label(entry.IsVideo ? "视频" : "双击查看", 12);
                placeholder.HorizontalAlignment = HorizontalAlignment.Center;
                placeholder.VerticalAlignment = VerticalAlignment.Bottom;
                placeholder.Opacity = .6;
                tile.Children.Add(placeholder);
            }
            tile.Children.Add(shotImage);
            if (IsLookCard(entry, path))
            {
                var badge = new Border
                {
                    Background = new SolidColorBrush(Windows.UI.Color.FromArgb(190, 24, 24, 32)),
                    CornerRadius = new CornerRadius(4), Padding = new Thickness(4, 2, 4, 2),
                    Margin = new Thickness(3, 3, 3, 3), HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Bottom, IsHitTestVisible = false,
                    Child = new TextBlock { Text = "look card", FontSize = 9,
                        Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 255, 255)) }
                };
                tile.Children.Add(badge);
            }
            if (entry.IsVideo)
            {
                // 视频叠加静态播放图标，不参与命中测试。
                var playBadge = new Border
                {
                    Width = 28, Height = 28, CornerRadius = new CornerRadius(14),
                    Background = new SolidColorBrush(Windows.UI.Color.FromArgb(150, 24, 24, 32)),
                    IsHitTestVisible = false,
                    Child = new FontIcon { Glyph = "\uE768", FontSize = 12 }
                };
                tile.Children.Add(playBadge);
            }
            var button = new Button
            {
                Content = tile, Padding = new Thickness(0), CornerRadius = new CornerRadius(6)
            };
            ToolTipService.SetToolTip(button, $"双击{(entry.IsImage ? "查看图片" : "播放视频")}\n{Path.GetFileName(path)}");
            // 双击打开结果；Enter/Space 保留为键盘可达交互。
            RegisterResultDoubleTap(button, () => OpenLocalResult(paths, resultIndex, entry.IsVideo));
            button.KeyDown += (_, args) =>
            {
                if (args.Key is VirtualKey.Enter or VirtualKey.Space)
                {
                    args.Handled = true;
                    OpenLocalResult(paths, resultIndex, entry.IsVideo);
                }
            };
            panel.Children.Add(button);
        }
        // The overflow button opens the viewer at the first hidden output: 7 paths with 4 visible
        // gives "+3" and start index 4.
        if (paths.Count > visibleCount)
        {
            var more = new Button
            {
                Content = $"+{paths.Count - visibleCount}", MinWidth = 52, Height = 104,
                Padding = new Thickness(6), HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            ToolTipService.SetToolTip(more, $"还有 {paths.Count - visibleCount} 个结果，点击查看");
            more.Click += (_, _) => OpenLocalResult(
                paths, visibleCount, entry.IsVideo);
            panel.Children.Add(more);
        }
        // At most three cloud results get tiles; double tap calls SaveAsset with false, and only
        // image assets try to load a remote thumbnail, so video tiles keep their label.
        foreach (var asset in completeRemoteOutputs.Take(3).ToList())
        {
            var image = new Image { Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
            var tile = new Grid { Width = 76, Height = 104 };
            tile.Children.Add(image);
            var label = Label(asset.Kind == "video" ? "云端视频" : "云端图片", 12);
            label.HorizontalAlignment = HorizontalAlignment.Center;
            label.VerticalAlignment = VerticalAlignment.Center;
            tile.Children.Add(label);
            var button = new Button
            {
                Content = tile, Padding = new Thickness(0), CornerRadius = new CornerRadius(6)
            };
            ToolTipService.SetToolTip(button, "双击预览云端结果");
            RegisterResultDoubleTap(button, async () => await SaveAsset(entry, asset, false));
            panel.Children.Add(button);
            if (asset.Kind == "image")
                LoadRemoteImage(asset, image, label);
        }
        // Reached when no local or cloud tile was added; a finished task also gets the "查询已有结果"
        // action when BuildTaskActions offers it.
        if (panel.Children.Count == 0)
        {
            var text = Label(entry.ResultHint, 12);
            text.Opacity = .6; text.VerticalAlignment = VerticalAlignment.Center;
            panel.Children.Add(text);
            if (entry.Status == "已完成")
            {
                var queryAction = BuildTaskActions(entry).FirstOrDefault(
                    action => action.Text == "查询已有结果");
                if (queryAction is not null)
                    panel.Children.Add(Action(
                        queryAction.Text, () => queryAction.Run(), true));
            }
        }
    }

    /// <summary>
    /// The handler is registered with handledEventsToo so it still fires if an inner element has
    /// already marked the double tap handled.
    /// </summary>
    static void RegisterResultDoubleTap(UIElement tile, Action open)
    {
        tile.IsDoubleTapEnabled = true;
        tile.AddHandler(UIElement.DoubleTappedEvent, new DoubleTappedEventHandler((_, args) =>
        {
            args.Handled = true;
            open();
        }), handledEventsToo: true);
    }

    void OpenLocalResult(
        IReadOnlyList<string> paths, int index,
        bool video)
    {
        // An index outside the list gives null and returns early, as does a blank path.
        var path = paths.ElementAtOrDefault(index);
        if (string.IsNullOrWhiteSpace(path)) return;
        if (TryOpenLivePhoto(path)) return;
        if (video) { Launch(path); return; }

        // 图片浏览只包含已存在的图片文件；找不到当前项时按原索引就近定位。
        var images = paths.Where(item => File.Exists(item)
            && Controls.ImageViewer.IsImagePath(item)).ToList();
        // With at most one existing image, the chosen path is launched directly, not shown in the
        // viewer.
        if (images.Count <= 1) { Launch(path); return; }
        // The match ignores case; if the path is not among existing images, the original index is
        // clamped, so index 5 with 3 images starts at 2.
        int start = images.FindIndex(item => string.Equals(
            item, path, StringComparison.OrdinalIgnoreCase));
        Controls.ImageViewer.ShowAsync(
            XamlRoot, images, start >= 0 ? start
            : Math.Clamp(index, 0, images.Count - 1));
    }

    // 实况照片打开动态预览；其它文件仍走原有路径。
    bool TryOpenLivePhoto(string path)
    {
        if (!LivePhotoVideo.IsLivePhoto(path)) return false;
        Controls.LivePhotoPreviewDialog.ShowAsync(XamlRoot, path);
        return true;
    }

    // 任务行自适应：宽度不足时结果区移到第二行，并隐藏第 3 列文本。
    void OnHistoryRowSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Only rows with exactly eight columns are adjusted, and other senders are ignored.
        if (sender is not Grid row || row.ColumnDefinitions.Count != 8) return;
        // Below 980 pixels, column 2 takes the star width, column 3 shrinks to zero with its text
        // collapsed, and the results viewer moves to row 1, column 2, spanning five columns.
        bool compact = e.NewSize.Width < 980;
        row.ColumnDefinitions[2].Width = compact ? new GridLength(1, GridUnitType.Star)
            : new GridLength(190);
        row.ColumnDefinitions[3].Width = compact ? new GridLength(0)
            : new GridLength(1, GridUnitType.Star);
        foreach (var text in row.Children.OfType<TextBlock>().Where(child => Grid.GetColumn(child) == 3))
            text.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
        foreach (var results in row.Children.OfType<ScrollViewer>().Where(child => child.Tag as string == "results"))
        {
            Grid.SetRow(results, compact ? 1 : 0);
            Grid.SetColumn(results, compact ? 2 : 3);
            Grid.SetColumnSpan(results, compact ? 5 : 1);
        }
    }

    // 进度不触发页重建，只就地更新进度控件。
    void UpdateDetailProgress()
    {
        // Does nothing without a selected local task; each control is updated only if it currently
        // exists.
        var local = _selected?.Local;
        if (local is null) return;
        if (_detailProgress is not null)
        {
            _detailProgress.Value = local.Progress;
            _detailProgress.IsIndeterminate = local.IsIndeterminate;
        }
        if (_detailStage is not null) _detailStage.Text = _selected!.ProgressText;
    }

    /// <summary>
    /// True only when the record's ClientShoot stamp hides private inputs, has a public style
    /// preview path or references a public photo style, and the settings show no admin sign-in.
    /// </summary>
    static bool HidesPublicStyleCloudInputs(HistoryEntry entry)
    {
        var record = entry.Local?.Record;
        var stamp = record?.ClientShoot;
        if (stamp is null) return false;
        if (!stamp.HidePrivateStyleInputs
            && string.IsNullOrWhiteSpace(stamp.PublicStylePreviewPath)
            && record?.PhotoStyleReference?.IsPublic != true)
            return false;
        return !CloudAdmin.IsSignedInAsAdmin(Services.Settings);
    }
}
