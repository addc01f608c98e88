/*
 * Loads and follows the account's portrait job, fetches and checks the price quote, and fills the
 * reference image slots from disk or the model library. Each async operation captures _epoch and
 * the lifetime token first and calls CheckCurrent after every await, so a page or account switch
 * ends it with an OperationCanceledException that is caught silently. Each finally block clears
 * _working only when the epoch is unchanged. AdoptJob is where a fetched job becomes page state,
 * and TrackAsync keeps polling it while it is pending. A reference image passes ReadSourceAsync
 * (type, size, SHA-256) and ValidateTotal (combined cap) before SetSource records it in a slot.
 */
using System.Security.Cryptography;
using AIVideoStudio.App.Pages;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using GridLength = Microsoft.UI.Xaml.GridLength;
using GridUnitType = Microsoft.UI.Xaml.GridUnitType;
using HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment;
using Stretch = Microsoft.UI.Xaml.Media.Stretch;
using TextWrapping = Microsoft.UI.Xaml.TextWrapping;
using VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment;

namespace AIVideoStudio.App.Views;

/// <summary>原创完整数字人工作台：四张参考 → 同人物头肩/全身六视图 → 付费透明核对 → 一次保存。</summary>
public sealed partial class DigitalHumanStudioPage : Page
{
    /// <summary>
    /// Rebuilds the result grid. Stacked mode uses one star column and two auto rows, with head
    /// above body. Otherwise it uses two equal star columns in one auto row, with head on the left.
    /// </summary>
    private void ConfigureResultColumns(bool stacked)
    {
        // Nothing is laid out until the grid holds both result panels.
        if (_resultColumns.Children.Count < 2) return;
        // Clearing both definition lists first keeps repeated calls from piling up extra rows or
        // columns.
        _resultColumns.ColumnDefinitions.Clear();
        _resultColumns.RowDefinitions.Clear();
        if (stacked)
        {
            _resultColumns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _resultColumns.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _resultColumns.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetColumn(_headResultPanel, 0); Grid.SetRow(_headResultPanel, 0);
            Grid.SetColumn(_bodyResultPanel, 0); Grid.SetRow(_bodyResultPanel, 1);
        }
        else
        {
            _resultColumns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _resultColumns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _resultColumns.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetColumn(_headResultPanel, 0); Grid.SetRow(_headResultPanel, 0);
            Grid.SetColumn(_bodyResultPanel, 1); Grid.SetRow(_bodyResultPanel, 0);
        }
        // A single stacked column gives each image the full width, so the height cap is raised
        // from 420 to 520.
        _headImage.MaxHeight = stacked ? 520 : 420;
        _resultImage.MaxHeight = stacked ? 520 : 420;
    }

    // Shared scroll configuration: full width (controls spanning the whole column), no horizontal bar.
    private static void ConfigureScroll(ScrollViewer scroll, UIElement content)
    {
        scroll.Content = content;
        scroll.HorizontalScrollMode = ScrollMode.Disabled;
        scroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
    }
    /// <summary>
    /// Muted text uses the secondary brush and strong text is semibold. Wrapping is always on, so
    /// long status strings never widen the column.
    /// </summary>
    private static TextBlock Text(string value, double size, bool muted = false, bool strong = false) => new()
    { Text = value, FontSize = size, TextWrapping = TextWrapping.Wrap, Foreground = ResourceBrush(muted ? "TextSecondaryOnGlassBrush" : "TextPrimaryOnGlassBrush"), FontWeight = strong ? FontWeights.SemiBold : FontWeights.Normal };
    private static Button Button(string label) => new()
    { Content = label, MinHeight = 36, Style = ResourceStyle("GlassButtonStyle"), HorizontalAlignment = HorizontalAlignment.Stretch };
    /// <summary>
    /// A missing key, or a resource that is not a Brush, yields a transparent brush instead of an
    /// exception, so the text still lays out but is invisible.
    /// </summary>
    private static Brush ResourceBrush(string key) => Application.Current.Resources.TryGetValue(key, out var value) && value is Brush brush ? brush : new SolidColorBrush(Colors.Transparent);
    /// <summary>
    /// Returns null when the key is absent or is not a Style, which leaves the button with its
    /// default style.
    /// </summary>
    private static Style? ResourceStyle(string key) => Application.Current.Resources.TryGetValue(key, out var value) ? value as Style : null;

