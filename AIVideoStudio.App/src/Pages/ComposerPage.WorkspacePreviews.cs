using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SkiaSharp;
using System.ComponentModel;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private FrameworkElement WorkflowMaterialsPreview(
        MediaPlayerElement video,
        bool compact = false,
        bool enlarged = false)
    {
        TextBlock Label(string text) => new()
        {
            Text = text,
            TextWrapping = TextWrapping.Wrap
        };
        var media = new Grid
        {
            Name = "WorkflowMaterials",
            ColumnSpacing = 20,
            RowSpacing = 10,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        media.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(1, GridUnitType.Star)
        });
        media.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(1, GridUnitType.Star)
        });
        var imagePanel = new StackPanel { Spacing = 8 };
        var rightPanel = new StackPanel { Spacing = 8 };
        media.Children.Add(imagePanel);
        media.Children.Add(rightPanel);
        Grid.SetColumn(rightPanel, 1);
        imagePanel.Children.Add(Label("主窗口图片参考"));
        rightPanel.Children.Add(Label("主窗口视频参考"));

        var sources = new List<(string Path, string Type)>();
        sources.AddRange(ViewModel.AllImagePaths.Select((path, index) =>
            (path, $"穿搭 / 服装 {index + 1}")));
        sources.AddRange(ViewModel.ProductImagePaths.Select((path, index) =>
            (path, $"商品 {index + 1}")));
        if (ViewModel.AppearanceInputEnabled && ViewModel.AppearanceImage.IsValid &&
            ViewModel.AppearanceImage.Path is { } appearancePath)
            sources.Add((appearancePath, "指定人物"));
        // Sources whose file no longer exists on disk are dropped before the count, selection and
        // thumbnails are built, so every later 'sources.Count > 0' check refers to existing files.
        sources = sources.Where(x => File.Exists(x.Path)).ToList();
        // When no files survive the existence filter, 'selected' is the default tuple with a null
        // Path, so SetPreview clears the image and the button is disabled.
        var selected = sources.FirstOrDefault();
        var large = new Image
        {
            Name = "WorkflowLargeImage",
            Height = enlarged ? 300 : compact ? 110 : 240,
            Stretch = Stretch.Uniform
        };
        // The large preview is filled with the first source unless both the probe flag and the
        // environment variable equal to "1" are set; in that case it starts empty and only a
        // thumbnail click fills it.
        if (!OriginalWorkflowProbeEnabled ||
            Environment.GetEnvironmentVariable("AIVIDEO_PREVIEW_FALLBACK_PROBE") != "1")
        {
            SetPreview(large, selected.Path);
        }
        var largeButton = new Button
        {
            Content = large,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(4),
            IsEnabled = sources.Count > 0
        };
        ToolTipService.SetToolTip(largeButton, "双击查看大图，可拖动和滚轮缩放");
        AutomationProperties.SetName(largeButton, "双击放大当前参考图片");
        // Handled events are included so the double-tap still arrives after the Button has
        // consumed the pointer input.
        largeButton.AddHandler(UIElement.DoubleTappedEvent, new DoubleTappedEventHandler((_, e) =>
            ZoomWorkspaceImage(selected.Path, e)), true);
        imagePanel.Children.Add(largeButton);
        var loading = Label(sources.Count > 0 ? "正在加载图片…" : "");
        imagePanel.Children.Add(loading);
        large.RegisterPropertyChangedCallback(Image.SourceProperty, (_, _) =>
            loading.Text = large.Source == null ? "正在加载图片…" : "");
        var selectedLabel = Label(sources.Count > 0 ? selected.Type : "请回主窗口选择图片");
        imagePanel.Children.Add(selectedLabel);
        var thumbs = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        imagePanel.Children.Add(new ScrollViewer
        {
            Content = thumbs,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
            MaxHeight = enlarged ? 108 : 80
        });
        foreach (var source in sources)
        {
            var thumb = new Image
            {
                Width = enlarged ? 72 : 54,
                Height = enlarged ? 88 : 64,
                Stretch = Stretch.UniformToFill
            };
            // Every thumbnail shares the one loading label, so whichever image last reports a
            // source change decides its text.
            thumb.RegisterPropertyChangedCallback(Image.SourceProperty,
                (_, _) => loading.Text = thumb.Source == null ? "正在加载图片…" : "");
            AsyncImage.SetMaxEdge(thumb, 160);
            AsyncImage.SetPath(thumb, source.Path);
            var button = new Button
            {
                Content = thumb,
                Padding = new Thickness(3)
            };
            ToolTipService.SetToolTip(button, $"{source.Type} · {Path.GetFileName(source.Path)}");
            AutomationProperties.SetName(button, $"预览{source.Type}");
            button.Click += (_, _) =>
            {
                // The captured 'selected' is reassigned here so the large-image double-tap handler
                // zooms whichever thumbnail was chosen last, not the first source.
                selected = source;
                ShowCandidatePreview(large, thumb, selectedLabel, source);
                loading.Text = "正在加载图片…";
            };
            button.AddHandler(UIElement.DoubleTappedEvent, new DoubleTappedEventHandler((_, e) =>
                ZoomWorkspaceImage(source.Path, e)), true);
            thumbs.Children.Add(button);
        }
        video.Height = enlarged ? 340 : compact ? 180 : 284;
        rightPanel.Children.Add(video);
        var zoomButton = new Button
        {
            Content = "放大播放",
            IsEnabled = File.Exists(ViewModel.Video.Path),
            HorizontalAlignment = HorizontalAlignment.Right
        };
        zoomButton.Click += (_, _) => OpenWithShell(ViewModel.Video.Path);
        video.DoubleTapped += (_, _) => OpenWithShell(ViewModel.Video.Path);
        rightPanel.Children.Add(zoomButton);
        rightPanel.Children.Add(Label(File.Exists(ViewModel.Video.Path)
            ? "可在播放器中查看，或点击放大播放。"
            : "请回主窗口选择参考视频。"));
        if (enlarged)
        {
            media.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            media.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            video.Name = "WorkflowReferenceVideo";
            media.SizeChanged += (_, e) =>
            {
                Grid.SetRow(imagePanel, 0);
                Grid.SetColumn(imagePanel, 0);
                // Below 1120 px wide the grid stacks: images span both columns in row 0 and the
                // video panel moves to row 1; at 1120 or wider they sit side by side in row 0.
                // Both panels are reassigned on every resize so crossing the threshold either way
                // restores a consistent layout.
                Grid.SetColumnSpan(imagePanel, e.NewSize.Width < 1120 ? 2 : 1);
                Grid.SetRow(rightPanel, e.NewSize.Width < 1120 ? 1 : 0);
                Grid.SetColumn(rightPanel, e.NewSize.Width < 1120 ? 0 : 1);
                Grid.SetColumnSpan(rightPanel, e.NewSize.Width < 1120 ? 2 : 1);
            };
        }
        return media;
    }

    private Border LibraryCard(
        PhotoWhiteModelEntry entry,
        bool isChecked,
        Func<PhotoWhiteModelEntry, bool, bool> toggle,
        Action refresh,
        List<string> selected)
    {
        var thumb = new Image
        {
            Width = 72,
            Height = 96,
            Stretch = Stretch.UniformToFill
        };
        AsyncImage.SetMaxEdge(thumb, 320);
        AsyncImage.SetPath(thumb, entry.Path);
        var text = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(new TextBlock
        {
            Text = entry.Name,
            FontWeight = FontWeights.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxWidth = 240
        });
        text.Children.Add(new TextBlock
        {
            Text = entry.SourceLabel,
            Style = (Style)Application.Current.Resources["CaptionStyle"]
        });
        var check = new CheckBox
        {
            IsChecked = isChecked,
            MinWidth = 0,
            VerticalAlignment = VerticalAlignment.Center
        };
        AutomationProperties.SetName(check, $"选择 {entry.Name}");
        // Guards against re-entry: resetting IsChecked to false raises Unchecked, which must not
        // call toggle a second time for a selection that was refused.
        var syncing = false;
        check.Checked += (_, _) =>
        {
            if (syncing) return;
            // toggle returns false when the selection is refused; the box is then unchecked again
            // so it matches the actual selection.
            if (!toggle(entry, true))
            {
                syncing = true;
                check.IsChecked = false;
                syncing = false;
            }
        };
        check.Unchecked += (_, _) =>
        {
            if (syncing) return;
            toggle(entry, false);
        };
        var right = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center
        };
        right.Children.Add(check);
        if (entry.Kind == "user")
        {
            var delete = new Button
            {
                Content = "删除",
                Padding = new Thickness(8, 2, 8, 2),
                MinWidth = 48
            };
            AutomationProperties.SetName(delete, $"删除白模 {entry.Name}");
            var panel = new StackPanel { Spacing = 8, MaxWidth = 260 };
            panel.Children.Add(new TextBlock
            {
                Text = $"删除“{entry.Name}”？已经用于旧任务的白模副本不受影响。",
                TextWrapping = TextWrapping.Wrap
            });
            var ok = new Button
            {
                Content = "删除",
                HorizontalAlignment = HorizontalAlignment.Right
            };
            var flyout = new Flyout { Content = panel };
            ok.Click += (_, _) =>
            {
                PhotoWhiteModelStore.Delete(entry.Id);
                selected.Remove(entry.Id);
                // Each of the three fixed-action slots that still names the deleted entry is
                // cleared, compared case-insensitively, so none points at a removed model.
                foreach (var slot in new[]
                         {
                             1, 2, 3
                         })
                {
                    var action = slot switch
                    {
                        1 => ViewModel.ImageFixedAction1,
                        2 => ViewModel.ImageFixedAction2,
                        _ => ViewModel.ImageFixedAction3
                    };
                    if (string.Equals(action, entry.Id, StringComparison.OrdinalIgnoreCase))
                    {
                        ViewModel.ClearImageFixedAction(slot);
                    }
                }

                // Order matters: store, selection list and slots are updated before the library
                // state is refreshed and the list is rebuilt, so the rebuilt cards reflect the
                // deletion.
                flyout.Hide();
                ViewModel.RefreshActionLibraryState();
                refresh();
            };
            panel.Children.Add(ok);
            delete.Flyout = flyout;
            right.Children.Add(delete);
        }
        var grid = new Grid { ColumnSpacing = 12 };
        grid.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = GridLength.Auto
        });
        grid.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(1, GridUnitType.Star)
        });
        grid.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = GridLength.Auto
        });
        grid.Children.Add(thumb);
        Grid.SetColumn(text, 1);
        grid.Children.Add(text);
        Grid.SetColumn(right, 2);
        grid.Children.Add(right);
        return new Border
        {
            Padding = new Thickness(8),
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(1),
            BorderBrush = StrokeBrush(),
            Background = SurfaceBrush(),
            Child = grid
        };
    }


    private static Brush StrokeBrush()
    {
        // Theme brushes are preferred; when the resource is missing or isn't a Brush, a
        // semi-transparent white fallback keeps the card outline visible.
        return Application.Current.Resources.TryGetValue("CardStrokeColorDefaultBrush", out var brush) &&
               brush is Brush typed
            ? typed
            : new SolidColorBrush(Windows.UI.Color.FromArgb(0x28, 0xFF, 0xFF, 0xFF));
    }

    private static Brush SurfaceBrush()
    {
        return Application.Current.Resources.TryGetValue("LayerFillColorDefaultBrush", out var brush) &&
               brush is Brush typed
            ? typed
            : new SolidColorBrush(Windows.UI.Color.FromArgb(0x18, 0xFF, 0xFF, 0xFF));
    }

    private static Brush OpaqueSurfaceBrush()
    {
        // Unlike the other two brushes, this fallback is fully opaque (alpha 0xFF), so content
        // behind it never shows through.
        return Application.Current.Resources.TryGetValue("SurfaceSolidBrush", out var brush) &&
               brush is Brush typed
            ? typed
            : new SolidColorBrush(Windows.UI.Color.FromArgb(0xFF, 0x1E, 0x1E, 0x1E));
    }

    /// <summary>
    /// Counts how many of the two photo previews currently show an image, from 0 to 2.
    /// </summary>
    internal int LoadedPreviewCount => new[]
    {
        PhotoClothingPreview, PhotoReferencePreview
    }.Count(image => image.Source != null);

    private void OnOpenImageFile(object sender, DoubleTappedRoutedEventArgs e)
    {
        ZoomWorkspaceImage((sender as FrameworkElement)?.Tag as string, e);
    }

    private void OnZoomVideoSource(object sender, DoubleTappedRoutedEventArgs e)
    {
        ZoomWorkspaceImage(ViewModel.VideoSourcePreviewPath, e);
    }

    private void OnZoomVideoIdentity(object sender, DoubleTappedRoutedEventArgs e)
    {
        ZoomWorkspaceImage(ViewModel.VideoIdentityPreviewPath, e);
    }

    private void OnZoomPhotoIdentity(object sender, DoubleTappedRoutedEventArgs e)
    {
        ZoomWorkspaceImage(ViewModel.ImageIdentityPreviewPath, e);
    }

    private void OnZoomPhotoClothing(object sender, DoubleTappedRoutedEventArgs e)
    {
        ZoomWorkspaceImage(_photoClothingPath, e);
    }

    private void OnZoomPhotoReference(object sender, DoubleTappedRoutedEventArgs e)
    {
        ZoomWorkspaceImage(_photoReferencePreviewPath, e);
    }

