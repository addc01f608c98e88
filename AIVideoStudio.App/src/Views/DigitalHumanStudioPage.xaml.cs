/*
 * Drives the digital-human workspace: it previews a body-shape guide, submits or retries the
 * full-body stage, recovers a submission whose outcome is unknown, loads the full-body and
 * head-and-shoulder results, and saves them as models. Every async operation captures `_epoch` and
 * the `_lifetime` token before awaiting and calls `CheckCurrent(epoch)` after each await. Its
 * `finally` resets the busy flags only if the epoch has not moved. `InvalidateSession`, `Release`
 * and `OnUnloaded` bump the epoch and cancel the token, so work started earlier stops writing to
 * the page, and they reset the flags themselves. `_working` lets only one user action run at a
 * time, while the result and head loads use their own request counters.
 */
using System.IO;
using System.Security.Cryptography;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Views;

public sealed partial class DigitalHumanStudioPage : Page
{
    /// <summary>
    /// Snapshot of a chosen reference image: its path plus the byte length and hex SHA-256 taken at
    /// selection time, which `ValidateSelectedSourcesAsync` compares against the file on disk.
    /// </summary>
    private sealed record SourceImage(string Path, string Sha256, long Length, string Label, string? SourceModelId = null);

    /// <summary>
    /// Reopens every snapshotted image and throws on the first one whose size or hash differs; an
    /// empty dictionary passes, and a deleted file fails through the exception from
    /// `File.OpenRead`.
    /// </summary>
    private async Task ValidateSelectedSourcesAsync(Dictionary<string, SourceImage> sources, CancellationToken ct)
    {
        // `OfType` drops null entries, so empty slots in the dictionary are skipped rather than
        // dereferenced.
        foreach (var source in sources.Values.OfType<SourceImage>())
        {
            await using var s = File.OpenRead(source.Path);
            // The length test short-circuits the `||`, so a file whose size changed is rejected
            // without hashing it; `Convert.ToHexString` yields uppercase, hence the
            // case-insensitive comparison.
            if (s.Length != source.Length || !Convert.ToHexString(await SHA256.HashDataAsync(s, ct)).Equals(source.Sha256, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("参考图在选择后已改变，请重新选择该图片再制作。");
        }
    }

    private async Task PreviewBodyGuideAsync()
    {
        // Returns silently when the session is stale, another action is running, or the page
        // lifetime is already cancelled.
        if (!IsSessionCurrent || _working || _lifetime.IsCancellationRequested) return;
        // Epoch and token are captured before the first await; a later epoch bump means the page
        // was invalidated or unloaded, and the UI writes below are skipped.
        int epoch = _epoch;
        var ct = _lifetime.Token;
        _working = true; UpdateControls();
        try
        {
            _status.Text = "正在生成当前体型的3视图示意图…";
            string guide = await DigitalHumanBodyGuide.RenderAsync(CurrentSpec(), ct);
            CheckCurrent(epoch);
            ShellFileLauncher.Open(guide);
            _status.Text = "已打开体型示意图。它只锁定肩宽、腰胯、腿长和头身比例，不会提交生成或扣费。";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // Errors are shown only while the page still belongs to the same session and epoch, so
            // a failure from an abandoned render does not overwrite newer status text.
            if (IsSessionCurrent && epoch == _epoch) _status.Text = "体型示意图生成失败：" + ex.Message;
        }
        finally { if (epoch == _epoch) { _working = false; UpdateControls(); } }
    }

    private async Task GenerateBodyOnlyAsync()
    {
        bool editing = _editTarget is not null;
        string? headPath = ExistingHeadPath();
        // The head-path check comes before the enabled/busy guard, so the user gets an explanation
        // even when the button state would otherwise return silently.
        if (string.IsNullOrWhiteSpace(headPath))
        {
            _status.Text = "只做全身需要先选择一个已有头肩六视图的模特。";
            return;
        }
        if (!_generate.IsEnabled || _working || _quote is null) return;
        if (!await ConfirmAsync("只做全身三视图", "复用当前模特的头肩六视图，只制作全身三视图，费用150分；保存/更新不收费。", "确认支付150分")) return;
        int epoch = _epoch;
        var ct = _lifetime.Token;
        // Spec and sources are snapshotted before submission so that `_generated` records exactly
        // what was sent, even if the form is edited while the request is in flight.
        var spec = CurrentSpec();
        var sources = SnapshotSources();
        // Only in edit mode is the current face slot's path passed along; for a new model it is
        // null.
        string? previous = editing ? _slots["face"].Source?.Path : null;
        _working = true; UpdateControls();
        _status.Text = "正在提交只做全身三视图的制作任务（复用现有头肩）…";
        try
        {
            CheckCurrent(epoch); spec.Validate();
            var job = await _client.BeginBodyOnlyAsync(headPath!, spec, _quote, _authorized.IsChecked == true, previous, _job is not null || editing, ct);
            CheckCurrent(epoch);
            // Body-only jobs are recorded with identity mode "preserve", reusing the existing
            // head.
            _generated = new(job.JobId, spec, "preserve", sources);
            AdoptJob(job);
            // A job that finished synchronously is loaded at once; a pending one is handed to
            // tracking instead.
            if (job.Status == "SUCCEEDED") await LoadResultAsync(job);
            if (job.IsPending) StartTracking();
        }
        catch (OperationCanceledException) { if (IsSessionCurrent && epoch == _epoch) _status.Text = "提交结果将通过原任务恢复查询。"; }
        catch (Exception ex) { if (IsSessionCurrent && epoch == _epoch) _status.Text = ex.Message; }
        finally { if (epoch == _epoch) { _working = false; UpdateControls(); } }
    }

    private async Task ContinueBodyAsync()
    {
        // Proceeds only if the current job allows starting or retrying the body stage and the form
        // still matches what was generated.
        if (!_generate.IsEnabled || _working || (!(_job?.CanStartDigitalHumanBody ?? false) && !(_job?.CanRetryDigitalHumanBody ?? false)) || !MatchesGenerated()) return;
        if (!await ConfirmAsync("生成全身三视图", "将生成全身三视图，费用150分；已完成的头肩六视图保留。保存不收费。", "确认支付150分")) return;
        int epoch = _epoch;
        var ct = _lifetime.Token;
        _working = true; UpdateControls();
        _status.Text = "正在生成全身三视图，费用150分；已完成的头肩六视图保留。";
        try
        {
            // The inner try keeps submission errors from skipping the outer `finally`, which
            // always re-reads the job whether the submit succeeded or failed.
            try
            {
                var job = await _client.RetryDigitalHumanBodyAsync(true, ct);
                CheckCurrent(epoch); AdoptJob(job);
                if (job.Status == "SUCCEEDED") await LoadResultAsync(job);
                if (job.IsPending) StartTracking();
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // A failed submit may still have reached the server, so the message asks the user
                // to query the job rather than submit again.
                if (IsSessionCurrent && epoch == _epoch) _status.Text = "全身阶段提交尚未确认：" + ex.Message + " 请查询原任务，不要重复提交。";
            }
        }
        finally
        {
            // 原任务最终状态较晚返回时，仍必须展示并恢复真实阶段，不能只停在最初的提交结果。
            if (epoch == _epoch) { _working = false; UpdateControls(); try { var latest = await _client.ReadAsync(ct); CheckCurrent(epoch); AdoptJob(latest); if (latest?.IsPending == true) StartTracking(); } catch (OperationCanceledException) { } catch (Exception ex) { Services.Logger.Write("数字人全身阶段恢复：" + ex.Message); } }
        }
    }

    /// <summary>
    /// Re-reads the latest job after an uncertain submit. A null job, or one whose id equals
    /// `previousId`, means nothing new was created. `_generated` is set only when the job's spec
    /// and identity equal what was submitted, so a job from other settings is adopted for display
    /// but never counted as matching the form.
    /// </summary>
    private async Task RecoverSubmissionAsync(string? previousId, DigitalHumanSpec spec, string identity, Dictionary<string, SourceImage> sources, int epoch, CancellationToken ct)
    {
        try
        {
            var latest = await _client.ReadAsync(ct);
            CheckCurrent(epoch);
            if (latest is null || latest.JobId == previousId) return;
            if (latest.DigitalHuman == spec && latest.IdentityMode == identity) _generated = new(latest.JobId, spec, identity, sources);
            AdoptJob(latest); if (latest.IsPending) StartTracking(); if (latest.Status == "SUCCEEDED") await LoadResultAsync(latest);
        }
        catch (OperationCanceledException) { } catch (Exception ex) { Services.Logger.Write("数字人提交记录恢复：" + ex.Message); }
    }

    private async Task LoadResultAsync(ModelPortraitJob job, bool force = false)
    {
        // Only the current job, once SUCCEEDED, is loaded.
        if (!IsSessionCurrent || _lifetime.IsCancellationRequested || _job?.JobId != job.JobId || job.Status != "SUCCEEDED") return;
        // Without `force`, a load is skipped while another is running or when the same job and
        // hash are already shown.
        if (!force && (_loadingResult || (_displayedResultJob == job.JobId && _verifiedSha == job.Result?.Sha256))) return;
        // Each load takes a ticket from `_resultRequest`; if a reload takes 6 while load 5 is
        // still downloading, load 5 sees 5 != 6 after its await and returns without touching the
        // image.
        int epoch = _epoch; int request = ++_resultRequest; var ct = _lifetime.Token;
        _loadingResult = true; UpdateControls();
        try
        {
            string path = await _client.PhotoAsync(job, ct); CheckCurrent(epoch); if (request != _resultRequest || _job?.JobId != job.JobId) return;
            var bitmap = await LocalBitmap.LoadAsync(path, 1500, ct); CheckCurrent(epoch); if (request != _resultRequest || _job?.JobId != job.JobId) return;
            // The job id and SHA are cached only after the bitmap decoded, and they become the
            // dedupe key checked above.
            _resultPath = path; _displayedResultJob = job.JobId; _verifiedSha = job.Result!.Sha256;
            _resultImage.Source = bitmap;
            if (job.IsDigitalHuman) _resultSelector.SelectedIndex = 0; // 身体结果出来后切到全身页
            _resultTitle.StartBringIntoView();
            // Three outcomes: already saved, a full digital human awaiting save, or a legacy
            // head-only grid result.
            _status.Text = job.Saved ? "已保存到我的模特，后续搭配可直接选用。" : job.IsDigitalHuman
                ? "完整数字人原图已载入。核对后保存为新模特，原记录继续保留。"
                : "已恢复旧版六宫格头肩图，可按旧结果保存；它不是完整数字人。";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            if (IsSessionCurrent && epoch == _epoch && request == _resultRequest)
            {
                // Clearing the cached id and SHA makes the next call retry instead of being
                // skipped by the dedupe check.
                _resultPath = null; _resultImage.Source = null; _displayedResultJob = _verifiedSha = "";
                _status.Text = "结果已保留，原图尚未载入：" + ex.Message + " 可重新加载原图，不会重新制作或收费。";
            }
        }
        finally { if (epoch == _epoch && request == _resultRequest) { _loadingResult = false; UpdateControls(); } }
    }
    /// <summary>
    /// Opens the file only if the displayed image belongs to the current job, so a path left from
    /// an earlier job is never launched.
    /// </summary>
    private void OpenResult()
    {
        try { CheckCurrent(_epoch); if (_resultPath is not null && _job?.JobId == _displayedResultJob) ShellFileLauncher.Open(_resultPath); }
        catch (Exception ex) { if (IsSessionCurrent) _status.Text = "无法打开原图：" + ex.Message; }
    }

    private async Task LoadHeadAsync(ModelPortraitJob job, bool force = false)
    {
        // Unlike the full-body result, the head result can be loaded while the job is still
        // running or after the body stage failed.
        if (!IsSessionCurrent || _lifetime.IsCancellationRequested || _job?.JobId != job.JobId || job.HeadResult is null) return;
        if (!force && (_headLoading || (_displayedHeadJob == job.JobId && _verifiedHeadSha == job.HeadResult.Sha256))) return;
        int epoch = _epoch;
        // Same ticket scheme as the result load, using `_headRequest`.
        int request = ++_headRequest; var ct = _lifetime.Token;
        _headLoading = true; UpdateControls();
        try
        {
            string path = await _client.HeadPhotoAsync(job, ct);
            CheckCurrent(epoch); if (request != _headRequest || _job?.JobId != job.JobId) return;
            var bitmap = await LocalBitmap.LoadAsync(path, 1500, ct);
            CheckCurrent(epoch); if (request != _headRequest || _job?.JobId != job.JobId) return;
            _headPath = path; _displayedHeadJob = job.JobId; _verifiedHeadSha = job.HeadResult.Sha256;
            _headImage.Source = bitmap;
            // When the body stage is not yet SUCCEEDED, the selector switches to the head tab
            // (index 1) so the finished part is visible.
            if (_job.Status != "SUCCEEDED") _resultSelector.SelectedIndex = 1; // 全身阶段进行/失败时头肩已拿到，直接给用户看到
            _resultTitle.StartBringIntoView();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            if (IsSessionCurrent && epoch == _epoch && request == _headRequest)
            {
                // Resetting the cache keys lets the "reload head image" action run again instead
                // of being deduplicated.
                _headPath = null; _headImage.Source = null; _displayedHeadJob = _verifiedHeadSha = "";
                _status.Text = "头肩结果已保留，原图暂未载入：" + ex.Message + " 可点“重新加载头肩原图”，不额外收费。";
            }
        }
        finally { if (epoch == _epoch && request == _headRequest) { _headLoading = false; UpdateControls(); } }
    }
    private void OpenHead()
    {
        // Same job-ownership check as `OpenResult`, applied to the head image.
        try { CheckCurrent(_epoch); if (_headPath is not null && _job?.JobId == _displayedHeadJob) ShellFileLauncher.Open(_headPath); }
        catch (Exception ex) { if (IsSessionCurrent) _status.Text = "无法打开头肩原图：" + ex.Message; }
    }

    private async Task SaveHeadOnlyAsync()
    {
        var job = _job;
        // Requires a digital-human job with a head result, a non-blank name, and no earlier head
        // save in this session.
        if (job is null || !job.IsDigitalHuman || job.HeadResult is null || _working || _headSaved || string.IsNullOrWhiteSpace(_name.Text)) return;
        int epoch = _epoch;
        var ct = _lifetime.Token;
        _working = true; UpdateControls();
        _status.Text = "正在保存头肩数字人…";
        try
        {
            CheckCurrent(epoch);
            await _client.SaveHeadOnlyAsync(_name.Text.Trim(), job.Gender, ct);
            CheckCurrent(epoch);
            // The saved flag is set before the `_onSaved` callback, so even if the callback fails
            // the head-only save cannot be issued a second time.
            _headSaved = true;
            await _onSaved();
            CheckCurrent(epoch);
            _status.Text = "头肩数字人已保存到我的模特；未生成全身。后续可继续全身或直接使用头肩版。";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { if (IsSessionCurrent && epoch == _epoch) _status.Text = "头肩保存未确认：" + ex.Message; }
        finally { if (epoch == _epoch) { _working = false; UpdateControls(); } }
    }

    private async Task SaveAsync()
    {
        if (!_save.IsEnabled || _working || !MatchesGenerated()) return;
        int epoch = _epoch;
        var ct = _lifetime.Token;
        _working = true; UpdateControls(); _status.Text = _editTarget is null ? "正在保存新的模特记录…" : "正在更新当前数字人…";
        try
        {
            CheckCurrent(epoch);
            // The edit target is read once here and that snapshot is used for the whole update.
            var target = _editTarget;
            if (target is not null)
            {
                // 编辑模式完整绑定调用时的模特快照，避免等待/确认期间切换模特或新建记录后保存到错误模特。
                var updated = await _client.ReplaceModelAsync(target.ModelId, _name.Text.Trim(), ct);
                CheckCurrent(epoch);
                _editTarget = updated;
                // The local job copy is marked saved with the new name, without re-reading it from
                // the server.
                if (_job is not null) _job = _job with { Saved = true, Name = updated.Name };
                await _onSaved();
                CheckCurrent(epoch);
                _status.Text = $"已更新“{updated.Name}”的外观；模特库中的数字人编号保持不变，没有新增模特。";
                return;
            }
            // Without an edit target a new model record is created, and the returned job replaces
            // the current one through `AdoptJob`.
            var job = await _client.SaveAsync(_library, _name.Text.Trim(), Selected(_gender, "FEMALE"), ct);
            CheckCurrent(epoch);
            AdoptJob(job);
            await _onSaved();
            CheckCurrent(epoch);
            _status.Text = job.IsDigitalHuman ? "完整数字人已保存到我的模特。后续搭配可直接选用；原模特和历史全部保留。" : "旧版头肩模特已保存到我的模特，原历史继续保留。";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { if (IsSessionCurrent && epoch == _epoch) _status.Text = "保存未确认：" + ex.Message + " 原任务已保留，可查询原任务后继续。"; }
        finally { if (epoch == _epoch) { _working = false; UpdateControls(); } }
    }

    /// <summary>
    /// Settings events are marshalled to the UI thread and only invalidate the page when the active
    /// session differs from the one the page opened with.
    /// </summary>
    private void OnSettingsChanged() => DispatcherQueue.TryEnqueue(() => { if (_session != _currentSession()) InvalidateSession(); });
    /// <summary>
    /// Runs once: it bumps the epoch, cancels the token and wipes state, but keeps the settings
    /// subscription; the page stays unusable until reopened.
    /// </summary>
    public void InvalidateSession()
    {
        if (_invalidated || _closed) return;
        _invalidated = true; _epoch++; _lifetime.Cancel(); ClearSensitiveState();
        _quoteText.Text = "账号或云端已切换"; _quoteDetail.Text = "本页的参考图片与人物信息已清空。返回模特库后可重新进入。";
        _status.Text = "当前制作不会被重新提交。请返回模特库并重新打开工作区。"; UpdateControls();
    }
    /// <summary>
    /// Final teardown; it also unsubscribes from settings changes, and later calls are no-ops.
    /// </summary>
    public void Release()
    {
        if (_closed) return; _closed = true; _epoch++; _lifetime.Cancel(); Services.SettingsChanged -= OnSettingsChanged; ClearSensitiveState();
    }
    private void ClearSensitiveState()
    {
        // Incrementing both request counters makes any in-flight result or head load discard its
        // response.
        _resultRequest++; _headRequest++; _resultPath = _headPath = null; _displayedResultJob = _verifiedSha = _displayedHeadJob = _verifiedHeadSha = _sourceModelId = ""; _resultImage.Source = _headImage.Source = null; _job = null; _quote = null; _generated = null; _initialSource = null; _editTarget = null;
        foreach (var slot in _slots.Values) SetSource(slot, null);
        _working = _loadingResult = _headLoading = _recoveryReady = false; ApplySpec(new()); Select(_identity, "new"); _headSaved = false; _applying = true; _name.Text = _notes.Text = ""; _authorized.IsChecked = false; _applying = false;
        _resultTitle.Text = "完整数字人生成结果"; _resultMessage.Text = "尚未载入生成结果。"; _headerState.Text = "内容已清空";
    }
    /// <summary>
    /// Recreates a lifetime cancelled by an earlier unload so the page works again, but a closed or
    /// invalidated page stays inert.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (_closed || _invalidated) return;
        if (_lifetime.IsCancellationRequested) { _lifetime.Dispose(); _lifetime = new(); }
        await InitializeAsync();
    }
    private void OnSizeChanged(object sender, SizeChangedEventArgs e) => AdaptLayout();
    private void OnRootSizeChanged(object sender, SizeChangedEventArgs e) => AdaptLayout();
    /// <summary>
    /// The epoch bump makes pending operations skip their `finally` resets, so the busy flags are
    /// cleared here directly; the cancelled lifetime is replaced on the next load.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e) { _epoch++; _lifetime.Cancel(); _tracking = null; _working = false; _loadingResult = false; _headLoading = false; }
}
