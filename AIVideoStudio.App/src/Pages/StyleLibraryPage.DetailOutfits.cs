using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// Unknown trait keys are shown as they are.
    /// </summary>
    private static string TraitLabel(string value) => value switch
    {
        "colors" => "配色",
        "silhouette" => "轮廓",
        "materials" => "材质",
        "makeup_hair" => "妆容与发型",
        "scene_pose" => "场景与姿态",
        "styling" => "搭配重点",
        _ => value
    };

    /// <summary>
    /// Array traits are joined into one line; any other value is shown as its JSON text.
    /// </summary>
    private static string TraitValue(JsonElement value) => value.ValueKind == JsonValueKind.Array
        ? string.Join("、", value.EnumerateArray().Select(x => x.ToString()))
        : value.ToString();

    private static string ReferenceRoleLabel(string role) => role switch
    {
        "outfit" => "穿搭",
        "item" => "单品",
        "mood" => "摄影氛围",
        "layout" => "版式",
        _ => role
    };

    private async Task EditPhotoScope(StyleLibraryStyle style, StyleLibraryPhoto photo)
    {
        // A photo with no stored scope is treated as a full-body reference.
        var selected = new System.Collections.Generic.HashSet<string>(photo.ReferenceScopes.DefaultIfEmpty("full"));
        var full = new CheckBox { Content = "全身参考", IsChecked = selected.Contains("full") };
        var half = new CheckBox { Content = "半身参考", IsChecked = selected.Contains("half") };
        var dialog = Dialog("照片可用于", new StackPanel
        {
            Spacing = 12,
            Children = { full, half, new TextBlock { Text = "全身参考可供全身与半身镜头；半身参考只用于更高的特写，不能借用为全身。", Opacity = .72, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap } }
        }, "保存");
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            return;
        // Scopes are sent as a comma-separated list: "full", "half" or "full,half".
        var next = (full.IsChecked == true ? "full" : "") + (half.IsChecked == true ? (full.IsChecked == true ? ",half" : "half") : "");
        // An empty scope is refused here; removing all scope is done by removing the photo
        // instead.
        if (next.Length == 0)
        {
            Status.Text = "至少保留一种参考范围。请移除照片或使用收藏。";
            return;
        }
        var client = _client;
        if (client is null) return;
        await SafeAction(async () =>
        {
            var returned = await client.UpdatePhotoAsync(style.StyleId, photo.PhotoId, next, _lifetime!.Token);
            CheckSession();
            // The saved result is applied only if the same style is still selected; otherwise the
            // detail view of another style would be overwritten.
            if (_selected?.StyleId == style.StyleId)
            {
                UpdateStyle(returned);
                await ShowDetail();
                Status.Text = "参考范围已保存";
            }
        }, "参考范围", "保存风格参考范围");
    }

    /// <summary>
    /// These counts read the live card list and reflect the current layout and load state.
    /// </summary>
    internal int GeneratedOutfitLoadedCount => _generatedCards.Count(card => card.Image.Source != null);
    internal int GeneratedOutfitVisibleCount => _generatedCards.Count(card => card.Visible);
    internal int GeneratedOutfitCardCount => _generatedCards.Count;

    private void ReleaseGeneratedOutfits()
    {
        _generatedLifetime?.Cancel();
        _generatedLifetime?.Dispose();
        _generatedLifetime = null;
        foreach (var card in _generatedCards)
        {
            card.Request?.Cancel();
            card.Image.Source = null;
            card.Visible = false;
        }
        _generatedCards.Clear();
    }

    private void AddGeneratedOutfits(StackPanel left, StyleLibraryStyle style, int version, CancellationToken ct)
    {
        // Releasing first cancels every request from the previous detail view and empties the card
        // list, which all closures here index into.
        ReleaseGeneratedOutfits();
        // Linked to the detail token, so leaving the detail also cancels every thumbnail and page
        // load started here.
        var lifetime = CancellationTokenSource.CreateLinkedTokenSource(ct);
        _generatedLifetime = lifetime;
        var token = lifetime.Token;
        var client = new StyleGeneratedOutfitsClient(Services.HttpClient, BaseUrl, Services.Settings.CloudAccountToken ?? "", AppPaths.RootDirectory);
        var section = new StackPanel { Spacing = 12, Margin = new Thickness(0, 14, 0, 0) };
        var heading = Text("生成的搭配图", 20);
        heading.FontWeight = Microsoft.UI.Text.FontWeights.SemiBold;
        section.Children.Add(heading);

        var grid = new Grid { ColumnSpacing = 12, RowSpacing = 12 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        section.Children.Add(grid);

        var state = Text("正在加载搭配图…", 13);
        section.Children.Add(state);
        var load = new Button { Content = "加载更多", Visibility = Visibility.Collapsed };
        section.Children.Add(load);
        left.Children.Add(section);

        var seen = new System.Collections.Generic.HashSet<string>();
        var offset = 0;
        var loading = false;
        var total = 0;

        void Arrange()
        {
            // Two columns need at least 500 pixels of grid width; below that the layout falls back
            // to one column.
            var columns = grid.ActualWidth >= 500 ? 2 : 1;
            // The rows are rebuilt below for the visible cards only.
            grid.RowDefinitions.Clear();
            for (var i = 0; i < _generatedCards.Count; i++)
            {
                var card = _generatedCards[i];
                // Every loaded card is shown and loads its image, so each load more adds its page
                // below the cards already shown.
                var visible = true;
                try { grid.Children.Remove(card.Root); } catch { }
                if (!visible)
                {
                    card.Root.Visibility = Visibility.Collapsed;
                    SetVisible(card, false, client, version, token);
                    continue;
                }
                card.Root.Visibility = Visibility.Visible;
                SetVisible(card, true, client, version, token);
                // Row and column come from the index, for example card 3 with two columns goes to
                // row 1, column 1.
                var cardRow = i / columns;
                var cardColumn = i % columns;
                while (grid.RowDefinitions.Count <= cardRow) grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(card.Root, cardRow);
                Grid.SetColumn(card.Root, cardColumn);
                grid.Children.Add(card.Root);
            }
        }

        async Task LoadMore()
        {
            // A flag rather than the button state guards against overlapping page loads, because
            // the first load starts without a click.
            if (loading || token.IsCancellationRequested) return;
            loading = true;
            state.Text = "正在加载搭配图…";
            load.IsEnabled = false;
            try
            {
                var returned = await client.ListAsync(style.StyleId, offset, 20, token);
                CheckSession();
                var outfits = returned.Outfits ?? [];
                foreach (var outfit in outfits)
                {
                    var id = OutfitKey(outfit);
                    // The seen set keeps a card from being added twice when a later page repeats
                    // an outfit already shown.
                    if (!seen.Add(id)) continue;
                    var index = _generatedCards.Count;
                    var root = new Border { CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1), BorderBrush = Brush("DividerStrokeColorDefaultBrush"), Background = Brush("LayerFillColorDefaultBrush"), Padding = new Thickness(8), Visibility = Visibility.Collapsed };
                    var panel = new StackPanel { Spacing = 6 };
                    root.Child = panel;
                    var image = new Image { Height = int.Clamp(GeneratedText(outfit, "orientation") == "landscape" ? 120 : GeneratedText(outfit, "orientation") == "square" ? 150 : 170, 120, 170), Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform, Opacity = .55 };
                    // If the section was replaced mid-page, the remaining outfits are not turned
                    // into cards.
                    if (token.IsCancellationRequested) return;
                    panel.Children.Add(image);
                    var label = Text($"{GeneratedText(outfit, "occasion")}搭配 {index + 1}", 12);
                    panel.Children.Add(label);
                    var stateText = Text("准备加载…", 12);
                    panel.Children.Add(stateText);
                    var retry = new Button { Content = "重试此图", Visibility = Visibility.Collapsed, MinWidth = 100 };
                    panel.Children.Add(retry);
                    var card = new GeneratedOutfitCard(outfit, root, image, stateText, retry);
                    var thumb = image;
                    thumb.DoubleTapped += async (_, _) =>
                    {
                        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = await client.FullImageAsync(outfit), UseShellExecute = true }); }
                        catch (Exception ex) { Status.Text = ex.Message; }
                    };
                    retry.Click += async (_, _) =>
                    {
                        card.ThumbPath = null;
                        await LoadGeneratedImage(card, client, version, token);
                    };
                    _generatedCards.Add(card);
                }
                // The next page starts at the server's NextOffset, and the button stays visible
                // only while that offset is below Total.
                offset = returned.NextOffset;
                total = returned.Total;
                Arrange();
                state.Text = outfits.Count == 0 ? "脱敏预览尚无可展示的搭配图片。" : $"已加载 {offset} / {total} 张。";
                load.IsEnabled = true;
                load.Visibility = offset < total ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (OperationCanceledException) { return; }
            catch (Exception ex)
            {
                if (!token.IsCancellationRequested && version == _detailVersion)
                {
                    state.Text = ex.Message;
                    load.IsEnabled = true;
                    load.Visibility = offset < total ? Visibility.Visible : Visibility.Collapsed;
                }
                return;
            }
            finally { loading = false; }
        }
        load.Click += (_, _) => _ = LoadMore();
        _ = LoadMore();
    }

    private void SetVisible(GeneratedOutfitCard card, bool visible, StyleGeneratedOutfitsClient client, int version, CancellationToken ct)
    {
        card.Visible = visible;
        // Hiding a card cancels its download and frees the bitmap, so only shown cards keep
        // images in memory.
        if (!visible)
        {
            card.Request?.Cancel();
            card.Request = null;
            card.Image.Source = null;
        }
        else if (card.Image.Source == null && card.Request == null)
        {
            _ = LoadGeneratedImage(card, client, version, ct);
        }
    }

    private async Task LoadGeneratedImage(GeneratedOutfitCard card, StyleGeneratedOutfitsClient client, int version, CancellationToken ct)
    {
        // Hidden cards and cards with a request in flight are skipped, so repeated Arrange calls
        // never start duplicate downloads.
        if (!card.Visible || card.Request != null || ct.IsCancellationRequested) return;
        var request = CancellationTokenSource.CreateLinkedTokenSource(ct);
        card.Request = request;
        var entered = false;
        try
        {
            await _generatedImages.WaitAsync(request.Token);
            entered = true;
            // A retry clears ThumbPath first so the thumbnail is downloaded again; otherwise the
            // cached local path is reused.
            var path = card.ThumbPath ?? await client.ThumbnailAsync(card.Record, request.Token);
            var preview = await ImagePreviewFactory.LoadAsync(path, 600, request.Token);
            CheckSession();
            request.Token.ThrowIfCancellationRequested();
            // After the awaits the card may have been hidden, re-requested or belong to an older
            // detail view; the result is dropped in all of those cases so a stale image never
            // lands on a reused card.
            if (!card.Visible || card.Request != request || version != _detailVersion) return;
            if (!preview.Succeeded) throw new InvalidOperationException("搭配图预览失败，请重试图片。");
            card.ThumbPath = path;
            card.Image.Source = AIVideoStudio.App.Converters.PathToImageConverter.ThumbnailSource(preview);
            card.State.Text = "双击查看原图";
            if (card.Retry != null) card.Retry.Visibility = Visibility.Collapsed;
        }
        catch (OperationCanceledException) { return; }
        catch (Exception ex)
        {
            if (card.Visible && card.Request == request && !ct.IsCancellationRequested && version == _detailVersion)
            {
                card.State.Text = ex.Message;
                if (card.Retry != null) card.Retry.Visibility = Visibility.Visible;
            }
        }
        finally
        {
            // The semaphore is released only if it was actually entered, so a cancellation while
            // waiting does not over-release it.
            if (entered) _generatedImages.Release();
            // Only the request that is still current clears the slot; a newer request started by
            // Arrange or Retry keeps its own.
            if (card.Request == request) card.Request = null;
            request.Dispose();
        }
    }

    private void ArrangeDetail()
    {
        if (_detailHeader != null && _detailActions != null)
        {
            // 标题区独占一整行，保证窗口变窄时标题只换行、不被右侧按钮压窄。
            Grid.SetColumnSpan((FrameworkElement)_detailHeader.Children[0], 2);
            Grid.SetColumn(_detailActions, 0);
            Grid.SetRow(_detailActions, 1);
            Grid.SetColumnSpan(_detailActions, 2);
            _detailActions.HorizontalAlignment = HorizontalAlignment.Left;
            // The action bar keeps at least 150 pixels even on a very narrow page.
            _detailActions.MaxWidth = Math.Max(150, ActualWidth - 64);
        }
        if (_detailGrid is null || _detailResults is null) return;
        // Below 1000 pixels the detail becomes one column, and the photo column takes the full
        // width.
        var single = ActualWidth < 1000;
        _detailGrid.ColumnDefinitions[0].Width = single
            ? new GridLength(1, GridUnitType.Star)
            : new GridLength(Math.Clamp(ActualWidth * .28, 260, 360));
        _detailGrid.ColumnDefinitions[1].Width = single ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
        Grid.SetRow((FrameworkElement)_detailGrid.Children[0], single ? 1 : 0);
        Grid.SetColumn(_detailResults, single ? 0 : 1);
        Grid.SetRow(_detailResults, 0);
        var photoHeight = single ? 280 : 400;
        if (_detailOriginal != null) _detailOriginal.Height = photoHeight;
    }

    private async Task LoadDetailImage(Image target, Func<Task<string>> download, int version, CancellationToken ct)
    {
        var entered = false;
        try
        {
            // The shared semaphore limits how many large detail images download and decode at
            // once.
            await _images.WaitAsync(ct);
            entered = true;
            var path = await download();
            ct.ThrowIfCancellationRequested();
            CheckSession();
            var bitmap = await LocalBitmap.LoadAsync(path, 1400, ct);
            CheckSession();
            // The image is assigned only if the detail view has not been rebuilt meanwhile.
            if (version == _detailVersion) target.Source = bitmap;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
            if (!ct.IsCancellationRequested && version == _detailVersion)
                Status.Text = "照片预览未加载，点刷新重试。";
        }
        finally { if (entered) _images.Release(); }
    }

    private void UpdateStyle(StyleLibraryStyle style)
    {
        var index = _styles.FindIndex(s => s.StyleId == style.StyleId);
        // A style not yet in the list is placed first, so a newly created style appears at the
        // top.
        if (index >= 0) _styles[index] = style; else _styles.Insert(0, style);
        // The selected style is replaced as well so detail code reads the server's latest copy.
        if (_selected?.StyleId == style.StyleId) _selected = style;
    }

    private async Task SetHeroPhoto(StyleLibraryStyle style, string photoId, string slot)
    {
        var client = _client;
        // Nothing is sent when the style is no longer selected, and the result is ignored if the
        // selection changes while the request runs.
        if (client is null || _selected?.StyleId != style.StyleId) return;
        try
        {
            var returned = await client.SetHeroAsync(style.StyleId, photoId, slot, _lifetime!.Token);
            CheckSession();
            if (_selected?.StyleId != style.StyleId) return;
            UpdateStyle(returned);
            await ShowDetail();
            // An empty or blank photo ID means the hero slot was cleared rather than set.
            Status.Text = string.IsNullOrWhiteSpace(photoId)
                ? (slot == "half" ? "已取消半身 Hero；半身会使用固定兜底。" : "已取消全身 Hero；全身参考会回退到系统代表图。")
                : (slot == "half" ? "半身 Hero 已保存；半身裁切和头身比例会按这张实测。" : "全身 Hero 已保存；全身参考和头身比会优先使用这张。");
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = "保存 Hero 图失败：" + ex.Message; }
    }

    private async Task Recover(string style, string job)
    {
        try
        {
            CheckSession();
            var returned = await _client!.RecoverAsync(style, job, _lifetime!.Token);
            CheckSession();
            UpdateStyle(returned);
            await ShowDetail();
            Status.Text = "已查询原任务。";
            StartTracking();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = "原任务查询暂未完成：" + ex.Message; }
    }

    private void StartTracking()
    {
        // At most one tracking loop runs at a time; a finished or faulted task is replaced.
        if (_tracking is { IsCompleted: false }) return;
        var client = _client;
        if (client != null && _styles.Any(s => s.Photos.Any(TrackingPending)))
            _tracking = Track(client, _session, _lifetime!.Token);
    }

    private async Task Track(CloudStyleLibraryClient client, string session, CancellationToken ct)
    {
        try
        {
            // Polling stops when the page unloads, the session token changes, or the lifetime is
            // cancelled; each pass waits five seconds first, so the first check happens five
            // seconds after tracking starts.
            while (_loaded && session == Session && !ct.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromSeconds(5), ct);
                var watched = _styles.Where(s => s.Photos.Any(TrackingPending)).ToArray();
                // Tracking ends on its own once no style has a photo pending analysis;
                // StartTracking must be called again to resume.
                if (watched.Length == 0) return;
                foreach (var style in watched)
                {
                    try
                    {
                        var updated = await client.GetAsync(style.StyleId, ct);
                        ct.ThrowIfCancellationRequested();
                        CheckSession();
                        // Serialising both snapshots gives a value comparison of the whole style;
                        // the detail view is rebuilt only when something actually differs.
                        var changed = JsonSerializer.Serialize(updated) != JsonSerializer.Serialize(style);
                        // Only photos whose failed or unknown status is new since the last poll
                        // count, so a failure is announced once rather than every five seconds.
                        var failure = updated.Photos.FirstOrDefault(p => (p.AnalysisStatus is "FAILED" or "RESULT_UNKNOWN")
                            && !style.Photos.Any(old => old.PhotoId == p.PhotoId && old.AnalysisStatus == p.AnalysisStatus));
                        if (failure is not null)
                        {
                            var message = failure.AnalysisStatus == "RESULT_UNKNOWN"
                                ? "上游响应超时或连接中断，未收到分析结果，费用未结算。请联系管理员确认原请求后重试，避免重复计费。"
                                : failure.AnalysisError ?? "风格分析失败，请重新提取。";
                            Status.Text = message;
                            var app = App.ViewModel;
                            if (app != null)
                            {
                                var notice = "风格「" + updated.Name + "」分析未完成：\n" + message;
                                // Clearing the notice first forces a property change even when the
                                // same failure text repeats, so the same message can be shown
                                // again.
                                if (app.JobFailureNotice == notice) app.JobFailureNotice = "";
                                app.JobFailureNotice = notice;
                            }
                        }
                        UpdateStyle(updated);
                        // When the selected style changed, the detail redraw already shows it, so
                        // the list refresh below is skipped.
                        if (changed && _selected?.StyleId == style.StyleId) { await ShowDetail(); continue; }
                        if (changed && _selected is null) ShowList();
                    }
                    catch (OperationCanceledException) { return; }
                    catch (Exception)
                    {
                        if (!ct.IsCancellationRequested) Status.Text = "正在等待原任务，可点刷新或查询原任务。";
                    }
                }
            }
        }
        catch (OperationCanceledException) { }
    }

    private ContentDialog Dialog(string title, object content, string? primary = null)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot, RequestedTheme = ElementTheme.Dark, Title = title,
            CloseButtonText = "取消", PrimaryButtonText = primary ?? "", Content = content,
            DefaultButton = primary == null ? ContentDialogButton.Close : ContentDialogButton.Primary
        };
        // Only the newest dialog is tracked; the Closed handler clears the reference only if no
        // later dialog replaced it.
        _activeDialog = dialog;
        dialog.Closed += (_, _) =>
        {
            // Dropping the content on close detaches the controls so the same elements can be
            // placed in another dialog.
            dialog.Content = null;
            if (_activeDialog == dialog)
                _activeDialog = null;
        };
        return dialog;
    }

    private ScrollViewer Scroll(StackPanel content) =>
        new() { Content = content, MaxHeight = Math.Clamp(XamlRoot.Size.Height - 230, 240, 650),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

    private async void OnCreate(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => await EditStyle(null);

    private async Task EditStyle(StyleLibraryStyle? current)
    {
        var name = new TextBox { Header = "风格名称", Text = current?.Name ?? "", PlaceholderText = "例如：复古胶片城市漫步", MaxLength = 80 };
        var summary = new TextBox { Header = "风格描述", Text = current?.BaseSummary ?? "", Height = 180, AcceptsReturn = true,
            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, PlaceholderText = "描述颜色、轮廓、材质、摄影氛围和想保留的视觉特征。", MaxLength = 4000 };
        if (await Dialog(current == null ? "新建风格" : "编辑风格", new StackPanel { Spacing = 12, Children = { name, summary } }, "保存").ShowAsync().AsTask().ConfigureAwait(true) != ContentDialogResult.Primary) return;
        if (string.IsNullOrWhiteSpace(name.Text) || string.IsNullOrWhiteSpace(summary.Text)) { Status.Text = "请填写名称和描述。"; return; }
        await SafeAction(async () =>
        {
            var client = _client!;
            var saved = current == null ? await client.CreateAsync(name.Text, summary.Text, _lifetime!.Token) : await client.UpdateAsync(current.StyleId, name.Text, summary.Text, _lifetime!.Token);
            UpdateStyle(saved);
            await ShowDetail();
            Status.Text = current == null ? "空风格已创建。" : "基础风格已保存。";
        }, "保存风格");
    }

#if false // second copy of EditSummary: the page builds the one in StyleLibraryPage.EditDialog.cs
    private async Task EditSummary(StyleLibraryStyle style)
    {
        var summary = new TextBox { Text = style.BaseSummary, Height = 220, AcceptsReturn = true,
            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, MaxLength = 4000 };
        if (await Dialog("编辑基础描述", summary, "保存").ShowAsync() != ContentDialogResult.Primary) return;
        if (string.IsNullOrWhiteSpace(summary.Text)) { Status.Text = "基础描述不能为空。"; return; }
        await SafeAction(async () =>
        {
            var updated = await _client!.UpdateAsync(style.StyleId, style.Name, summary.Text, _lifetime!.Token);
            UpdateStyle(updated);
            await ShowDetail();
            Status.Text = "基础描述已保存，默认风格参考会使用新版本。";
        }, "保存基础描述");
    }
#endif

    private async Task ExtractDialog(bool analysis = false, int newAnalysisDepth = 5)
    {
        var note = new TextBox { Header = "补充提示（可选）", PlaceholderText = "例如：偏都市冷感，避免写成海边度假感。", Height = 100, AcceptsReturn = true,
            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, MaxLength = 800 };
        var images = new NumberBox { Header = "参考图数", Minimum = 1, Maximum = 20, Value = 10, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact };
        var depth = new NumberBox { Header = "基础风格深度", Minimum = 3, Maximum = 10, Value = 5, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact };
        var button = Dialog("提取风格描述", new StackPanel { Spacing = 12, Children = { note, images, depth } }, "开始提取");
        button.SecondaryButtonText = "清空重新构建";
        var reset = false;
        // The secondary button closes the dialog; its reset is confirmed once the dialog has
        // closed. A confirmed reset is sent with the extract request; without it the AI action
        // still needs its own confirmation.
        var result = await button.ShowAsync();
        if (result == ContentDialogResult.Secondary) reset = await ConfirmReset("清空风格描述", "只会重建基础描述，照片和 Hero 会保留。旧版本不会被删除。", this);
        if (result != ContentDialogResult.Primary && !reset || _selected is not { } style) return;
        if (!reset && !await AppDialog.ConfirmAsync(XamlRoot, "提交风格分析任务", "\u63d0\u4ea4\u4ee5\u4e0b\u53c2\u8003\u56fe\u7528\u4e8e\u63d0\u53d6\u98ce\u683c\u63cf\u8ff0\u3002\u6d41\u7a0b\u53ea\u589e\u52a0\u98ce\u683c\u7248\u672c\uff0c\u4e0d\u76f4\u63a5\u521b\u5efa\u89c6\u9891\u4efb\u52a1\u3002\u8fdb\u5165\u7ebf\u4e0a AI \u670d\u52a1\u540e\u5b8c\u6210\u6216\u5931\u8d25\u8ba1\u4e00\u9879\u7edf\u8ba1\u4efb\u52a1\u3002", "提交")) return;
        await SafeAction(async () =>
        {
            var job = await _client!.ExtractAsync(style.StyleId, note.Text, (int)images.Value, (int)depth.Value, reset, _lifetime!.Token);
            if (reset) ShowProcessing("正在清空重建", analysis ? "基础描述重置后会立即提交附加分析。" : "后台会重新提取描述并逐步保存。总任务会显示在软件右下角。", "清空重建");
            else if (analysis) ShowProcessing("正在写入基础描述", "文本已完成，附加分析任务正在提交。", "新增分析");
            else ShowProcessing("正在等待基础描述", "最长约 30 分钟。未完成前仍是当前版本。", "提取风格");
            // 后端一旦接受请求就写入任务 ID；这里保存 ID，页面随后离开也能在任务中心找回。
            Services.LastBackgroundTaskId = job.JobId;
            Services.SaveSettings();
            await WaitSummary(style, job, analysis, newAnalysisDepth);
        }, reset ? "清空重建风格描述" : "提取风格描述", errorText: text => Services.ExplainResponse(new HttpRequestException(text, null, System.Net.HttpStatusCode.InternalServerError), _toolDescription, _toolPendingHint));
    }

    private async Task AccessoryDialog(StyleLibraryItem item)
    {
        var prompt = new TextBox { Header = "单品描述", PlaceholderText = "描述颜色、版型、结构、材质、金属件或精致细节。图片不可用时按此描述生成。", Height = 150, AcceptsReturn = true,
            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, MaxLength = 1200 };
        var scene = new TextBox { Header = "摄影场景（可选）", PlaceholderText = "例如：无人太平洋海岸、咖啡桌一角、极简铝门道具。留空时程序会避免真人。", Height = 84, AcceptsReturn = true,
            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, MaxLength = 800 };
        var depth = new NumberBox { Header = "基础描述深度", Minimum = 2, Maximum = 6, Value = item.DescriptionDepth, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact };
        const string extractOption = "让系统提取描述";
        var button = Dialog("编辑穿搭参考", new StackPanel { Spacing = 12, Children = { prompt, scene, depth } }, extractOption);
        button.SecondaryButtonText = "保存手动描述";
        var action = await button.ShowAsync();
        // Any closing other than the two buttons cancels; the primary button asks for extraction,
        // so its description may stay empty.
        if (action == ContentDialogResult.None || _selected is not { } style) return;
        if (action == ContentDialogResult.Secondary && string.IsNullOrWhiteSpace(prompt.Text))
        {
            Status.Text = "请填写单品描述。";
            return;
        }
        await SafeAction(() =>
        {
            // The save is started without awaiting it, so the status text is set before the upsert
            // finishes.
            _ = UpsertPolicyAsync(style.StyleId, AccessoryPolicy.Save(item, prompt.Text, scene.Text, action == ContentDialogResult.Primary
                ? AccessoryDescriptionMode.AiAnalysis : AccessoryDescriptionMode.UserProvided, (int)depth.Value), "保存穿搭参考");
            Status.Text = "穿搭参考已保存；历史不会自动改变。";
            return Task.CompletedTask;
        }, "保存穿搭参考");
    }

    private async Task EditItemPolicy(StyleLibraryStyle style)
    {
        var items = StyleGenerationPolicy.FromProfile(JsonSerializer.Deserialize<JsonElement>(style.ProfileJson)).AccessoryPolicies;
        var selected = new ComboBox { Header = "要编辑的穿搭参考", Width = 420 };
        foreach (var item in items) selected.Items.Add(item.Name + "　" + StylePreview.Number(item.ImportanceWeight) + "%参考");
        // When accessory policies exist, the first one opens directly in the edit dialog and the
        // create form is not shown.
        if (items.Count > 0)
        {
            selected.SelectedIndex = 0;
            await AccessoryDialog(items[0]);
            return;
        }
        var name = new TextBox { Header = "单品名称", PlaceholderText = "例如：金属扣装饰开襟衬衫", Text = "深卡其亮面长风衣" };
        var category = new ComboBox { Header = "单品类型" };
        foreach (var option in new[] { "外套风衣", "上衣", "裙装", "裤装", "鞋履", "包袋", "配饰", "头饰", "首饰", "耳饰", "项链", "手链", "手表", "眼镜", "帽子", "腰带", "手套", "围巾", "其他" })
            category.Items.Add(option);
        category.SelectedItem = "外套风衣";
        var prompt = new TextBox { Header = "手动描述（选择手动描述时是必填）", Height = 150, AcceptsReturn = true,
            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, MaxLength = 1200, Text = "抓皱处理的深卡其亮面长风衣，拉链前扣，半宽收腰，正面明显 V 领，左侧单排对襟，腰下双侧贴袋，横开口，垂直大袋盖，合成皮草胸兜，长条形腰带，橙色全金属单插片金属扣和外扣，后背无分割缝，圆领，宽肩线，明确肩点。" };
        var scene = new TextBox { Header = "像片摄影场景（可选）", Text = "无人太平洋海岸，灰白磨砂混凝土平面，单个橙色卷烟，裁切烟盒，点燃的香火，金属打火机", Height = 96, AcceptsReturn = true,
            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, MaxLength = 800 };
        var weight = new Slider { Header = "单品参考权重（未被穿搭图覆盖时按此表达）", Minimum = 0.05, Maximum = 1, Value = 0.70 };
        const string extractOption = "让系统提取描述";
        var create = Dialog("新增穿搭参考", new StackPanel { Spacing = 12, Children = { name, category, prompt, scene, weight } }, extractOption);
        create.SecondaryButtonText = "保存手动描述";
        var action = await create.ShowAsync();
        if (action == ContentDialogResult.None || _selected is not { } currentStyle) return;
        if (action == ContentDialogResult.Secondary && string.IsNullOrWhiteSpace(prompt.Text))
        {
            Status.Text = "手动描述为必填项。";
            return;
        }
        if (string.IsNullOrWhiteSpace(name.Text)) { Status.Text = "请填写穿搭参考名称。"; return; }
        await SafeAction(() =>
        {
            _ = UpsertPolicyAsync(currentStyle.StyleId, AccessoryPolicy.Create(name.Text, (string?)category.SelectedItem, prompt.Text, scene.Text, action == ContentDialogResult.Primary
                ? AccessoryDescriptionMode.AiAnalysis : AccessoryDescriptionMode.UserProvided, weight.Value), "保存穿搭参考");
            Status.Text = "穿搭参考已保存；历史不会自动改变。";
            return Task.CompletedTask;
        }, "保存穿搭参考");
    }
}
