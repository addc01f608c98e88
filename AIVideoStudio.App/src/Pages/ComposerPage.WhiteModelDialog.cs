/*
 * Shows the white-model manager as an overlay on the composer page and runs photo-to-white-model
 * jobs. One synchronous pass builds the panel. On the left is the library, filtered by category
 * and search, shown 40 at a time, with up to three ticked ids that confirm writes into slots 1-3.
 * On the right are the photo, style and name used to start a job. The job is stored in
 * _whiteModelJob and runs without being awaited, so it outlives the overlay. The panel hears about
 * its progress and end only through WhiteModelJobChanged, which OnJobChanged uses to redraw it.
 */
using System.Text.Json;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.System;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    /// <summary>
    /// Builds and shows the panel synchronously and returns a finished task. slot is used only as
    /// the target of a job started from this panel; confirm writes slots 1-3 from the ticks.
    /// </summary>
    private Task ShowWhiteModelManagerAsync(int slot)
    {
        // Clears every handler on WhiteModelJobChanged, dropping the previous opening's
        // OnJobChanged together with its discarded controls. Notifications then reach only the
        // handler this opening adds further down.
        WhiteModelJobChanged = null;
        var library = new StackPanel { Spacing = 6 };
        var categoryBox = new ComboBox
        {
            Header = "分类",
            ItemsSource = new List<string> { "全部", "系统", "我的" },
            SelectedIndex = 0,
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        var searchBox = new TextBox { PlaceholderText = "搜索动作名称或编号" };
        var categoryCount = new TextBlock { Style = (Style)Application.Current.Resources["CaptionStyle"] };
        // Page size of the library list. A filter change resets it to 40, and each 'more' button
        // adds 40.
        var visibleCount = 40;
        var status = new TextBlock { TextWrapping = TextWrapping.Wrap, Style = (Style)Application.Current.Resources["CaptionStyle"] };
        var ring = new ProgressRing { Width = 20, Height = 20, IsActive = false, Visibility = Microsoft.UI.Xaml.Visibility.Collapsed };
        var progressBar = new ProgressBar
        {
            IsIndeterminate = true,
            Visibility = Microsoft.UI.Xaml.Visibility.Collapsed,
            Margin = new Microsoft.UI.Xaml.Thickness(0, 2, 0, 2),
        };
        var cancelJob = new HyperlinkButton
        {
            Content = "取消这次生成",
            Visibility = Microsoft.UI.Xaml.Visibility.Collapsed,
            Padding = new Microsoft.UI.Xaml.Thickness(0),
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        // Photo-to-white-model panel: pick an action photo, choose a
        // white-model style and generate it for 50 points.
        string? sourcePath = null;
        // Token for photo loads started by picking a photo. OnJobChanged cancels it whenever a job
        // is stored, and it is not replaced afterwards.
        CancellationTokenSource? previewLoad = new CancellationTokenSource();
        // Ticks every second to rewrite the status line with the running job's elapsed time. It is
        // started at the end of the opening.
        var elapsedTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        var styleBox = new ComboBox
        {
            Header = "白模风格",
            ItemsSource = PhotoWhiteModelPrompts.All.Select(style => style.Name).ToList(),
            SelectedIndex = 0,
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        var nameBox = new TextBox
        {
            Header = "白模名称（选填）",
            PlaceholderText = "例如：行走回头",
            MaxLength = 40,
        };
        var preview = new Image { Width = 96, Height = 120, Stretch = Stretch.Uniform };
        var previewEmpty = new TextBlock
        {
            Text = "还没有选择照片",
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = Microsoft.UI.Xaml.TextAlignment.Center,
            Margin = new Microsoft.UI.Xaml.Thickness(8),
            Style = (Style)Application.Current.Resources["CaptionStyle"],
        };
        var choose = new Button { Content = "选择人物动作照片", HorizontalAlignment = HorizontalAlignment.Stretch };
        var generate = new Button
        {
            Content = "生成白模 · 50分/次",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Style = (Style)Application.Current.Resources["PrimaryActionButtonStyle"],
            IsEnabled = false,
        };
        var styleHint = new TextBlock
        {
            Text = PhotoWhiteModelPrompts.All[0].Hint,
            Style = (Style)Application.Current.Resources["CaptionStyle"],
            TextWrapping = TextWrapping.Wrap,
            MaxHeight = 30,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        // Keeps the hint in step with the chosen style. An index outside the list, such as -1 when
        // nothing is selected, empties the hint.
        styleBox.SelectionChanged += (_, _) =>
        {
            var index = styleBox.SelectedIndex;
            styleHint.Text = index >= 0 && index < PhotoWhiteModelPrompts.All.Count
                ? PhotoWhiteModelPrompts.All[index].Hint
                : "";
        };

        var photoPanel = new StackPanel { Spacing = 6, Width = 310 };
        photoPanel.Children.Add(new TextBlock { Text = "从动作照片生成白模", FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, FontSize = 16 });
        photoPanel.Children.Add(new TextBlock
        {
            Text = "上传一张人物动作照片，出图模型会把它转成无脸、无服装、无背景的白模。生成一次扣 50 分，失败不扣费。生成时可以关闭本窗口，任务会在后台继续并自动保存。",
            Style = (Style)Application.Current.Resources["CaptionStyle"],
            TextWrapping = TextWrapping.Wrap,
        });
        photoPanel.Children.Add(choose);
        photoPanel.Children.Add(new Border
        {
            Height = 128,
            CornerRadius = new Microsoft.UI.Xaml.CornerRadius(6),
            BorderThickness = new Microsoft.UI.Xaml.Thickness(1),
            BorderBrush = StrokeBrush(),
            Background = SurfaceBrush(),
            Child = new Grid { Children = { preview, previewEmpty } },
        });
        photoPanel.Children.Add(styleBox);
        photoPanel.Children.Add(styleHint);
        photoPanel.Children.Add(nameBox);
        photoPanel.Children.Add(new TextBlock { Text = "费用：50 分 / 次（2K）", Style = (Style)Application.Current.Resources["CaptionStyle"] });
        photoPanel.Children.Add(progressBar);
        photoPanel.Children.Add(generate);
        photoPanel.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { ring, status } });
        photoPanel.Children.Add(cancelJob);

        var root = new Grid { ColumnSpacing = 20 };
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // Ids of the ticked entries in ticking order, at most three. ToggleEntry, the library
        // cards and the WhiteModelDialogState objects built below all share this list, and its
        // order decides slot order on confirm.
        var selected = new List<string>();
        // The list height is the window height less 300, kept within 280-460. A 700-pixel window
        // gives 400 and a 1000-pixel one gives 460. With no XamlRoot the assumed 800 also gives
        // 460.
        var scroll = new ScrollViewer
        {
            Content = library,
            Height = Math.Max(280, Math.Min(460, (XamlRoot?.Size.Height ?? 800) - 300)),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
        var left = new StackPanel { Spacing = 6, Margin = new Microsoft.UI.Xaml.Thickness(0, 0, 0, 8) };
        left.Children.Add(categoryBox);
        left.Children.Add(searchBox);
        left.Children.Add(categoryCount);
        var leftGrid = new Grid();
        leftGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        leftGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        leftGrid.Children.Add(left);
        Grid.SetRow(scroll, 1);
        leftGrid.Children.Add(scroll);
        root.Children.Add(leftGrid);
        Grid.SetColumn(photoPanel, 1);
        root.Children.Add(photoPanel);

        // The ticks are read from the slots before any row is built, so the first list shows the
        // current slots as ticked.
        LoadSelectionFromSlots();

        var confirm = new Button
        {
            MinWidth = 128,
            VerticalAlignment = VerticalAlignment.Center,
        };

        // The primary style is applied only when that resource exists and is a Style. Otherwise
        // confirm keeps the default look.
        if (Microsoft.UI.Xaml.Application.Current.Resources.TryGetValue("PrimaryActionButtonStyle", out var confirmStyle)
            && confirmStyle is Style primaryConfirmStyle)
        {
            confirm.Style = primaryConfirmStyle;
        }

        // RefreshSlots hands confirm to the dialog state, so it can only run once confirm exists.
        RefreshSlots();

        var close = new Button
        {
            Content = "关闭",
            MinWidth = 72,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Escape invokes close through this accelerator, taking the same Click path as a press.
        close.KeyboardAccelerators.Add(new KeyboardAccelerator { Key = VirtualKey.Escape });
        var importLibrary = new Button
        {
            Content = "导入动作库",
            MinWidth = 104,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var downloadLibrary = new Button
        {
            Content = "下载动作库",
            MinWidth = 104,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var managerHeader = new Grid { Margin = new Microsoft.UI.Xaml.Thickness(0, 0, 0, 12), ColumnSpacing = 8 };
        managerHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        managerHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        managerHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        managerHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        managerHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var titleStack = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        titleStack.Children.Add(new TextBlock
        {
            Text = "白模管理 · 固定动作",
            FontSize = 20,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
        });
        titleStack.Children.Add(new TextBlock
        {
            Text = "勾选最多 3 个白模或动作，确认后按勾选顺序重排槽位 1/2/3；未选中的槽位会清空。系统白模和导入的系统动作库不可删除，只有我的白模可删除。可点「下载动作库」获取云端男女装动作库。",
            Style = (Style)Application.Current.Resources["CaptionStyle"],
            TextWrapping = TextWrapping.Wrap,
        });
        managerHeader.Children.Add(titleStack);
        Grid.SetColumn(importLibrary, 1);
        managerHeader.Children.Add(importLibrary);
        Grid.SetColumn(downloadLibrary, 2);
        managerHeader.Children.Add(downloadLibrary);
        Grid.SetColumn(confirm, 3);
        managerHeader.Children.Add(confirm);
        Grid.SetColumn(close, 4);
        managerHeader.Children.Add(close);

        var overlaySurface = new Grid();
        overlaySurface.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        overlaySurface.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        overlaySurface.Children.Add(managerHeader);
        Grid.SetRow(root, 1);
        overlaySurface.Children.Add(root);

        // Closing only hides the overlay and drops its content. A running job goes on, and
        // OnJobChanged stays subscribed until the next opening clears WhiteModelJobChanged.
        close.Click += (_, _) =>
        {
            _whiteModelOverlay!.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            _whiteModelOverlayHost!.Children.Clear();
        };
        categoryBox.SelectionChanged += (_, _) => ApplyFilter(resetPager: true);
        searchBox.TextChanged += (_, _) => ApplyFilter(resetPager: true);
        confirm.Click += (_, _) => ApplyManagerSelection();
        importLibrary.Click += async (_, _) => await ImportActionLibraryPackAsync();
        downloadLibrary.Click += async (_, _) => await InstallCloudActionLibraryPackAsync();
        // Picking nothing leaves the previous photo and sourcePath untouched.
        choose.Click += async (_, _) =>
        {
            var file = await PickActionPhotoAsync();
            if (file is null)
            {
                return;
            }
            sourcePath = file.Path;
            choose.Content = "更换人物动作照片";
            await LoadActionPreviewAsync(file.Path, resetCrop: true);
        };
        generate.Click += async (_, _) =>
        {
            // Rejects the click when no photo is chosen, and also whenever generate is disabled.
            if (string.IsNullOrWhiteSpace(sourcePath) || generate.IsEnabled == false)
            {
                ShowMessageOverlay("请先选择动作照片");
                return;
            }
            // Uses SelectedIndex directly; the box starts at 0 and is disabled while a job runs.
            StartWhiteModelJob(slot, sourcePath, PhotoWhiteModelPrompts.All[styleBox.SelectedIndex].Id, nameBox.Text);
        };
        // Only signals the job's token and shows the stopping status. The job then ends through
        // the cancellation path of RunWhiteModelJobAsync once the generator stops for that token,
        // and its final notification hides this link.
        cancelJob.Click += (_, _) =>
        {
            var current = _whiteModelJob;
            if (current is not null)
            {
                current.Status = "正在停止当前生成任务…";
                current.Cancellation.Cancel();
                ShowMessageOverlay(current.Status);
            }
        };

        // While a job runs, the status line shows its step with the elapsed time as mm:ss, for example
        // 125 s → "02:05", and that it goes on in the background once the window closes.
        elapsedTimer.Tick += (_, _) =>
        {
            // Reads _whiteModelJob on every tick, so a job started after opening is picked up.
            // When nothing runs, the line keeps whatever OnJobChanged last wrote. Elapsed time is
            // truncated to whole seconds.
            var job = _whiteModelJob;
            if (job is { Running: true } active)
            {
                var elapsed = (int)(DateTimeOffset.UtcNow - active.StartedAt).TotalSeconds;
                status.Text = $"{active.Status}（已用 {elapsed / 60:00}:{elapsed % 60:00}，可关闭窗口后台继续）";
            }
        };

        // Redraws the photo panel from _whiteModelJob. It runs once at opening and on every
        // notification, including each progress message. Exceptions are logged rather than thrown,
        // because its callers are the job's progress and finally steps.
        void OnJobChanged()
        {
            try
            {
                styleBox.IsEnabled = _whiteModelJob?.Running != true;
                nameBox.IsEnabled = _whiteModelJob?.Running != true;
                var job = _whiteModelJob;
                if (job is not null)
                {
                    // A stored job owns the preview. A pending load of a picked photo is cancelled
                    // so it cannot replace the job's photo, and the job's photo is reloaded
                    // without clearing the current image first.
                    previewLoad?.Cancel();
                    sourcePath = job.SourcePath;
                    choose.Content = "更换人物动作照片";
                    _ = LoadActionPreviewAsync(job.SourcePath, resetCrop: false);
                }
                var running = job?.Running == true;
                progressBar.Visibility = running ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
                ring.IsActive = running;
                ring.Visibility = running ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
                // Generate is enabled whenever no job is running, so an errored or cancelled job
                // that is still stored does not block it; the new job replaces it.
                generate.IsEnabled = job?.Running != true && !string.IsNullOrWhiteSpace(sourcePath);
                // Three texts: one while the running job is cancelling, the idle label when no job
                // runs, and the background-running label otherwise.
                generate.Content = job?.Running == true && job.Cancelling
                    ? "正在取消…"
                    : job?.Running != true
                        ? "生成白模 · 50分/次"
                        : "白模生成中（可关闭窗口）";
                status.Text = job?.Status ?? "";
                cancelJob.Content = job?.Cancelling == true ? "正在取消…" : "取消这次生成";
                cancelJob.Visibility = job?.Running == true ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
                // A stored Entry means the job finished with a saved white model. Its slot is set,
                // the list is rebuilt with _suppressSelection held so the rebuilt boxes are not
                // taken as ticks, the overlay closes, and the job is cleared so the next opening
                // starts with none. Because this handler outlives a closed overlay, all of this
                // also runs when the job ends after the window was closed.
                if (job is { Entry: not null })
                {
                    _suppressSelection = true;
                    ViewModel.SetImageFixedAction(job.Slot, job.Entry.Id);
                    RefreshSlots();
                    ApplyFilter(resetPager: true);
                    _suppressSelection = false;
                    _whiteModelOverlay!.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                    _whiteModelOverlayHost!.Children.Clear();
                    _whiteModelJob = null;
                }
            }
            catch (Exception ex)
            {
                Services.Logger.Write("白模进度刷新失败：" + ex.Message);
            }
        }

        WhiteModelJobChanged += OnJobChanged;
        // Both start before the lifetime below is renewed. The thumbnail loader yields first,
        // while LoadCustomAsync runs to completion here and builds the first list.
        _ = LoadCroppedThumbnailsAsync();
        _ = LoadCustomAsync();

        // The earlier opening's lifetime is cancelled and disposed, stopping its thumbnail loads
        // and pack downloads, before this opening's token is created.
        _whiteModelLifetime?.Cancel();
        _whiteModelLifetime?.Dispose();
        _whiteModelLifetime = new CancellationTokenSource();
        ShowWhiteModelOverlay(overlaySurface);
        var currentJob = _whiteModelJob;
        if (currentJob is not null)
        {
            sourcePath = currentJob.SourcePath;
            choose.Content = "更换人物动作照片";
            _ = LoadActionPreviewAsync(currentJob.SourcePath, resetCrop: false);
        }
        // Draws the panel for any job that is already stored. The timer then keeps its elapsed
        // time current.
        OnJobChanged();
        elapsedTimer.Start();

        // ---- The manager's own steps: slots, library list, photo preview, action packs ----
        // The slot reading and the confirm button are the dialog state's (.ProbeClosures.cs).
        void LoadSelectionFromSlots() => new WhiteModelDialogState { page = this, selected = selected }.LoadSelectedActions();

        void RefreshSlots() => new WhiteModelDialogState { confirm = confirm, selected = selected }.UpdateConfirm();

        // Rebuilds the visible rows from the store. The category comes from the box's selected
        // text, and a non-empty query matches the name or id ignoring case. For example, 95
        // matches with 80 shown leave a button offering 15 more; one press sets the page size to
        // 120 and the button disappears.
        void ApplyFilter(bool resetPager)
        {
            if (resetPager) visibleCount = 40;
            var query = searchBox.Text.Trim();
            var matches = PhotoWhiteModelStore.ListLibrary(categoryBox.SelectedItem as string)
                .Where(entry => query.Length == 0 || entry.Name.Contains(query, StringComparison.OrdinalIgnoreCase)
                    || entry.Id.Contains(query, StringComparison.OrdinalIgnoreCase))
                .ToList();
            categoryCount.Text = $"{matches.Count} 个 · 已勾选 {selected.Count}/3";
            library.Children.Clear();
            // Boxes ticked while the rows are built are not the user's picks.
            var suppressed = _suppressSelection;
            _suppressSelection = true;
            foreach (var entry in matches.Take(visibleCount))
                library.Children.Add(LibraryCard(entry, selected.Contains(entry.Id), ToggleEntry, () => { RefreshSlots(); ApplyFilter(resetPager: false); }, selected));
            _suppressSelection = suppressed;
            if (matches.Count > visibleCount)
            {
                var more = new Button { Content = $"再显示 {Math.Min(40, matches.Count - visibleCount)} 个", HorizontalAlignment = HorizontalAlignment.Stretch };
                more.Click += (_, _) => { visibleCount += 40; ApplyFilter(resetPager: false); };
                library.Children.Add(more);
            }
            // New rows start with no image, so thumbnails are loaded after every rebuild.
            _ = LoadCroppedThumbnailsAsync();
        }

        // A ticked entry joins the picks (at most three); an unticked one leaves them. False refuses the tick.
        bool ToggleEntry(PhotoWhiteModelEntry entry, bool isChecked)
        {
            // While rows are being built, every change is accepted without touching the picks.
            // Ticking an id that is already picked changes nothing, and a fourth tick is refused
            // with a message.
            if (_suppressSelection) return true;
            if (!isChecked) selected.Remove(entry.Id);
            else if (!selected.Contains(entry.Id))
            {
                if (selected.Count >= 3)
                {
                    ShowMessageOverlay("最多勾选 3 个白模或动作。");
                    return false;
                }
                selected.Add(entry.Id);
            }
            RefreshSlots();
            return true;
        }

        // Ticked entries fill slots 1-3 in ticking order; the other slots are cleared.
        void ApplyManagerSelection()
        {
            // ElementAtOrDefault gives null past the end of the picks, which becomes an empty id.
            // With two picks, slots 1 and 2 get them in order and slot 3 is cleared.
            for (var index = 1; index <= 3; index++)
                ViewModel.SetImageFixedAction(index, selected.ElementAtOrDefault(index - 1) ?? "");
            _whiteModelOverlay!.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            _whiteModelOverlayHost!.Children.Clear();
        }

        async Task ImportActionLibraryPackAsync()
        {
            var zip = await AIVideoStudio.App.Platform.FilePickerHelpers.PickZipAsync(WindowHandle);
            // The pack's label is the zip's file name without extension. A cancelled picker does
            // nothing.
            if (zip is not null) await ImportPackAsync(zip, Path.GetFileNameWithoutExtension(zip));
        }

        async Task InstallCloudActionLibraryPackAsync()
        {
            // Downloads each listed pack in turn into the cache folder, saved as its id plus .zip,
            // then imports it. The overlay's lifetime token is used, so a later opening cancels
            // the loop quietly. A failed download shows a message and skips every later pack.
            var client = new CloudActionLibraryClient(Services.HttpClient, () => Services.Settings, Services.Logger.Write);
            var directory = Path.Combine(AppPaths.RootDirectory, "cache", "action-library-packs");
            Directory.CreateDirectory(directory);
            foreach (var (id, label) in CloudActionLibraryClient.Packs)
            {
                status.Text = $"正在下载{label}…";
                var zip = Path.Combine(directory, id + ".zip");
                try { await client.DownloadAsync(id, zip, _whiteModelLifetime?.Token ?? CancellationToken.None); }
                catch (OperationCanceledException) { return; }
                catch (Exception ex)
                {
                    ShowMessageOverlay($"{label}下载失败：{ex.Message}");
                    return;
                }
                await ImportPackAsync(zip, label);
            }
        }

        async Task ImportPackAsync(string zip, string label)
        {
            try
            {
                // The import runs on the thread pool, while the status and category refresh after
                // the await run back on the calling context. Only InvalidDataException and
                // IOException are shown as a message; other exceptions reach the caller.
                var added = await Task.Run(() => PhotoWhiteModelStore.ImportPack(zip, label));
                status.Text = added > 0 ? $"已导入「{label}」{added} 个动作。" : $"「{label}」的动作都已在库里。";
                new WhiteModelDialogState { categoryBox = categoryBox }.RefreshCategories();
                ApplyFilter(resetPager: true);
            }
            catch (Exception ex) when (ex is InvalidDataException or IOException)
            {
                ShowMessageOverlay($"动作库导入失败：{ex.Message}");
            }
        }

        // Null when the picker returns no path. Otherwise the path is opened as a StorageFile.
        async Task<Windows.Storage.StorageFile?> PickActionPhotoAsync() =>
            await AIVideoStudio.App.Platform.FilePickerHelpers.PickImageAsync(WindowHandle) is { } path
                ? await Windows.Storage.StorageFile.GetFileFromPathAsync(path)
                : null;

        // A newly picked photo clears the preview first and loads under previewLoad, which a job
        // cancels when it attaches; the job's own photo always loads.
        async Task LoadActionPreviewAsync(string path, bool resetCrop)
        {
            var token = resetCrop ? previewLoad?.Token ?? CancellationToken.None : CancellationToken.None;
            if (resetCrop)
            {
                preview.Source = null;
                previewEmpty.Text = "正在读取照片…";
                previewEmpty.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            }
            try
            {
                // 320 is the decode size for the preview; the library tiles load at 96.
                var bitmap = await AIVideoStudio.App.Platform.LocalBitmap.LoadAsync(path, 320, token);
                // This second check drops a bitmap whose pick was cancelled while it was decoding,
                // so it cannot replace the job's photo.
                token.ThrowIfCancellationRequested();
                preview.Source = bitmap;
                previewEmpty.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                // Generate is enabled here as well, because a finished pick brings no job
                // notification that would do it.
                generate.IsEnabled = _whiteModelJob?.Running != true && !string.IsNullOrWhiteSpace(sourcePath);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                previewEmpty.Text = "照片读取失败：" + ex.Message;
                previewEmpty.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            }
        }

        // Fills each listed tile (cropped to it) after the opening has set the panel's lifetime;
        // rows a newer filter removed are skipped.
        async Task LoadCroppedThumbnailsAsync()
        {
            await Task.Yield();
            var token = _whiteModelLifetime?.Token ?? CancellationToken.None;
            foreach (var image in library.Children.OfType<Grid>().SelectMany(row => row.Children.OfType<Image>()).ToList())
            {
                // Skips images that are already filled, images whose Tag is not a path, and images
                // whose row has been detached from the list.
                if (image.Source is not null || image.Tag is not string path || image.Parent is not Grid { Parent: not null }) continue;
                // Loads run one after another. Cancellation stops all the rest, while a failed
                // file gets a tooltip and the loop moves on.
                try { image.Source = await AIVideoStudio.App.Platform.LocalBitmap.LoadAsync(path, 96, token); }
                catch (OperationCanceledException) { return; }
                catch (Exception ex) { ToolTipService.SetToolTip(image, "缩略图读取失败：" + ex.Message); }
            }
        }

        // Slots whose own white model was deleted elsewhere are cleared before the list first shows.
        Task LoadCustomAsync()
        {
            // Runs synchronously despite its name. The library state is refreshed first so the
            // slots are re-read from it, then the ticks, confirm, categories and list are rebuilt.
            ViewModel.RefreshActionLibraryState();
            LoadSelectionFromSlots();
            RefreshSlots();
            // The category box offers the library's own categories (an imported pack's) beside the fixed three.
            new WhiteModelDialogState { categoryBox = categoryBox }.RefreshCategories();
            ApplyFilter(resetPager: true);
            return Task.CompletedTask;
        }
        return Task.CompletedTask;
    }

    private void StartWhiteModelJob(int slot, string sourcePath, string styleId, string name)
    {
        var current = _whiteModelJob;
        // Does nothing while a job is running. Otherwise the new job replaces any stored one, even
        // a failed or cancelled one.
        if (current?.Running == true)
        {
            return;
        }
        // A null name becomes empty text.
        var job = new WhiteModelJobState(slot, name ?? "", sourcePath, styleId);
        _whiteModelJob = job;
        // The task is not awaited. RunWhiteModelJobAsync catches the exceptions of its own work
        // and reports them through the job's status.
        _ = RunWhiteModelJobAsync(job);
    }

    private async Task RunWhiteModelJobAsync(WhiteModelJobState job)
    {
        try
        {
            var gateway = Services.Billing;
            // Without billing, or without cloud billing, the job fails at once through the general
            // catch, with this message as its status.
            if (gateway is null || !Services.CanUseCloudBilling)
            {
                throw new VideoStudioException("请先登录账号后再生成白模。", "WhiteModelNotSignedIn");
            }

            var generator = new PhotoWhiteModelGenerator(
                Services.HttpClient,
                gateway,
                message => Services.Logger.Write("白模：" + message));
            // Progress<string> captures the context it is built on, so each message sets the
            // status and notifies on the thread that started the job. When the generate button
            // starts it, that is the UI thread its handlers need.
            var progress = new Progress<string>(message =>
            {
                job.Status = message;
                NotifyWhiteModelJobChanged();
            });
            var result = await generator.GenerateAsync(
                job.SourcePath,
                job.StyleId,
                job.Name,
                progress,
                job.Cancellation.Token);
            job.Entry = result.Entry;
            job.Status = $"白模已保存：{result.Entry.Name}";
            // The slot is assigned here as well as in OnJobChanged, so it is set even when no
            // panel is listening.
            ViewModel.SetImageFixedAction(job.Slot, result.Entry.Id);
            if (App.ViewModel is { } parent)
            {
                parent.StatusBar = $"白模已生成并保存：{result.Entry.Name}（已用于槽位 {job.Slot}）";
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation is reported only as status; Error is not written.
            job.Status = "已取消白模生成。";
            if (App.ViewModel is { } parent) { parent.StatusBar = job.Status; }
        }
        catch (Exception ex)
        {
            job.Error = ex.Message;
            job.Status = "白模生成失败：" + ex.Message;
            Services.Logger.Write("白模生成失败：" + ex);
            if (App.ViewModel is { } parent) { parent.StatusBar = "白模生成失败：" + ex.Message; }
        }
        finally
        {
            // Running is cleared before the final notification, so OnJobChanged sees a finished
            // job, unlocks the inputs and, when Entry is set, closes the overlay.
            job.Running = false;
            job.Cancellation.Dispose();
            NotifyWhiteModelJobChanged();
        }
    }

    private void NotifyWhiteModelJobChanged()
    {
        // Handler exceptions are logged and not rethrown, so progress reports and the job's
        // finally step always complete.
        try
        {
            WhiteModelJobChanged?.Invoke();
        }
        catch (Exception ex)
        {
            Services.Logger.Write("白模进度刷新失败：" + ex.Message);
        }
    }

    private void ShowWhiteModelOverlay(UIElement content)
    {
        // The overlay is created once and added to ComposerRoot across two rows at z-index 100,
        // above the rest of the page. Later calls reuse it.
        if (_whiteModelOverlay is null)
        {
            _whiteModelOverlay = new Grid
            {
                Background = new SolidColorBrush(Windows.UI.Color.FromArgb(170, 0, 0, 0)),
                Visibility = Microsoft.UI.Xaml.Visibility.Collapsed,
            };
            Grid.SetRowSpan(_whiteModelOverlay, 2);
            Canvas.SetZIndex(_whiteModelOverlay, 100);
            _whiteModelOverlayHost = new Grid { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            _whiteModelOverlay.Children.Add(_whiteModelOverlayHost);
            ComposerRoot.Children.Add(_whiteModelOverlay);
        }
        // The host keeps a single surface, so each call replaces whatever an earlier opening left.
        _whiteModelOverlayHost!.Children.Clear();
        // Width is the window width less 80, kept within 680-1000: 1200 → 1000, 900 → 820, 600 →
        // 680. Height is the window height less 50, kept within 460-700: 800 → 700, 600 → 550.
        var surface = new Border
        {
            Background = OpaqueSurfaceBrush(),
            BorderBrush = StrokeBrush(),
            BorderThickness = new Microsoft.UI.Xaml.Thickness(1),
            CornerRadius = new Microsoft.UI.Xaml.CornerRadius(14),
            Padding = new Microsoft.UI.Xaml.Thickness(20),
            MaxWidth = Math.Max(680, Math.Min(1000, (XamlRoot?.Size.Width ?? 1200) - 80)),
            MaxHeight = Math.Max(460, Math.Min(700, (XamlRoot?.Size.Height ?? 800) - 50)),
        };
        surface.Child = new ScrollViewer
        {
            Content = content,
            VerticalScrollBarVisibility = Microsoft.UI.Xaml.Controls.ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = Microsoft.UI.Xaml.Controls.ScrollBarVisibility.Disabled,
        };
        _whiteModelOverlayHost!.Children.Add(surface);
        _whiteModelOverlay!.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
    }
}