#if false // second copy: each style background tile (Connect 81) opens its own image through OnZoomStyleBackgroundTile
    private void OnZoomStyleBackground(object sender, RoutedEventArgs e)
    {
        var path = ViewModel.PhotoStyleBackgroundPath;
        if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
            OpenWithShell(path);
    }
#endif

    private void OnZoomStyleBackgroundTile(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string path } && !string.IsNullOrWhiteSpace(path) &&
            File.Exists(path))
            OpenWithShell(path);
    }

    /// <summary>
    /// Marks the double-tap handled so parent elements don't also react to it, then opens the path
    /// with the shell.
    /// </summary>
    private void ZoomWorkspaceImage(string? path, DoubleTappedRoutedEventArgs e)
    {
        e.Handled = true;
        OpenWithShell(path);
    }

    /// <summary>
    /// Coalesces bursts of size and property changes into a single resize pass on the dispatcher.
    /// The flag is reset inside the callback, and also when enqueueing fails, so a later request is
    /// never blocked for good.
    /// </summary>
    private void QueueWorkspaceResize()
    {
        if (_resizeQueued) return;
        _resizeQueued = true;
        if (!DispatcherQueue.TryEnqueue(() =>
            {
                _resizeQueued = false;
                // The page may have unloaded between queuing and running, so the resize runs only
                // while it is still loaded.
                if (IsLoaded) ResizeWorkspacePreviews();
            }))
        {
            _resizeQueued = false;
        }
    }

    private void OnWorkspacePanelSizeChanged(object sender, SizeChangedEventArgs e)
    {
        QueueWorkspaceResize();
    }

    /// <summary>
    /// Keeps the current clothing and reference choices when they are still available, otherwise
    /// falls back to the first item, or to null when the list is empty; the remove buttons are
    /// hidden whenever nothing is selected.
    /// </summary>
    private void RefreshPhotoGallery()
    {
        var images = ViewModel.AllImagePaths;
        if (_photoClothingPath == null || !images.Contains(_photoClothingPath))
            _photoClothingPath = images.FirstOrDefault();
        var references = ViewModel.StyleReferenceImages.ToArray();
        var selected = references.FirstOrDefault(i => i.Path == _photoReferencePath) ??
                       references.FirstOrDefault();
        _photoReferencePath = selected?.Path;
        _photoReferencePreviewPath = selected?.PreviewPath;
        SetPreview(PhotoClothingPreview, _photoClothingPath);
        SetPreview(PhotoReferencePreview, _photoReferencePreviewPath);
        PhotoClothingRemove.Visibility = _photoClothingPath == null ? Visibility.Collapsed : Visibility.Visible;
        PhotoReferenceRemove.Visibility = _photoReferencePath == null ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// A null path clears the image and its Tag. A path that matches the Tag case-insensitively
    /// while an image is already shown is skipped, to avoid reloading the same file; otherwise the
    /// file is loaded with its longest edge capped at 1200.
    /// </summary>
    private static void SetPreview(Image preview, string? path)
    {
        if (path == null)
        {
            AsyncImage.SetPath(preview, null);
            preview.Tag = null;
            return;
        }
        if (preview.Source != null &&
            string.Equals(preview.Tag as string, path, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }
        AsyncImage.SetMaxEdge(preview, 1200);
        AsyncImage.SetPath(preview, path);
        preview.Tag = path;
    }

    private void OnWorkspaceMaterialsChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only changes that affect which images are available rebuild the gallery. The wider set
        // below only affects layout, so it just queues a resize.
        if (e.PropertyName is nameof(ViewModel.AllImagePaths)
            or nameof(ViewModel.VideoSources)
            or nameof(ViewModel.HasStyleReferenceImages)
            or nameof(ViewModel.IsImageMode))
        {
            RefreshPhotoGallery();
        }
        if (e.PropertyName is nameof(ViewModel.VideoPresentationIndex)
            or nameof(ViewModel.ImageIdentityModeIndex)
            or nameof(ViewModel.VideoUsesSpecifiedModel)
            or nameof(ViewModel.PhotoCaptureModeIndex)
            or nameof(ViewModel.ProductImageCountText)
            or nameof(ViewModel.VideoSources)
            or nameof(ViewModel.IsVideoGroup)
            or nameof(ViewModel.AllImagePaths)
            or nameof(ViewModel.IsVideoCollection)
            or nameof(ViewModel.IsOriginalMode)
            or nameof(ViewModel.IsSelfDirectedVideo))
        {
            QueueWorkspaceResize();
        }
    }

    private void OnSelectPhotoClothing(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: ExtraImageSlot { HasFile: true } slot })
        {
            _photoClothingPath = slot.Path;
            RefreshPhotoGallery();
        }
    }

    private void OnSelectPhotoReference(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: LocalImageItem { IsAddPlaceholder: false } item })
        {
            _photoReferencePath = item.Path;
            _photoReferencePreviewPath = item.PreviewPath;
            RefreshPhotoGallery();
        }
    }

    /// <summary>
    /// Only a tile that holds a file matching the current clothing path is removed. The primary
    /// image and extra slots are removed through different view-model calls.
    /// </summary>
    private void OnRemovePhotoClothing(object sender, RoutedEventArgs e)
    {
        var slot = ViewModel.ImageTiles.FirstOrDefault(i =>
            i.HasFile && i.Path == _photoClothingPath);
        if (slot == null) return;
        // The path is recorded before removal, while the slot still holds it.
        RememberRemovedImage(slot.Path);
        if (slot.IsPrimary)
            ViewModel.RemovePrimaryImage();
        else
            ViewModel.RemoveImageSlot(slot);
        RefreshPhotoGallery();
        ReportPhotoClothingRemoved(slot);
    }

    /// <summary>The status line after a clothing image was removed; Ctrl+Z (OnUndoRemove) brings the set back.</summary>
    private void ReportPhotoClothingRemoved(ExtraImageSlot slot) => App.ViewModel.StatusBar = slot.IsPrimary
        ? ViewModel.Image.HasFile ? "已移除这张，后面的图自动顶上了（Ctrl+Z 撤销）。" : "已移除模特图（Ctrl+Z 撤销）。"
        : "已移除一格。" + ViewModel.ImageCountText;
}