    /// <summary>
    /// Throws when the session is no longer current, when the epoch captured at the start no longer
    /// matches _epoch, or when the page lifetime is cancelled. Callers catch
    /// OperationCanceledException without a message, so stale continuations drop out before
    /// touching the UI.
    /// </summary>
    private void CheckCurrent(int epoch)
    {
        if (!IsSessionCurrent || epoch != _epoch || _lifetime.IsCancellationRequested)
            throw new OperationCanceledException("页面或账号已切换。");
    }

    private async Task InitializeAsync()
    {
        var epoch = _epoch;
        var ct = _lifetime.Token;
        _working = true; UpdateControls();
        try
        {
            CheckCurrent(epoch);
            // When editing a library model, the stored job is never read. The saved look is shown,
            // the quote is loaded, and the method returns before the final quote load further
            // down.
            if (_editTarget is { } existing)
            {
                // The edit path counts as recovered at once; on the job path the flag is set only
                // after ReadAsync succeeds.
                _recoveryReady = true;
                await ApplyEditTargetAsync(existing, epoch, ct);
                if (IsSessionCurrent && epoch == _epoch && !ct.IsCancellationRequested) await LoadQuoteAsync();
                return;
            }
            var job = await _client.ReadAsync(ct);
            CheckCurrent(epoch);
            _recoveryReady = true;
            AdoptJob(job);
            // A model passed to UseSourceModelAsync before the page loaded is applied here only if
            // no job is pending. It is discarded in both cases.
            if (_initialSource is { } st)
            {
                if (job?.IsPending == true) _status.Text = "原任务仍在制作中；先查询原任务，再使用所选模特制作新的数字人。";
                else await ApplyModelSourceAsync(st.Model, st.Path, epoch, ct);
                _initialSource = null;
            }
            // The image loads are started without awaiting, so initialization can finish and clear
            // _working while they run.
            if (job?.Status == "SUCCEEDED") _ = LoadResultAsync(job, false);
            if (job?.HeadResult is not null) _ = LoadHeadAsync(job, false);
            if (job?.IsPending == true) StartTracking();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) when (IsSessionCurrent && epoch == _epoch)
        { _recoveryReady = false; _status.Text = "制作记录尚未读取，不能安全开始新任务：" + ex.Message; }
        finally
        {
            // Only the run that still owns the epoch resets the busy flag, so a newer run's busy
            // state is left alone.
            if (epoch == _epoch)
            {
                _working = false;
                UpdateControls();
            }
        }
        // The quote is fetched after the busy flag is cleared, and even when the job read failed,
        // so the price can still appear. It is skipped if the session moved on.
        if (IsSessionCurrent && epoch == _epoch && !ct.IsCancellationRequested) await LoadQuoteAsync();
    }

