/*
 * Builds and shows a modal dialog for picking a style's reference photos and extracting clean
 * backgrounds from them. The style is loaded once, preferring the updated copy held by
 * `_backgroundJob` when it is for the same style. The loaded data is kept in closure state that
 * every local render function reads: `current`, the `extracted` photo-ID set, `selectedIds` and
 * `primaryId`. Thumbnail clicks edit the selection, the extract button submits the selected
 * unextracted IDs, and `RefreshAsync` then reloads and re-renders everything. While the dialog is
 * open, `BackgroundJobChanged` also triggers a full re-render, and the handler is removed when the
 * dialog closes.
 */
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage
{
    /// <summary>Opens background management for the given style.</summary>
    private async Task OpenBackgroundsManagerAsync(StyleLibraryStyle style)
    {
        // The method returns at once if a dialog is already open, the page is busy or there is no
        // client. The pattern also copies `_client` into a local, so every later call uses that
        // one reference.
        if (_dialogOpen || _busy || _client is not { } client) return;
        // This is set before the first await, so a second call made while the style is still
        // loading stops at the guard; `finally` clears it.
        _dialogOpen = true;
        // Linked to the page lifetime, so page teardown cancels the loads made here. It is
        // disposed only after `ShowAsync` returns, so refreshes started from inside the dialog
        // keep a live token until it closes.
        using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        try
        {
            // `CheckSession` runs again after each awaited load in this method, so the check is
            // repeated once the data has arrived.
            CheckSession();
            StyleLibraryStyle current;
            // Reuses the job's updated copy and skips a network fetch, but only when it belongs to
            // this same style.
            if (_backgroundJob?.Updated is { } updated && updated.StyleId == style.StyleId)
            {
                current = updated;
            }
            else
            {
                current = await client.GetAsync(style.StyleId, lifetime.Token);
                CheckSession();
            }

            // IDs of photos that already have a background, compared ordinally; a null
            // `Backgrounds` list counts as empty.
            var extracted = new HashSet<string>((current.Backgrounds ?? Array.Empty<StyleBackground>()).Select(background => background.PhotoId), StringComparer.Ordinal);
            var selectedIds = new HashSet<string>(StringComparer.Ordinal);
            // Picks the first photo that has no background yet, otherwise the first photo of all.
            // For example, with photos A, B, C where A is extracted, B becomes primary and the
            // only selected ID. It is null when the style has no photos.
            var primary = current.Photos.FirstOrDefault(photo => !extracted.Contains(photo.PhotoId)) ?? current.Photos.FirstOrDefault();
            if (primary is not null) selectedIds.Add(primary.PhotoId);
            string? primaryId = primary?.PhotoId;
            bool confirmArmed = false;
            bool preparing = false;
            int sourceVersion = 0;

            var intro = Text("从风格参考照片抽出干净背景。每张 50 分；可多选一次抽取多张（最多 20 张），已抽取过的照片不会重复提交。", 13);
            intro.Foreground = (Brush)Application.Current.Resources["TextSecondaryOnGlassBrush"];
            var sourceTitle = Text("选择来源照片", 13);
            sourceTitle.FontWeight = FontWeights.SemiBold;
            var sourceStrip = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            // The fixed height and horizontal-only scrolling keep the thumbnails in a single row.
            var sourceScroll = new ScrollViewer { Content = sourceStrip, Height = 96, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, HorizontalScrollMode = ScrollMode.Enabled, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled };
            var sourcePreview = new Microsoft.UI.Xaml.Controls.Image { Width = 180, Height = 240, Stretch = Stretch.Uniform };
            var sourcePreviewHost = new Border { Child = sourcePreview, Width = 188, Height = 248, Padding = new Thickness(4), CornerRadius = new CornerRadius(10), Background = (Brush)Application.Current.Resources["SurfaceInsetBrush"], BorderBrush = (Brush)Application.Current.Resources["StrokeGlassBrush"], BorderThickness = new Thickness(1), HorizontalAlignment = HorizontalAlignment.Left };
            var sourceCaption = Text("", 12);
            // `UpdateSelectionCaption` recomputes this label and the enabled state from the
            // selection count.
            var extractButton = new Button { Content = "抽取背景 · 50 分", MinHeight = 36, Style = (Style)Application.Current.Resources["PrimaryActionButtonStyle"] };
            var progress = new ProgressBar { IsIndeterminate = true, Width = 180, Height = 4, Visibility = Visibility.Collapsed };
            var status = Text("", 12);
            var activeTitle = Text("当前背景", 13);
            activeTitle.FontWeight = FontWeights.SemiBold;
            var activeHost = new StackPanel { Spacing = 8 };
            var backgroundsTitle = Text("已抽取背景", 13);
            backgroundsTitle.FontWeight = FontWeights.SemiBold;
            var backgroundsHost = new StackPanel { Spacing = 10 };
            var extractWithPreview = new StackPanel { Spacing = 6 };
            var extractActionRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, VerticalAlignment = VerticalAlignment.Center };
            extractActionRow.Children.Add(extractButton);
            extractActionRow.Children.Add(progress);
            extractWithPreview.Children.Add(extractActionRow);
            extractWithPreview.Children.Add(status);
            // The preview sits in the auto-width column 0, and the caption and explanation texts
            // fill the star column.
            var sourceRow = new Grid { ColumnSpacing = 14 };
            sourceRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            sourceRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var sourceControlsInner = new StackPanel { Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
            sourceControlsInner.Children.Add(sourceCaption);
            sourceControlsInner.Children.Add(Text("抽取会移除照片里的人物、商品、文字和道具，只保留环境、地面、天空、光线和机位。", 11));
            sourceControlsInner.Children.Add(Text("可多选；每张 50 分，提交前会显示总价。", 11));
            Grid.SetColumn(sourceControlsInner, 1);
            sourceRow.Children.Add(sourcePreviewHost);
            sourceRow.Children.Add(sourceControlsInner);

            // Starts collapsed; `RenderExtractionBatch` empties it on every render.
            var batchHost = new StackPanel { Spacing = 6, Visibility = Visibility.Collapsed };

            var panel = new StackPanel { Spacing = 16, MinWidth = 360, MaxWidth = 820 };
            panel.Children.Add(intro);
            panel.Children.Add(sourceTitle);
            panel.Children.Add(sourceScroll);
            panel.Children.Add(sourceRow);
            panel.Children.Add(extractWithPreview);
            panel.Children.Add(batchHost);
            panel.Children.Add(new Rectangle { Height = 1, Fill = (Brush)Application.Current.Resources["StrokeGlassBrush"] });
            panel.Children.Add(activeTitle);
            panel.Children.Add(activeHost);
            panel.Children.Add(new Rectangle { Height = 1, Fill = (Brush)Application.Current.Resources["StrokeGlassBrush"] });
            panel.Children.Add(backgroundsTitle);
            panel.Children.Add(backgroundsHost);

            // The returned task is discarded, so the click handler returns at once while
            // extraction continues.
            extractButton.Click += (_, _) => _ = ExtractAsync();
            // Local functions are usable before their declaration, so the handler can be attached
            // here. It is detached in the dialog's `Closed` handler.
            BackgroundJobChanged += OnBackgroundJobChanged;

            // Rebuilds every section from the current closure state. It is also called once just
            // before the dialog is shown, to fill it initially.
            void OnBackgroundJobChanged()
            {
                RenderSource();
                UpdateSelectionCaption();
                RenderActiveBackground();
                RenderExtractionBatch();
                RenderBackgrounds();
            }

            void SetSourcePreview(StyleLibraryPhoto? photo)
            {
                // Only the `Source` of the created image is reused. If creation yields no `Image`,
                // the preview is cleared.
                sourcePreview.Source = photo is null ? null : (DataUrlImage.Create(photo.ImageDataUrl, 180, 240) as Microsoft.UI.Xaml.Controls.Image)?.Source;
            }

            // Reloads the style and then rebuilds the extracted set and the selection from
            // scratch. `selectLatest` moves the preview to the newest background's photo.
            async Task RefreshAsync(bool selectLatest = false)
            {
                // Uses the same preference for the job's updated copy as the initial load does.
                var live = _backgroundJob?.Updated is { } updatedStyle && updatedStyle.StyleId == style.StyleId
                    ? updatedStyle
                    : await client.GetAsync(style.StyleId, lifetime.Token);
                CheckSession();
                current = live;
                extracted = new HashSet<string>((current.Backgrounds ?? Array.Empty<StyleBackground>()).Select(background => background.PhotoId), StringComparer.Ordinal);
                selectedIds = new HashSet<string>(StringComparer.Ordinal);
                // In this branch `selectedIds` stays empty. With n = 0, `UpdateSelectionCaption`
                // disables the extract button until a thumbnail is clicked.
                if (selectLatest && current.Backgrounds is { Count: > 0 } backgrounds)
                {
                    primaryId = backgrounds[^1].PhotoId;
                    SetSourcePreview(current.Photos.FirstOrDefault(photo => photo.PhotoId == primaryId));
                }
                else if (primaryId is not null && !extracted.Contains(primaryId)) selectedIds.Add(primaryId);
                else
                {
                    // Otherwise the code falls back to the first unextracted photo. If none is
                    // left, nothing is selected and `primaryId` keeps its old value.
                    var firstUnextracted = current.Photos.FirstOrDefault(photo => !extracted.Contains(photo.PhotoId));
                    if (firstUnextracted is not null)
                    {
                        primaryId = firstUnextracted.PhotoId;
                        selectedIds.Add(firstUnextracted.PhotoId);
                    }
                }
                // Any armed confirmation is dropped after a reload.
                confirmArmed = false;
                RenderSource();
                UpdateSelectionCaption();
                RenderActiveBackground();
                RenderExtractionBatch();
                RenderBackgrounds();
            }

            void RenderSource()
            {
                sourceStrip.Children.Clear();
                // Extracted photos are never shown in the strip, so they cannot be picked here.
                var available = current.Photos.Where(photo => !extracted.Contains(photo.PhotoId)).ToArray();
                if (available.Length == 0)
                {
                    sourceStrip.Children.Add(Text("这个风格下的所有照片都已被抽取 — 无需重复提交。", 12));
                    return;
                }
                foreach (var photo in available)
                {
                    bool selected = selectedIds.Contains(photo.PhotoId);
                    // The thumbnail is preferred, with a fallback to the full image when the
                    // thumbnail string is null or empty.
                    string thumb = string.IsNullOrEmpty(photo.ThumbnailDataUrl) ? photo.ImageDataUrl : photo.ThumbnailDataUrl;
                    var image = DataUrlImage.Create(thumb, 72, 96);
                    // A selected photo gets the brand brush and a 2px border, an unselected one a
                    // 1px stroke. A glyph icon replaces the image when `Create` returns null.
                    var frame = new Border { Child = new Viewbox { Child = image ?? (UIElement)new FontIcon { Glyph = "\xE8B9" }, Stretch = Stretch.Uniform }, Width = 80, Height = 104, CornerRadius = new CornerRadius(8), Background = (Brush)Application.Current.Resources["SurfaceInsetBrush"], BorderBrush = selected ? (Brush)Application.Current.Resources["BrandPrimaryBrush"] : (Brush)Application.Current.Resources["StrokeGlassBrush"], BorderThickness = new Thickness(selected ? 2 : 1), HorizontalAlignment = HorizontalAlignment.Center };
                    var borderThickness = new Thickness(1);
                    var borderBrush = new SolidColorBrush(ColorHelper.FromArgb(0, 0, 0, 0));
                    // The button's own background and border are fully transparent, so only the
                    // frame's border shows the selection.
                    var button = new Button { Content = frame, Padding = new Thickness(0), Margin = new Thickness(0, 4, 0, 12), Background = new SolidColorBrush(ColorHelper.FromArgb(0, 0, 0, 0)), BorderBrush = borderBrush, BorderThickness = borderThickness, MinWidth = 0, MinHeight = 0 };
                    button.Click += (_, _) =>
                    {
                        CheckSession();
                        if (selectedIds.Contains(photo.PhotoId))
                        {
                            // Deselecting the last remaining photo is ignored, so a click never
                            // empties the selection.
                            if (selectedIds.Count == 1) return;
                            selectedIds.Remove(photo.PhotoId);
                            // `FirstOrDefault` on a `HashSet` has no defined order, so any
                            // remaining ID may become primary.
                            if (primaryId == photo.PhotoId) primaryId = selectedIds.FirstOrDefault();
                        }
                        else
                        {
                            // Enforces the limit of 20: a click that would add a 21st photo does
                            // nothing.
                            if (selectedIds.Count >= 20) return;
                            selectedIds.Add(photo.PhotoId);
                            // The primary is only set when there is none yet.
                            primaryId ??= photo.PhotoId;
                        }
                        UpdateSelectionCaption();
                        SetSourcePreview(photo);
                        // The whole strip is rebuilt to update the borders. The clicked photo is
                        // previewed even when it was just deselected.
                        RenderSource();
                    };
                    sourceStrip.Children.Add(button);
                }
            }

            void UpdateSelectionCaption()
            {
                int n = selectedIds.Count;
                // Worked example: n = 3 gives "3 张 · 共 150 分" and a "150 分" button. n = 20 adds
                // the at-limit note. Any n of 0 or 1 shows the single-photo text.
                bool over = n > 20;
                string sel = n <= 1 ? "将抽取 1 张" : $"将抽取 {n} 张 · 共 {n * 50} 分";
                sourceCaption.Text = over ? $"{sel}（已超过 20 张上限）" : (n >= 20 ? sel + "（已达上限）" : sel);
                extractButton.Content = n <= 1 ? "抽取背景 · 50 分" : $"抽取背景 · {n * 50} 分";
                // Enabled only while the page is not busy and 1 to 20 photos are selected.
                extractButton.IsEnabled = !_busy && n > 0 && n <= 20;
            }

            async Task ExtractAsync()
            {
                CheckSession();
                // Selected IDs that became extracted since they were picked are dropped, so they
                // are not submitted again.
                var ids = selectedIds.Where(id => !extracted.Contains(id)).ToArray();
                if (ids.Length == 0)
                {
                    UpdateSelectionCaption();
                    return;
                }

                // `ApplySelectedBackgrounds` runs on the thread pool with `confirmed: true`. The
                // reload waits until it completes.
                await Task.Run(async () => await ApplySelectedBackgrounds(null, "", ids, confirmed: true));
                await RefreshAsync();
            }

            void RenderActiveBackground()
            {
                activeHost.Children.Clear();
                // The current background is the last entry of `Backgrounds`.
                var background = current.Backgrounds?.LastOrDefault();
                if (background is null)
                {
                    activeHost.Children.Add(Text("暂无已抽取背景。", 12));
                    return;
                }
                // Passes a copy of the outer `style` parameter with an empty `Backgrounds`
                // collection. The card's action attaches the background and then reloads.
                activeHost.Children.Add(BackgroundCard(style with { Backgrounds = new System.Collections.ObjectModel.ObservableCollection<StyleBackground>() }, background, true, async () => { await AttachBackgroundAsync(style, background); await RefreshAsync(); }));
            }

            void RenderExtractionBatch()
            {
                batchHost.Children.Clear();
            }

            void RenderBackgrounds()
            {
                backgroundsHost.Children.Clear();
                // The job summary appears only while a running job belongs to this style.
                if (_backgroundJob?.StyleId == current.StyleId && _backgroundJob.Running)
                {
                    var jobSummary = Text($"已提交 {_backgroundJob.Items.Count} 个扩图任务，完成后会直接加入下方背景。完成数量：{_backgroundJob.SuccessCount}。", 11);
                    jobSummary.Foreground = (Brush)Application.Current.Resources["JadeBrush"];
                    backgroundsHost.Children.Add(jobSummary);
                }
                // A copy with its own `ObservableCollection`, so the cards receive a collection
                // separate from `current.Backgrounds`.
                var style = current with { Backgrounds = new System.Collections.ObjectModel.ObservableCollection<StyleBackground>(current.Backgrounds ?? Array.Empty<StyleBackground>()) };
                if ((style.Backgrounds ?? Array.Empty<StyleBackground>()).Count == 0)
                {
                    backgroundsHost.Children.Add(Text("暂无已抽取背景。", 12));
                    return;
                }
                // "grid" lays cards out four per row; any other mode lists full cards one below
                // another.
                if (_backgroundViewMode == "grid")
                {
                    const int cols = 4;
                    // For example, with 6 backgrounds, rows start at 0 and 4. The second row fills
                    // columns 0–1, and its star columns keep those cards the same width as in the
                    // first row.
                    for (int start = 0; start < style.Backgrounds!.Count; start += cols)
                    {
                        var row = new Grid { ColumnSpacing = 10 };
                        for (int c = 0; c < cols; c++) row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        for (int c = 0; c < cols && start + c < style.Backgrounds.Count; c++)
                        {
                            var bg = style.Backgrounds[start + c];
                            // A card is marked current when its `PhotoId` matches the last
                            // background.
                            var isCurrent = current.Backgrounds?.LastOrDefault()?.PhotoId == bg.PhotoId;
                            var gridCard = GridBackgroundCard(style, bg, isCurrent, async () => { await AttachBackgroundAsync(style, bg); await RefreshAsync(); });
                            Grid.SetColumn(gridCard, c);
                            row.Children.Add(gridCard);
                        }
                        backgroundsHost.Children.Add(row);
                    }
                }
                else
                {
                    foreach (var bg in style.Backgrounds!)
                    {
                        backgroundsHost.Children.Add(
                            BackgroundCard(
                                style,
                                bg,
                                current.Backgrounds?.LastOrDefault()?.PhotoId == bg.PhotoId,
                                async () =>
                                {
                                    await AttachBackgroundAsync(style, bg);
                                    await RefreshAsync();
                                }));
                    }
                }
            }

            // Infinite max height and zero min width let the panel's own width bounds and the
            // `Scroll` wrapper set the size, up to 960 wide.
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                RequestedTheme = ElementTheme.Dark,
                Title = "背景管理",
                Content = Scroll(panel),
                CloseButtonText = "关闭",
                DefaultButton = ContentDialogButton.Close,
                Resources =
                {
                    ["ContentDialogMaxWidth"] = 960d,
                    ["ContentDialogMaxHeight"] = double.PositiveInfinity,
                    ["ContentDialogMinWidth"] = 0d,
                },
            };
            // Stops job updates from re-rendering controls of a dialog that is no longer shown.
            dialog.Closed += (_, _) => BackgroundJobChanged -= OnBackgroundJobChanged;
            OnBackgroundJobChanged();
            // Awaited until the dialog closes, so the linked token and `_dialogOpen` stay held for
            // the dialog's whole life.
            await dialog.ShowAsync();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Cancellation is ignored silently. Any other failure is shown in the page status and
            // written to the log.
            Status.Text = "打开背景管理失败：" + ex.Message;
            Services.Logger.Write("打开背景管理失败：" + ex);
        }
        finally
        {
            // Cleared on every exit path, including cancellation and load errors, so the dialog
            // can be opened again.
            _dialogOpen = false;
        }
    }
}
