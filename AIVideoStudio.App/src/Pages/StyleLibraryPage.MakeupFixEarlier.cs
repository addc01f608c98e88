/*
 * Builds and runs a modal dialog for fixing a style's makeup and hair. The user picks one of the
 * style's reference photos, asks the client to extract a palette from it, previews the source crop
 * and the board, views or exports the board, and edits a text description. The _dialogOpen and
 * _busy fields block re-entry. The local path variables (previewPath, cropPreviewPath,
 * boardPreviewPath, boardCropPath) and a per-photo cache carry the current images between the
 * nested handlers. A linked cancellation source stops thumbnail loading once the dialog closes,
 * and any exception ends up in the status bar and the log.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using AIVideoStudio.App.Platform;
using Windows.Foundation;
using Windows.Storage.Pickers;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Shared;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// Returns without showing anything if a dialog is already open, work is busy, or there is no
    /// client. Otherwise _dialogOpen stays true until the outer finally, which clears it together
    /// with _activeDialog whether the dialog closes normally or throws.
    /// </summary>
    private async Task FixMakeupAsync(StyleLibraryStyle style)
    {
        if (_dialogOpen || _busy) return;
        var myClient = _client;            // 整段生命周期只用捕获时的实例
        if (myClient is null) return;
        _dialogOpen = true;
        try
        {
            var ct = _lifetime.Token;
            // Warms up the face detector on a thread-pool thread without awaiting it. Any
            // exception is swallowed, so a failing detector never stops the dialog from opening.
            _ = Task.Run(() => { try { FaceDetector.Ensure(); } catch { } });

            // The saved makeup for this style, or null. It seeds the description, the initial
            // preview, the status text and the suggested export file name.
            var existing = StyleMakeupStore.Get(style.StyleId);
            string? previewPath = null, cropPreviewPath = null, sourcePreviewPath = null,
                boardPreviewPath = null;
            string? boardCropPath = null;
            // Extraction results for this dialog session, keyed by photo ID with ordinal
            // comparison. A photo not yet extracted has no entry, so GetValueOrDefault yields a
            // tuple whose four paths are all null.
            var photoCache = new Dictionary<string, (string BoardPath, string BoardCropPath, string SourcePath, string SourceCropPath)>(
                StringComparer.Ordinal);
            long selectionVersion = 0;

            var preview = new Image
            {
                Height = 340, MaxWidth = 310, Stretch = Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            // Starts collapsed and inactive. It shares a cell with the preview image.
            var previewBusy = new ProgressRing { Width = 32, Height = 32, IsActive = false, Visibility = Visibility.Collapsed,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
            };
            // A single-cell Grid stacks the ring over the image, so the centered ring sits on top
            // of the preview.
            var previewHost = new Grid { Height = 340, MaxWidth = 310 };
            previewHost.Children.Add(preview);
            previewHost.Children.Add(previewBusy);

            var description = new TextBox
            {
                Header = "妆发文字描述（英文，可选；会和色板一起锁进提示词）",
                PlaceholderText = "例如: Hair: long center-parted waves, dark brown. Makeup: brushed-up brows; taupe eyeshadow; rose-beige blush; muted rose satin lips",
                AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 92,
                Text = existing?.Description ?? ""
            };

            var previewCaption = new TextBlock
            {
                Text = "选择照片后在这里预览来源照片；抽取后切换为发送给模型的妆发色板。",
                FontSize = 12, TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = HorizontalAlignment.Center,
                Foreground = (Brush)Application.Current.Resources["TextTertiaryOnGlassBrush"]
            };
            var status = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap, FontSize = 12,
                Foreground = (Brush)Application.Current.Resources["TextSecondaryOnGlassBrush"]
            };

            var photoList = new ListView
            {
                Height = 440,
                SelectionMode = ListViewSelectionMode.Single,
                IsItemClickEnabled = true,
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };
            ScrollViewer.SetVerticalScrollBarVisibility(photoList, ScrollBarVisibility.Auto);

            // Pairs each row's Image with its photo, so LoadRowThumbnailsAsync can fill in the
            // thumbnails after the rows exist.
            var thumbnails = new List<(Image Img, StyleLibraryPhoto Saved)>();
            for (var i = 0; i < style.Photos.Count; i++)
            {
                var photo = style.Photos[i];
                // Example: the first photo with Summary " smoky eyes " gets the caption "照片 1 ·
                // smoky eyes"; a blank summary gives just "照片 1".
                var caption = string.IsNullOrWhiteSpace(photo.Summary) ? $"照片 {i + 1}" : $"照片 {i + 1} · {photo.Summary.Trim()}";
                var img = new Image { Width = 44, Height = 44, Stretch = Stretch.UniformToFill, HorizontalAlignment = HorizontalAlignment.Left };
                thumbnails.Add((img, photo));

                var row = new TextBlock { Text = caption, FontSize = 12, MaxWidth = 104, TextWrapping = TextWrapping.NoWrap, TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Center };
                var grid = new Grid { Height = 44, ColumnSpacing = 6 };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(44) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                Grid.SetColumn(img, 0); grid.Children.Add(img);
                Grid.SetColumn(row, 1); grid.Children.Add(row);
                // Tag carries the StyleLibraryPhoto; both selection handlers read the photo back
                // from it.
                photoList.Items.Add(new ListViewItem { Content = grid, Tag = photo, Height = 52, MinHeight = 0, Padding = new Thickness(4),
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    VerticalContentAlignment = VerticalAlignment.Center });
            }

            // Cancels when the page lifetime token cancels or when the finally below runs after
            // the dialog closes, whichever comes first.
            using var rowCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            try
            {
                // Not awaited, so thumbnails load while the dialog is shown.
                _ = LoadRowThumbnailsAsync(myClient, style.StyleId, thumbnails, rowCts.Token);

                var cropPath = (string?)null;
                string? selectedPhotoId = null;
                if (existing is not null)
                {
                    // 新数据：SourceCropPath 有就用裁图（发送给模型的妆发图）；否则回退原图（老数据）。
                    var sourceShown = !string.IsNullOrWhiteSpace(existing.SourceCropPath) && File.Exists(existing.SourceCropPath)
                        ? existing.SourceCropPath : existing.Path;
                    // If the path cannot form a Uri or decoding throws, the preview stays empty
                    // and previewPath stays null. The next two lines still set the crop and board
                    // paths, so export can use them.
                    try { preview.Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(sourceShown)) { DecodePixelWidth = 340 }; previewPath = sourceShown; } catch { }
                    cropPreviewPath = sourceShown;
                    boardPreviewPath = existing.Path;
                    previewCaption.Text = "已保存的头部裁图（本地）；模型收到色板+文字。";
                    status.Text = "当前已固定该风格的妆发；重新选图保存会替换。";
                    // Initial load and ApplySelection pass false; only a completed extraction
                    // passes true.
                    UpdateFixLabel(false);
                }
                else
                {
                    status.Text = "选一张能看清妆发和发型的风格参考图，提取脸部和发型证据作为该风格所有任务的妆发锚点。";
                }

                StyleLibraryPhoto? selectedPhoto = null;
                // Points all shared paths at the cached result for the chosen photo. For a photo
                // not extracted yet they all become null, and Render receives null paths.
                void ApplySelection(StyleLibraryPhoto? photo)
                {
                    if (photo is null) return;
                    selectedPhoto = photo;
                    selectedPhotoId = CropBoardButton.PhotoId(photo);
                    var cached = photoCache.GetValueOrDefault(selectedPhotoId);
                    previewPath = cached.SourcePath; cropPreviewPath = cached.SourceCropPath;
                    boardPreviewPath = cached.BoardPath; boardCropPath = cached.BoardCropPath;
                    preview.Source = null; preview.Source = CropBoardButton.Render(cached.SourceCropPath, cached.SourcePath, scale: 2.15f);
                    UpdateFixLabel(false);
                    previewCaption.Text = "该行照的来源照片预览；点「抽取妆发」用本张重算独立色板。";
                    status.Text = $"已选照片 {photoList.SelectedItems.Count + 1} → 抽取后刷新色板看效果。";
                }
                // Clearing SelectedItem right away means the list never holds a selection.
                // Clicking the same row again therefore still triggers a change. The clear raises
                // SelectionChanged again with no selected item, and the null check ignores that.
                photoList.SelectionChanged += (s, e) =>
                {
                    var justPicked = photoList.SelectedItem as ListViewItem;
                    if (justPicked is not null) { photoList.SelectedItem = null; ApplySelection(justPicked.Tag as StyleLibraryPhoto); }
                };
                // ItemClick also covers clicks that raise no selection change; it likewise clears
                // the selection before applying the clicked photo.
                photoList.ItemClick += (s, e) =>
                {
                    if (e.ClickedItem is ListViewItem item) { photoList.SelectedItem = null; ApplySelection(item.Tag as StyleLibraryPhoto); }
                };

                var extract = new Button
                {
                    Content = "抽取妆发", HorizontalAlignment = HorizontalAlignment.Stretch, Height = 42, MinHeight = 42, FontSize = 14, Padding = new Thickness(16, 8, 16, 8),
                    HorizontalContentAlignment = HorizontalAlignment.Center
                };
                // Copies selectedPhoto into a local first. If the user picks another row while the
                // extraction is awaited, the result is still cached under the photo it was
                // computed for.
                async void OnExtract(object s, RoutedEventArgs e)
                {
                    if (selectedPhoto is null) { status.Text = "请先从右侧照片列表里选一行。"; return; }
                    var photo = selectedPhoto;
                    BeginExtraction(async () =>
                    {
                        // The with expression builds a copy carrying the export BaseDir and leaves
                        // the selected photo unchanged. ConfigureAwait(true) resumes on the UI
                        // thread, which the following lines need because they touch XAML controls.
                        var res = await myClient.ExtractStyleMakeupAsync(style.StyleId, photo! with { BaseDir = DetailStoreService.Instance.ExportDirectory }).ConfigureAwait(true);
                        boardPreviewPath = res.BoardPath; previewPath = res.SourcePath; cropPreviewPath = res.SourceCropPath;
                        preview.Source = null;
                        var nextCache = CropBoardButton.Render(res.SourceCropPath, res.SourcePath);
                        preview.Source = nextCache;
                        boardCropPath = SaveChromaCompositeBoard(res.BoardCropPath, res.BoardPath);
                        // Cached under the photo ID, the same key ApplySelection reads with.
                        photoCache[CropBoardButton.PhotoId(photo)] = (res.BoardPath, boardCropPath, res.SourcePath, res.SourceCropPath);
                        UpdateFixLabel(true);
                        previewCaption.Text = "该行照的来源照片预览；点「抽取妆发」用本张重算独立色板。";
                        var match = Scorer.Match(res);
                        // Uses the returned description unless it is blank, then falls back to the
                        // saved description, then to an empty string. Example: blank result with
                        // saved text "Hair: bob" keeps "Hair: bob".
                        description.Text = string.IsNullOrWhiteSpace(res.Description) ? existing?.Description ?? "" : res.Description;
                        // Lists at most five key-color hex values for the primary palette; each
                        // candidate line below shows at most three.
                        var primaryLine = $"\uD83D\uDEA9 主色板（Scorer 默认）：{res.KeyColorLabel}（{res.Archetype}） · {string.Join(" · ", res.KeyColors.Take(5).Select(c => c.Hex))}";
                        var pinnedLine = string.IsNullOrEmpty(res.PinnedKeyColorLabel) ? "" :
                            $"\uD83D\uDD25 模型主动用了「{res.PinnedKeyColorLabel}」—— 生成时按所选候选直接拼妆";
                        // A null Candidates list is treated as empty. The join at the end of the
                        // status text then adds nothing after the heading line.
                        var others = (res.Candidates ?? new()).Select(c =>
                            $"   · 合籽色板《{c.KeyColorLabel}》（{c.Archetype}）：{string.Join(",", c.KeyColors.Take(3).Select(a => a.Hex))}");
                        // Picks between naming the matched label with its reason and saying the
                        // default palette is kept.
                        var selectionReason = match.HasSelection
                            ? $" 当前选版会在生成前固定「{match.Label}」；{match.Reason}"
                            : " 当前沿用默认色板。";
                        status.Text = $"{primaryLine}  {pinnedLine}  —  {res.SourceFaces} 张头部裁图已合籽色板。{selectionReason}\n" +
                            "可选候选（下面所有色板都已和主色板「合籽」融合 — 生成时每张真实头参都拿到两家色板）：\n  " + string.Join("\n  ", others);

                        // Assigns the same rendered image again after the status text has been
                        // built.
                        preview.Source = null; preview.Source = nextCache;
                    });
                }

                // Exports the selected photo's board to a fixed per-style file in the prompt asset
                // directory; for StyleId "abc" that is "abc_preview.png". The export runs as a
                // delegate inside ShowFullImageNearSenderAsync, and the call is not awaited.
                async void OnPreviewBoard(object s, RoutedEventArgs e)
                {
                    if (selectedPhoto is null) { status.Text = "请先从右侧照片列表里选一行。"; return; }
                    var photo = selectedPhoto;
                    _ = ImageComposer.ShowFullImageNearSenderAsync(s, XamlRoot,
                        () => myClient.ExportStyleBoardAsync(
                            style.StyleId, photo!,
                            Path.Combine(StyleBoardLimits.PromptAssetDirectory, $"{style.StyleId}_preview.png")));
                }

                // Exports from cropPreviewPath and boardPreviewPath, so the result reflects
                // whichever of the initial load, a row selection or an extraction set them last.
                // Everything runs inside try, so picker, render and write errors all appear in the
                // status text.
                async void OnExportBoard(object s, RoutedEventArgs e)
                {
                    try
                    {
                        var picker = new FileSavePicker { SuggestedFileName = StyleBoardLimits.ExportFileName(style.StyleId, existing?.HasMakeup == true) };
                        picker.FileTypeChoices.Add("PNG 图片", new List<string> { ".png" });
                        // Associates the picker with the main window, which a WinUI desktop app
                        // needs before it can show a file picker.
                        App.MainWindow.InitializeWithWindow(picker);
                        var file = await picker.PickSaveFileAsync();
                        // A cancelled picker returns null and nothing is written.
                        if (file is null) return;
                        // Runs after a file was picked. When no BitmapSource can be rendered, the
                        // status reports it and the chosen file is not opened.
                        if (CropBoardButton.RenderComposite(cropPreviewPath, boardPreviewPath, scale: 2.8f) is not BitmapSource exportBoard)
                        { status.Text = "没有可导出的色板合成图。"; return; }
                        using (var destination = await file.OpenStreamForWriteAsync())
                            await CropBoardButton.Write(exportBoard, destination);
                        status.Text = $"已导出色板合成图（与「查看色板（全屏）」一致）：{file.Path}";
                    }
                    catch (Exception x) { status.Text = $"导出图片失败：{x.Message}"; }
                }

                // Shows previewPath full size on tap; it is null until a saved preview decodes or
                // an extraction sets it.
                void OnPreviewClick(object s, TappedRoutedEventArgs e)
                { _ = ImageComposer.ShowFullImageNearSenderAsync(s, XamlRoot, () => Task.FromResult<string?>(previewPath)); }

                // Handlers are attached only after all the local state they capture has been
                // declared.
                extract.Click += OnExtract;
                var fork = new Button { Content = "删除固定妆容" };
                fork.Click += OnDeleteMakeupClick;
                var exportBoardButton = new Button { Content = "导出色板", Height = 36, Padding = new Thickness(10, 5, 10, 5), FontSize = 12 };
                var previewButton = new Button { Content = "查看预览（全屏）", Height = 36, Padding = new Thickness(10, 5, 10, 5), FontSize = 12 };
                var board = new Button
                {
                    Content = "查看色板（全屏）", Height = 36, Padding = new Thickness(10, 5, 10, 5), FontSize = 12
                };
                board.Click += OnPreviewBoard;
                exportBoardButton.Click += OnExportBoard;
                previewButton.Click += OnPreviewModelPrompt;
                preview.Tapped += OnPreviewClick;

                var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
                actions.Children.Add(previewButton);
                actions.Children.Add(board);
                actions.Children.Add(exportBoardButton);

                var photoLabel = new TextBlock { Text = "选择参考照片（有清晰脸部/发型的）", FontSize = 12, Foreground = (Brush)Application.Current.Resources["TextSecondaryOnGlassBrush"] };
                var leftPanel = new StackPanel { Spacing = 8, Width = 170 };
                leftPanel.Children.Add(photoList);
                leftPanel.Children.Add(extract);
                var rightPanel = new StackPanel { Spacing = 8 };
                rightPanel.Children.Add(previewHost);
                rightPanel.Children.Add(previewCaption);
                rightPanel.Children.Add(actions);

                // Five auto-height rows: photo label, then list and preview side by side, then
                // description, then status, then the delete button in the left column.
                var panel = new Grid { Width = 500, ColumnSpacing = 12, RowSpacing = 10 };
                panel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(170) });
                panel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(photoLabel, 0); Grid.SetColumnSpan(photoLabel, 2); panel.Children.Add(photoLabel);
                Grid.SetRow(leftPanel, 1); Grid.SetColumn(leftPanel, 0); panel.Children.Add(leftPanel);
                Grid.SetRow(rightPanel, 1); Grid.SetColumn(rightPanel, 1); panel.Children.Add(rightPanel);
                Grid.SetRow(description, 2); Grid.SetColumnSpan(description, 2); panel.Children.Add(description);
                Grid.SetRow(status, 3); Grid.SetColumnSpan(status, 2); panel.Children.Add(status);
                Grid.SetRow(fork, 4); Grid.SetColumn(fork, 0); panel.Children.Add(fork);

                var dialog = new ContentDialog
                {
                    Title = "固定妆发（该风格所有任务共用）",
                    Content = new ScrollViewer { Content = panel, MaxHeight = 760 },
                    MaxWidth = 900, PrimaryButtonText = "保存", CloseButtonText = "取消", DefaultButton = ContentDialogButton.Primary,
                    XamlRoot = XamlRoot, RequestedTheme = ElementTheme.Dark
                };
                // _activeDialog keeps a reference to the open dialog until the outer finally
                // clears it.
                dialog.PrimaryButtonClick += OnSave;
                _activeDialog = dialog;
                // Awaits until the dialog closes, after which the finally cancels thumbnail
                // loading.
                await dialog.ShowAsync();
            }
            finally { rowCts.Cancel(); }
        }
        catch (Exception ex) { App.ViewModel.StatusBar = $"固定妆发失败：{ex.Message}"; Services.Logger.Write($"固定妆发失败：{ex}"); }
        finally { _dialogOpen = false; _activeDialog = null; }
    }
}