    private async Task LoadQuoteAsync()
    {
        if (!IsSessionCurrent || _lifetime.IsCancellationRequested) return;
        var epoch = _epoch;
        var ct = _lifetime.Token;
        // The refresh button is disabled while the request is in flight so it cannot be started
        // twice at once.
        _quoteRefresh.IsEnabled = false;
        try
        {
            _quoteText.Text = "正在获取制作费用…";
            var quote = await _client.GetDigitalHumanCapabilitiesAsync(ct);
            CheckCurrent(epoch);
            // The returned quote is stored before it is checked, so a quote that fails the checks
            // still replaces the previous one.
            _quote = quote;
            // A quote is shown as usable only when every field matches exactly: profile
            // "digital-human-v1", head 50 + body 150 = total 200, body retry 150, at least four
            // images, and no-reference generation supported. Any other value, such as a total of
            // 210, shows the unavailable text.
            if (quote is not null && quote.Available &&
                quote.Profile == "digital-human-v1" &&
                quote.PriceCent == 200 &&
                quote.MaxImages >= 4 && quote.SupportsWithoutReference &&
                quote.HeadPriceCent == 50 &&
                quote.BodyPriceCent == 150 &&
                quote.BodyRetryPriceCent == 150)
            {
                _quoteText.Text = $"头肩 {quote.HeadPriceCent} 分 + 全身 {quote.BodyPriceCent} 分 = {quote.PriceCent} 分";
                _quoteDetail.Text = QuoteDetailText();
            }
            else
            {
                _quoteText.Text = "完整数字人制作暂不可用";
                _quoteDetail.Text = "云端尚未提供可用的完整数字人报价。可调整方案、查看原任务；制作按钮暂不可用。";
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) when (IsSessionCurrent && epoch == _epoch)
        {
            // A failed fetch clears _quote, unlike a quote that merely fails the checks.
            _quote = null;
            _quoteText.Text = "暂未取得完整数字人报价";
            _quoteDetail.Text = "制作按钮暂不可用。可点“重新获取报价”：" + ex.Message;
        }
        finally
        {
            if (epoch == _epoch)
                UpdateControls();
        }
    }

    private void AdoptJob(ModelPortraitJob? job)
    {
        // Compares job ids. Null to null counts as unchanged, and any switch to or from null
        // counts as a change.
        var changed = _job?.JobId != job?.JobId;
        _job = job;
        if (changed)
        {
            _headSaved = false;
            // The request counters are advanced whenever the job identity changes. Together with
            // clearing the paths, hashes and images, this resets every result and head display
            // tied to the old job.
            _resultRequest++;
            _headRequest++;
            _loadingResult = _headLoading = false;
            _resultPath = _headPath = null;
            _displayedResultJob = _verifiedSha = _displayedHeadJob = _verifiedHeadSha = "";
            _resultImage.Source = null; _headImage.Source = null;
            _resultSelector.SelectedIndex = 0;
            if (job is null) _generated = null;
            // The form is refilled only when the snapshot does not already belong to this job. If
            // the page just submitted job A and its snapshot holds A, the user's slots stay. If
            // the page opens on job B with no snapshot, the slots are cleared, the spec, identity,
            // consent and name come from B, and a new snapshot is recorded.
            if (job is not null && (_generated is null || _generated.JobId != job.JobId))
            {
                foreach (var s in _slots.Values) SetSource(s, null);
                // Jobs without a digital-human spec get a default spec that carries only the job's
                // gender.
                ApplySpec(job.DigitalHuman ?? new DigitalHumanSpec { Gender = job.Gender });
                Select(_identity, job.IdentityMode);
                _authorized.IsChecked = job.PortraitAuthorized;
                if (!string.IsNullOrWhiteSpace(job.Name)) _name.Text = job.Name;
                _generated = new GenerationSnapshot(job.JobId, job.DigitalHuman, job.IdentityMode, SnapshotSources());
            }
        }
        // The title and status are rewritten on every call, even for the same job, so each poll
        // refreshes the text.
        _resultTitle.Text = job is { IsDigitalHuman: false } ? "旧版六宫格头肩结果" : "完整数字人生成结果";
        _status.Text = job is null ? "选择参考人物，或直接生成新五官；设定身形与妆造后统一制作。" : JobMessage(job);
        if (job?.Status == "FAILED") _resultMessage.Text = "制作失败，原任务记录已保留。修改方案后可明确点击重新制作，费用以底部报价为准。";
        if (job?.IsPending == true) _resultMessage.Text = job.IsDigitalHuman
            ? "原完整数字人任务正在制作。关闭页面后后台仍会继续；本页只查询该任务。"
            : "原旧版头肩任务尚未完成，须先确认原任务，不能另开数字人任务绕过。";
        // The callback receives every adopted job, including null.
        _onJob(job);
        UpdateControls();
        // Head loading starts on every call that has a head result, without awaiting.
        if (job?.HeadResult is not null) _ = LoadHeadAsync(job, false);
    }

    private static string JobMessage(ModelPortraitJob job)
    {
        // While a job is pending, a non-blank error text from the server replaces the status-based
        // message.
        if (job.IsPending && !string.IsNullOrWhiteSpace(job.Error)) return job.Error!;
        var kind = job.IsDigitalHuman ? "完整数字人" : "旧版头肩模特";
        // An unrecognised status falls through to the final arm, which asks the user not to
        // resubmit.
        return job.Status switch
        {
            "QUEUED" => kind + "已提交，正在排队。离开页面后后台继续。",
            "GENERATING" => job.IsDigitalHuman ? (job.Stage == "body" ? "头肩六视图已完成，正在制作同人物全身三视图。" : "正在制作头肩六视图，完成后会暂停等待你确认全身。") : "正在制作" + kind + "。离开页面后可重新打开续查。",
            "AWAITING_BODY" => "头肩六视图已完成并计费50分；确认后可继续全身三视图150分。",
            "SUCCEEDED" => job.Saved ? "已保存到我的模特，后续搭配可直接选用。" : kind + "制作完成，正在核对原图。",
            "FAILED" => job.CanRetryDigitalHumanBody ? "头肩六视图已保留，全身三视图失败。可明确付费只继续全身阶段。" : "制作失败：" + (job.Error ?? "原记录已保留。"),
            _ => "正在确认原制作任务，请勿重复提交。",
        };
    }

    /// <summary>
    /// Ensures there is at most one poller. It returns while an earlier tracking task is still
    /// running, and it starts nothing unless the current job is pending and the session is current.
    /// </summary>
    private void StartTracking()
    {
        if (_tracking is { IsCompleted: false }) return;
        if (_job?.IsPending != true || !IsSessionCurrent) return;
        _tracking = TrackAsync(_epoch, _lifetime.Token);
    }

    /// <summary>
    /// Polls every five seconds. Each round refreshes the job, adopts it, and awaits the result
    /// load on success. The loop ends once the job is no longer pending, or when the token, epoch
    /// or session changes.
    /// </summary>
    private async Task TrackAsync(int epoch, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested && IsSessionCurrent && epoch == _epoch)
        {
            try
            {
                var job = await _client.RefreshAsync(ct);
                CheckCurrent(epoch);
                AdoptJob(job);
                if (job.Status == "SUCCEEDED") await LoadResultAsync(job, false);
                if (!job.IsPending) break;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested || epoch != _epoch || !IsSessionCurrent) { break; }
            catch (Exception ex)
            {
                if (ct.IsCancellationRequested || epoch != _epoch || !IsSessionCurrent) break;
                // Other errors keep the loop alive. They are shown in the status and logged, and
                // the next attempt follows the usual delay.
                _status.Text = "原任务已保留，正在恢复查询：" + ex.Message;
                AIVideoStudio.App.Services.Logger.Write("数字人原任务查询：" + ex.Message);
            }
            // The delay observes the token, so closing the page ends the loop immediately instead
            // of after five seconds.
            try { await Task.Delay(TimeSpan.FromSeconds(5), ct); }
            catch (OperationCanceledException) { break; }
        }
    }

