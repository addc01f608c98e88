/*
 * Runs the background manager dialog for one style. ShowBackgroundManagement builds the controls
 * and state once per style, and every later change (selection, job update, server edit) repaints
 * through RefreshSourcePhotos. Server edits return a whole updated style, which
 * ApplyBackgroundChange pushes into the open, listed and running-job copies. Extraction takes two
 * clicks in PrepareBackgroundBatchAsync: it fetches the style again, drops photos already
 * extracted, claims the rest, downloads each source and builds a BackgroundJobState before
 * starting RunBackgroundJobAsync. Preview loads carry a version number so that only the latest one
 * writes the image.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

// The background manager (背景管理): its dialog, the state RefreshSourcePhotos draws from, and the
// actions of its buttons. Extraction claims the chosen photos, prepares their sources and hands
// them to RunBackgroundJobAsync.
public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// The style the manager shows. Each server update replaces it, so later actions work from the
    /// fresh copy.
    /// </summary>
    StyleLibraryStyle? _current;
    /// <summary>
    /// Ids of the checked photos. SelectedPhotos returns them in the style's photo order, not the
    /// order they were checked, and drops ids the style no longer has.
    /// </summary>
    readonly HashSet<string> _selectedPhotoIds = new(StringComparer.Ordinal);
    /// <summary>
    /// The photo the preview should follow; it is cleared when the manager opens for a new style.
    /// </summary>
    string? _primaryPhotoId;
    /// <summary>
    /// _confirmArmed is set by the first extract click and cleared by the second or by
    /// ResetBackgroundConfirmation. _preparing blocks another extraction while claims and downloads
    /// are in flight.
    /// </summary>
    bool _confirmArmed, _preparing;
    // Bumped for each source preview load, so a slower older load never replaces a newer one.
    int _sourceVersion;
    /// <summary>
    /// Non-null only while the dialog is open; together with _current it decides between a repaint
    /// and a rebuild.
    /// </summary>
    ContentDialog? _backgroundDialog;
    /// <summary>
    /// These controls are assigned in ShowBackgroundManagement before the dialog shows, hence the
    /// null! initialisers; code that reads them assumes the manager has been opened.
    /// </summary>
    TextBlock _sourceTitle = null!, _sourceCaption = null!, _status = null!;
    StackPanel _sourceStrip = null!, _activeHost = null!, _backgroundsHost = null!, _batchHost = null!;
    Image _sourcePreview = null!;
    ProgressBar _progress = null!;
    Button _extractButton = null!;

    /// <summary>
    /// Empty when no style is open.
    /// </summary>
    StyleLibraryPhoto[] SelectedPhotos => _current?.Photos.Where(photo => _selectedPhotoIds.Contains(photo.PhotoId)).ToArray() ?? [];

    // The preview follows the primary photo while it is still selected, else the first selected one.
    StyleLibraryPhoto? _primaryPhoto => _current?.Photos.FirstOrDefault(photo => photo.PhotoId == _primaryPhotoId && _selectedPhotoIds.Contains(photo.PhotoId))
        ?? SelectedPhotos.FirstOrDefault();

    void CloseModal() => _activeDialog?.Hide();

    // After the manager saved a background, the style's detail opens on the saved copy.
    void ShowStyleDetail(StyleLibraryStyle style)
    {
        _selected = style;
        _photoId = null;
        // The detail task is discarded, so this returns before the detail is drawn.
        _ = ShowDetailSafe();
    }

    // Shows the manager for the style, or redraws it when it is already open for that style (a job
    // update repaints through here).
    void ShowBackgroundManagement(StyleLibraryStyle style, BackgroundJobState state, string prompt, CancellationToken token)
    {
        // Returns without drawing once the caller's token is cancelled.
        if (token.IsCancellationRequested) return;
        // Same style with the dialog open: only the contents are repainted, keeping the selection
        // and confirmation state. Any other case rebuilds everything below.
        if (_backgroundDialog is not null && _current?.StyleId == style.StyleId)
        {
            RefreshSourcePhotos();
            return;
        }
        _current = style;
        // Selection, primary photo and both flags are reset so nothing carries over from the
        // previous style.
        _selectedPhotoIds.Clear();
        _primaryPhotoId = null;
        _confirmArmed = _preparing = false;
        _sourceTitle = Text("选择来源照片", 14);
        _sourceStrip = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        _sourcePreview = new Image { Width = 180, Height = 240, Stretch = Stretch.Uniform };
        _sourceCaption = Text("", 12);
        _status = Text("", 12);
        _status.TextWrapping = TextWrapping.Wrap;
        _activeHost = new StackPanel { Spacing = 8 };
        _backgroundsHost = new StackPanel { Spacing = 10 };
        _batchHost = new StackPanel { Spacing = 4, Visibility = Visibility.Collapsed };
        _progress = new ProgressBar { IsIndeterminate = true, Visibility = Visibility.Collapsed };
        _extractButton = new Button { Content = "抽取背景 · 50 分", Style = (Style)Application.Current.Resources["PrimaryActionButtonStyle"] };
        // The prompt is captured here, so every extraction from this dialog uses the prompt passed
        // when it was built; the repaint path above never changes it.
        _extractButton.Click += async (_, _) => await PrepareBackgroundBatchAsync(prompt);
        var panel = new StackPanel { Spacing = 12, MinWidth = 640 };
        panel.Children.Add(_sourceTitle);
        panel.Children.Add(new ScrollViewer { Content = _sourceStrip, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled });
        panel.Children.Add(_sourcePreview);
        panel.Children.Add(_sourceCaption);
        panel.Children.Add(_extractButton);
        panel.Children.Add(_progress);
        panel.Children.Add(_status);
        panel.Children.Add(_batchHost);
        panel.Children.Add(Text("当前背景", 14));
        panel.Children.Add(_activeHost);
        panel.Children.Add(Text("已抽取的背景", 14));
        panel.Children.Add(_backgroundsHost);
        // The field is set before the handlers below so the Closed lambda can compare against this
        // exact instance.
        var dialog = _backgroundDialog = Dialog($"背景管理 · {style.Name}", Scroll(panel));
        dialog.CloseButtonText = "关闭";
        dialog.Closed += OnBackgroundDialogClosed;
        // Clears the field only if it still points at this dialog, so closing an older dialog
        // after a newer one opened keeps the newer reference.
        dialog.Closed += (_, _) => { if (_backgroundDialog == dialog) _backgroundDialog = null; };
        // Job progress then repaints the manager through RefreshSourcePhotos.
        BackgroundJobChanged += RefreshSourcePhotos;
        RefreshSourcePhotos();
        // ShowAsync is not awaited, so this method returns while the dialog is still open.
        _ = dialog.ShowAsync();
    }

    /// <summary>
    /// The next extract click asks for confirmation again.
    /// </summary>
    void ResetBackgroundConfirmation() => _confirmArmed = false;

    async Task LoadSelectedSourcePhotoAsync(CancellationToken token)
    {
        // The counter is bumped before the early return, so even a load that gives up invalidates
        // older ones. Example: load 3 starts, then load 4; when 3 finishes, 3 != 4 and its bitmap
        // is dropped.
        var version = ++_sourceVersion;
        if (_current is not { } style || _primaryPhoto is not { } photo || _client is not { } client) return;
        try
        {
            var path = await client.PhotoAsync(style.StyleId, photo, false, token);
            if (token.IsCancellationRequested || version != _sourceVersion) return;
            var bitmap = await LocalBitmap.LoadAsync(path, 600, token);
            if (token.IsCancellationRequested || version != _sourceVersion) return;
            _sourcePreview.Source = bitmap;
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Services.Logger.Write("背景管理：来源照片预览失败：" + ex.Message);
            // Only the latest load writes the failure into the caption; older failures are only
            // logged.
            if (version == _sourceVersion) _sourceCaption.Text = "来源照片预览读取失败。";
        }
    }

    async Task LoadBackgroundThumbnailAsync(Image image, StyleBackground background, CancellationToken token)
    {
        // No version check is done here; each thumbnail writes to its own Image.
        if (_current is not { } style || _client is not { } client) return;
        try
        {
            var path = await client.BackgroundThumbnailAsync(style.StyleId, background, token);
            if (token.IsCancellationRequested) return;
            image.Source = await LocalBitmap.LoadAsync(path, 400, token);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Services.Logger.Write("背景管理：背景缩略图读取失败：" + ex.Message); }
    }

    async void ShowBackgroundPreview(StyleBackground background)
    {
        if (_current is not { } style || _client is not { } client) return;
        try
        {
            var path = await client.BackgroundAsync(style.StyleId, background, _lifetime.Token);
            // CheckSession runs after each server await in this file, before the result is used.
            CheckSession();
            _ = ImageViewer.ShowAsync(XamlRoot, path, "风格背景");
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { _status.Text = "打开背景失败：" + ex.Message; }
    }

    // A changed style from the manager replaces the open, listed and running-job copies.
    void ApplyBackgroundChange(StyleLibraryStyle updated, string message)
    {
        // _current must change first so that the RefreshSourcePhotos below draws the updated
        // backgrounds.
        _current = updated;
        // A running job for the same style is given the new copy as well.
        if (_backgroundJob is { } running && running.StyleId == updated.StyleId) running.Updated = updated;
        _selected = updated;
        UpdateStyle(updated);
        UpdateLibraryCounts();
        RefreshSourcePhotos();
        _status.Text = message + PublicBackgroundSyncHint(updated.StyleId);
    }

    async void SetActiveBackground(StyleBackground background)
    {
        if (_current is not { } style || _client is not { } client) return;
        try
        {
            // The server returns the whole updated style, and it replaces every local copy.
            var updated = await client.SetActiveBackgroundAsync(style.StyleId, background.BackgroundId, _lifetime.Token);
            CheckSession();
            ApplyBackgroundChange(updated, "已设为当前背景。");
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Services.Logger.Write("背景管理：切换背景失败：" + ex); _status.Text = "切换背景失败：" + ex.Message; }
    }

    // The first click asks for confirmation on the button itself; the second deletes.
    async void DeleteBackground(StyleBackground background, Button button)
    {
        // The armed state lives in the button's Tag, so each background row's button is armed on
        // its own.
        if (button.Tag as string != "confirmed") { button.Tag = "confirmed"; button.Content = "确认删除"; _status.Text = "再点一次删除这张背景；已扣的抽取费用不退。"; return; }
        if (_current is not { } style || _client is not { } client) return;
        try
        {
            var updated = await client.DeleteBackgroundAsync(style.StyleId, background.BackgroundId, _lifetime.Token);
            CheckSession();
            ApplyBackgroundChange(updated, "背景已删除。");
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Services.Logger.Write("背景管理：删除背景失败：" + ex); _status.Text = "删除背景失败：" + ex.Message; }
    }

    // A generated background whose save failed is saved again from its file, without a new charge.
    void ResaveBackground(BackgroundJobItem item)
    {
        // Does nothing without a job or a client; the retry runs detached.
        if (_backgroundJob is { } job && _client is { } client)
            _ = RetrySaveBackgroundAsync(job, item, client, _lifetime.Token);
    }

    // The extract button: the first click arms the charge, the second claims the photos, prepares
    // their sources and starts the job. Claims not handed to a job are released again.
    async Task PrepareBackgroundBatchAsync(string prompt)
    {
        // Ignored while a job runs, while a preparation is under way, or without a style or
        // client.
        if (_backgroundJob?.Running == true || _preparing || _current is not { } current || _client is not { } client) return;
        var photos = SelectedPhotos;
        if (photos.Length == 0) return;
        // Math.Max keeps the remainder at zero when the style already holds PageSize or more
        // backgrounds. Example: with a cap of 12 and 10 saved, 2 remain, so selecting 3 is refused
        // before any charge.
        var remaining = Math.Max(0, PageSize - (current.Backgrounds?.Count ?? 0));
        if (photos.Length > remaining) { _status.Text = $"当前已有 {current.Backgrounds?.Count ?? 0} 张背景，最多还能抽 {remaining} 张；请减少选择。"; return; }
        // The first valid click only arms and repaints; the checks above run on both clicks.
        if (!_confirmArmed) { _confirmArmed = true; RefreshSourcePhotos(); return; }
        // Disarm and mark preparing before the first await, so a click during the network calls
        // stops at the guard.
        _confirmArmed = false;
        _preparing = true;
        RefreshSourcePhotos();
        var styleId = current.StyleId;
        // Background ids granted by the server but not yet owned by a job; the catch blocks
        // release them.
        var orphanClaims = new List<string>();
        try
        {
            // Photos extracted since the manager opened are dropped before anything is claimed.
            var latest = await client.GetAsync(styleId, _lifetime.Token);
            CheckSession();
            // Photo ids that already have a background in the fresh copy.
            var extracted = (latest.Backgrounds ?? []).Select(background => background.PhotoId).ToHashSet(StringComparer.Ordinal);
            // Both the field and the local take the fresh copy, so the photo positions below and
            // later repaints use it.
            _current = current = latest;
            photos = photos.Where(photo => !extracted.Contains(photo.PhotoId)).ToArray();
            _selectedPhotoIds.RemoveWhere(extracted.Contains);
            if (photos.Length == 0) { _preparing = false; RefreshSourcePhotos(); _status.Text = "选择的照片已经抽取过，未提交，也未扣费。"; return; }
            // A blank prompt falls back to the built default.
            var focus = string.IsNullOrWhiteSpace(prompt) ? StyleBackgroundPlatePrompt.Build() : prompt;
            // Validation runs before the claim, so a rejected prompt throws into the catch with
            // nothing claimed.
            PhotoEnglish.Validate(focus);
            // Each photo gets a new GUID in "N" form (32 hex digits, no dashes), which names both
            // its claim and its output file.
            var intents = photos.Select(photo => (photo, backgroundId: Guid.NewGuid().ToString("N"))).ToArray();
            var claim = await client.ClaimBackgroundsAsync(styleId, intents.Select(item => new StyleBackgroundClaimItem(item.photo.PhotoId, item.backgroundId)).ToArray(), _lifetime.Token);
            // A null claim keeps every intent and records nothing to release; otherwise only
            // granted photos stay, and their ids count as orphans until the job takes them.
            if (claim is not null)
            {
                var granted = claim.Granted.ToHashSet(StringComparer.Ordinal);
                intents = intents.Where(item => granted.Contains(item.photo.PhotoId)).ToArray();
                orphanClaims.AddRange(intents.Select(item => item.backgroundId));
                if (intents.Length == 0) { _preparing = false; RefreshSourcePhotos(); _status.Text = "选择的照片都已被抽取或占用，未提交，也未扣费。"; return; }
            }
            CheckSession();
            var items = new List<BackgroundJobItem>();
            // Sources are fetched one at a time; a failure part way leaves the claims in
            // orphanClaims to be released.
            for (var index = 0; index < intents.Length; index++)
            {
                var (photo, backgroundId) = intents[index];
                _status.Text = $"正在准备来源照片 {index + 1}/{intents.Length}…";
                var source = await client.PhotoAsync(styleId, photo, false, _lifetime.Token);
                CheckSession();
                var output = Path.Combine(AppPaths.RootDirectory, "style-backgrounds", backgroundId + ".jpg");
                Directory.CreateDirectory(Path.GetDirectoryName(output)!);
                // The last argument is the photo's 1-based position in the fresh photo list; a
                // photo not found would give FindIndex's -1, that is 0.
                items.Add(new BackgroundJobItem(backgroundId, photo.PhotoId, photo.Sha256, source, output,
                    current.Photos.ToList().FindIndex(p => p.PhotoId == photo.PhotoId) + 1));
            }
            var job = new BackgroundJobState(styleId, items, focus);
            // The job owns the claims from here on.
            orphanClaims.Clear();
            _backgroundJob = job;
            _preparing = false;
            // The job runs detached, and the method returns once it has started.
            _ = RunBackgroundJobAsync(job, client);
            RefreshSourcePhotos();
        }
        catch (OperationCanceledException)
        {
            // Cancellation releases the claims without a repaint or a status message.
            _preparing = false;
            await ReleaseBackgroundClaimsAsync(client, styleId, orphanClaims);
        }
        catch (Exception ex)
        {
            // Other failures release the claims, repaint and show the error.
            _preparing = false;
            await ReleaseBackgroundClaimsAsync(client, styleId, orphanClaims);
            RefreshSourcePhotos();
            _status.Text = "准备背景抽取失败：" + ex.Message;
        }
    }
}