    /// <summary>
    /// User-triggered re-query, ignored while another operation holds _working. The stored record
    /// is read first, and the server refresh is requested only for a pending job. The image loads
    /// are awaited here with the true flag, unlike the fire-and-forget loads in initialization.
    /// </summary>
    private async Task RefreshOriginalAsync()
    {
        if (!IsSessionCurrent || _working) return;
        var epoch = _epoch;
        var ct = _lifetime.Token;
        _working = true; UpdateControls();
        try
        {
            var job = await _client.ReadAsync(ct);
            CheckCurrent(epoch);
            _recoveryReady = true;
            if (job?.IsPending == true) { job = await _client.RefreshAsync(ct); CheckCurrent(epoch); }
            AdoptJob(job);
            if (job?.Status == "SUCCEEDED") await LoadResultAsync(job, true);
            if (job?.HeadResult is not null) await LoadHeadAsync(job, true);
            if (job?.IsPending == true) StartTracking();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) when (IsSessionCurrent && epoch == _epoch) { _status.Text = "原任务查询失败：" + ex.Message; }
        finally { if (epoch == _epoch) { _working = false; UpdateControls(); } }
    }

    /// <summary>
    /// Only the first picked path is used. The steps run in order: read and hash, check the
    /// combined size, load a 440-pixel preview, then commit. A failure at any step therefore leaves
    /// the slot as it was.
    /// </summary>
    private async Task ChooseFileAsync(ReferenceSlot slot)
    {
        if (!CanEdit) return;
        var epoch = _epoch; var ct = _lifetime.Token;
        _working = true; UpdateControls();
        try
        {
            var picked = await FilePickerHelpers.PickImagesCheckedAsync(App.MainWindowHandle, true);
            CheckCurrent(epoch);
            // An empty pick simply returns. If the picker reported problems, they are shown one
            // per line.
            if (picked.Paths.Count == 0) { if (picked.Problems.Count > 0) _status.Text = string.Join("\n", picked.Problems); return; }
            var path = picked.Paths[0];
            var source = await ReadSourceAsync(path, null, epoch, ct);
            CheckCurrent(epoch);
            ValidateTotal(slot.Key, source);
            var image = await LocalBitmap.LoadAsync(path, 440, ct);
            CheckCurrent(epoch);
            SetSource(slot, source); slot.Image.Source = image;
            // A local face breaks the link to any library model and switches identity to preserve.
            // It also unchecks portrait authorization, so consent must be given again for the new
            // face.
            if (slot.Key == "face") { _sourceModelId = ""; Select(_identity, "preserve"); _authorized.IsChecked = false; }
            // Choosing makeup or hair references switches the matching presets to "preserve" while
            // _applying is set, and the status says so.
            if (slot.Key == "makeup") { _applying = true; Select(_makeup, "preserve"); _applying = false; _status.Text = "妆容参考已选择，并已切换为按参考图上妆；如改用预设，请在右侧手动改回。当前仍是比例示意，尚未重新制作。"; }
            else if (slot.Key == "hair") { _applying = true; Select(_hairstyle, "preserve"); Select(_hairColor, "preserve"); _applying = false; _status.Text = "发型参考已选择，并已切换为沿用参考发型和发色；如改用预设，请在右侧手动改回。当前仍是比例示意，尚未重新制作。"; }
            else _status.Text = slot.Title + "已选择。当前仍是比例示意，尚未重新制作。";
            // Every successful pick, whatever the slot, reports a parameter change.
            ParameterChanged();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) when (IsSessionCurrent && epoch == _epoch) { _status.Text = "选择参考失败：" + ex.Message; }
        finally { if (epoch == _epoch) { _working = false; UpdateControls(); } }
    }

    private async Task ChooseLibrarySourceAsync()
    {
        if (!CanEdit || XamlRoot is null) return;
        var epoch = _epoch; var ct = _lifetime.Token;
        _working = true; UpdateControls();
        try
        {
            var picked = await ModelLibraryPage.PickAsync(XamlRoot);
            CheckCurrent(epoch);
            if (picked is { } source)
            {
                // For digital-human models, the reference is the head photo fetched from the
                // library. Other models use the path returned by the picker.
                var path = source.Model.IsDigitalHuman ? await _library.HeadPhotoAsync(source.Model, ct) : source.Path;
                CheckCurrent(epoch);
                await ApplyModelSourceAsync(source.Model, path, epoch, ct);
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) when (IsSessionCurrent && epoch == _epoch) { _status.Text = "选择模特失败：" + ex.Message; }
        finally { if (epoch == _epoch) { _working = false; UpdateControls(); } }
    }

    public async Task UseSourceModelAsync(LibraryModel model, string path)
    {
        // Before the page is loaded, only the most recent model and path are kept, and
        // InitializeAsync applies them later.
        if (!IsLoaded || _lifetime.IsCancellationRequested)
        {
            _initialSource = (model, path);
            return;
        }
        if (!CanEdit) { _status.Text = "原任务正在提交或制作中，请先确认原任务。"; return; }
        var epoch = _epoch;
        var ct = _lifetime.Token;
        _working = true; UpdateControls();
        try { await ApplyModelSourceAsync(model, path, epoch, ct); }
        catch (OperationCanceledException) { }
        catch (Exception ex) when (IsSessionCurrent && epoch == _epoch) { _status.Text = "模特参考未载入：" + ex.Message; }
        finally { if (epoch == _epoch) { _working = false; UpdateControls(); } }
    }

    /// <summary>
    /// Puts a library model's image into the face slot, labelled with the model's name. It records
    /// the model id, sets identity to preserve and gender to the model's gender, and unchecks
    /// authorization.
    /// </summary>
    private async Task ApplyModelSourceAsync(LibraryModel model, string path, int epoch, CancellationToken ct)
    {
        var source = await ReadSourceAsync(path, model.ModelId, epoch, ct);
        CheckCurrent(epoch);
        ValidateTotal("face", source);
        var image = await LocalBitmap.LoadAsync(path, 440, ct);
        CheckCurrent(epoch);
        SetSource(_slots["face"], source with { Label = model.Name });
        _slots["face"].Image.Source = image;
        _sourceModelId = model.ModelId;
        Select(_identity, "preserve");
        Select(_gender, model.Gender);
        _authorized.IsChecked = false;
        // A default name is set only when the field is blank, and it is cut to 100 characters. A
        // 98-character model name plus the 6-character suffix gives 104 characters, of which the
        // first 100 are kept.
        if (string.IsNullOrWhiteSpace(_name.Text)) _name.Text = (model.Name + " · 数字人")[..Math.Min(100, (model.Name + " · 数字人").Length)];
        _status.Text = "已选用“" + model.Name + "”作为头部参考。将保存新的完整数字人，原模特保持。";
        ParameterChanged();
    }

    /// <summary>
    /// Throws for a model without a digital-human spec; InitializeAsync reports this and marks
    /// recovery as not ready. Authorization starts checked because the model's own saved face is
    /// being edited.
    /// </summary>
    private async Task ApplyEditTargetAsync(LibraryModel model, int epoch, CancellationToken ct)
    {
        if (model.DigitalHuman is null) throw new InvalidOperationException("这个模特不是完整数字人，不能修改外观。");
        ApplySpec(model.DigitalHuman);
        Select(_gender, model.Gender);
        _name.Text = model.Name;
        Select(_identity, "preserve");
        _authorized.IsChecked = true;
        _sourceModelId = model.ModelId;
        _resultTitle.Text = "当前数字人外观（修改前）";
        _resultMessage.Text = "这是模特库中已保存的外观。调整右侧参数后重新制作，成功后即可更新当前数字人。";
        _headMessage.Text = "当前头肩六视图（修改前）。重新制作后会显示新结果。";
        // The full portrait, the head view and the original face are loaded in three separate try
        // blocks. A failure in one adds a note and does not stop the others, while cancellation
        // still propagates.
        var note = "";
        try
        {
            var portrait = await _library.PhotoAsync(model, ct);
            CheckCurrent(epoch);
            _resultImage.Source = await LocalBitmap.LoadAsync(portrait, 1500, ct);
            CheckCurrent(epoch);
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { note = "当前全身图暂未载入：" + ex.Message + " "; }
        try
        {
            var head = await _library.HeadPhotoAsync(model, ct);
            CheckCurrent(epoch);
            // The head path is remembered before its image loads, so it survives a failure of the
            // bitmap load.
            _headPath = head; _headImage.Source = await LocalBitmap.LoadAsync(head, 1500, ct);
            CheckCurrent(epoch);
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { note += "当前头肩图暂未载入：" + ex.Message + " "; }
        try
        {
            var sourcePath = await _library.SourcePhotoAsync(model, ct);
            CheckCurrent(epoch);
            var source = await ReadSourceAsync(sourcePath, model.ModelId, epoch, ct);
            CheckCurrent(epoch);
            ValidateTotal("face", source);
            var sourceImage = await LocalBitmap.LoadAsync(sourcePath, 440, ct);
            CheckCurrent(epoch);
            SetSource(_slots["face"], source with { Label = model.Name });
            _slots["face"].Image.Source = sourceImage;
            _sourceModelId = model.ModelId;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        { note += "原始人脸图暂不可用：" + ex.Message + " 可在左侧重新选择面部参考。"; _authorized.IsChecked = false; }
        // Any notes from the failed loads come before the editing message.
        _status.Text = note + "正在修改“" + model.Name + "”。重新制作会收取200分；成功后更新当前数字人，不会新增模特。";
        UpdateFigure(); UpdateControls();
    }

    /// <summary>
    /// Rejects files by extension (case-insensitive jpg, jpeg, png or webp) and by size before
    /// opening them. It then hashes the whole file with SHA-256 and returns the hash as uppercase
    /// hex, alongside the length and file name.
    /// </summary>
    private static async Task<SourceImage> ReadSourceAsync(string path, string? modelId, int epoch, CancellationToken ct)
    {
        var info = new FileInfo(path);
        var ext = info.Extension.ToLowerInvariant();
        if (ext is not ".jpg" and not ".jpeg" and not ".png" and not ".webp") throw new InvalidOperationException("请选择JPG、PNG或WebP图片。");
        // Empty files are rejected. The upper bound is 12 × 1024 × 1024 = 12,582,912 bytes
        // inclusive.
        if (info.Length <= 0 || info.Length > 12L * 1024 * 1024) throw new InvalidOperationException("每张参考图须在12MiB以内。");
        await using var stream = File.OpenRead(path);
        var sha = Convert.ToHexString(await SHA256.HashDataAsync(stream, ct));
        return new SourceImage(path, sha, info.Length, info.Name, modelId);
    }

    /// <summary>
    /// The slot being replaced is excluded, so its old image is not counted twice. With face at 10
    /// MiB and hair at 8 MiB, replacing the face with 9 MiB gives 17 MiB and passes, while adding a
    /// 7 MiB makeup image gives 25 MiB and is rejected.
    /// </summary>
    private void ValidateTotal(string replacing, SourceImage source)
    {
        long total = _slots.Where(x => x.Key != replacing).Sum(x => x.Value.Source?.Length ?? 0) + source.Length;
        if (total > 24L * 1024 * 1024)
            throw new InvalidOperationException("全部参考图合计不能超过24MiB，请减小图片或移除不需要的参考。");
    }

    /// <summary>
    /// Always clears the preview image, so callers set the new bitmap afterwards. The label reads
    /// not selected when the source is absent, local image when it has no model id, and the
    /// source's own label otherwise.
    /// </summary>
    private void SetSource(ReferenceSlot slot, SourceImage? source)
    {
        slot.Source = source;
        slot.Image.Source = null;
        slot.Label.Text = source is null ? "尚未选择" : source.SourceModelId is null ? "已选择本地图片" : source.Label;
        slot.Pick.Content = source is null ? "选择照片" : "更换";
        slot.Remove.Visibility = source is null ? Visibility.Collapsed : Visibility.Visible;
        // Clearing the face slot also drops the link to the library model.
        if (slot.Key == "face" && source is null) _sourceModelId = "";
    }

    /// <summary>
    /// Copies each slot's current source into a new dictionary keyed by slot key, keeping null for
    /// empty slots.
    /// </summary>
    private Dictionary<string, SourceImage?> SnapshotSources() => _slots.ToDictionary(x => x.Key, x => x.Value.Source);

}
