/*
 * Starts digital-human generation and restores the inputs of the last submitted job on the studio
 * page. GenerateAsync confirms the cost and captures the spec, sources and identity before any
 * await. It then validates them, renders a body guide when no body photo exists, submits the job,
 * and loads the result or starts tracking it. RestoreLastAsync puts the captured
 * GenerationSnapshot back into the form. Both methods set _working for their duration and capture
 * _epoch, and only the run whose epoch is still current may clear _working or update status.
 */
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Views;

public sealed partial class DigitalHumanStudioPage : Page
{
    /// <summary>
    /// BodyOnly goes to GenerateBodyOnlyAsync. HeadOnly sets bodyOnlyScope, which picks the
    /// 50-point head-and-shoulders-only dialog and skips the body guide.
    /// </summary>
    private enum PortraitScope { Full, HeadOnly, BodyOnly }
    /// <summary>
    /// Holds exactly what was submitted, so RestoreLastAsync can rebuild the form for the job with
    /// the same JobId.
    /// </summary>
    private sealed record GenerationSnapshot(string JobId, DigitalHumanSpec Spec, string Identity, Dictionary<string, SourceImage> Sources);
    /// <summary>
    /// One reference-photo picker. Key indexes both _slots and the snapshot's Sources dictionary
    /// (face, body, makeup, hair). The constructor creates the controls but does not add them to
    /// Container.
    /// </summary>
    private sealed class ReferenceSlot
    {
        public ReferenceSlot(string key, string title)
        {
            Key = key;
            Title = title;
            Image = new Image
            {
                Width = 52,
                Height = 64,
                Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform
            };
            Label = Text("尚未选择", 12, true, false);
            Pick = Button("选择照片");
            Remove = Button("移除");
            Container = new Grid
            {
                ColumnSpacing = 10,
                RowSpacing = 8
            };
        }

        public string Key { get; }
        public string Title { get; }
        /// <summary>
        /// Null means no photo is chosen. RestoreLastAsync compares its Path before showing a
        /// preview that finished loading late.
        /// </summary>
        public SourceImage? Source;
        public Image Image;
        public TextBlock Label;
        public Button Pick;
        public Button Remove;
        public Grid Container;
    }
    /// <summary>
    /// Returns true without asking when the page has no XamlRoot. Close is the default button, so
    /// pressing Enter cancels instead of paying.
    /// </summary>
    private async Task<bool> ConfirmAsync(
        string title,
        string message,
        string primary)
    {
        if (XamlRoot is null) return true;
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark,
            Title = title,
            Content = new TextBlock
            {
                Text = message,
                TextWrapping = TextWrapping.Wrap
            },
            PrimaryButtonText = primary,
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Close
        };
        // Only the primary button counts as consent; cancel or dismissal returns false.
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    private async Task GenerateAsync(bool forceNew = false)
    {
        // Unless forceNew is set, a job that can start or retry its body step resumes that step,
        // but only when the current inputs still match the snapshot that produced it.
        if (!forceNew &&
            (_job?.CanStartDigitalHumanBody == true ||
             _job?.CanRetryDigitalHumanBody == true) &&
            MatchesGenerated())
        {
            await ContinueBodyAsync();
            return;
        }
        if (_scope == PortraitScope.BodyOnly)
        {
            await GenerateBodyOnlyAsync();
            return;
        }
        // A fresh generation checks _freshGenerate and a normal one checks _generate. A run
        // already in progress or a missing quote also stops here before any dialog is shown.
        if ((forceNew ? !_freshGenerate.IsEnabled : !_generate.IsEnabled) ||
            _working || _quote is null) return;

        var replacingHead = _job is null;
        var replacingBody = _editTarget is not null;
        var bodyOnlyScope = _scope == PortraitScope.HeadOnly;
        // `!= false` lets a missing job count as a digital human, so with no job, Full scope and
        // the checkbox ticked, the 200-point flow is offered.
        var completeInOneGo = _scope == PortraitScope.Full &&
            _completeInOneGo.IsChecked == true && _job?.IsDigitalHuman != false;
        var title = bodyOnlyScope
            ? "制作头肩六视图"
            : replacingHead
                ? replacingBody
                    ? "重新制作并更新数字人"
                    : completeInOneGo ? "一次制作完整数字人" : "开始制作头肩"
                : completeInOneGo ? "一次重新制作完整数字人" : "重新制作头肩";
        var message = bodyOnlyScope
            ? "只制作头肩六视图，费用50分；保存头肩数字人不收费。之后可再继续全身三视图150分。"
            : replacingBody
                ? completeInOneGo
                    ? "将重新制作头肩六视图和全身三视图，共200分（头肩50 + 全身150）；成功后点“更新当前数字人”会替换当前记录，不新增模特。保存更新不收费。"
                    : "将重新制作头肩六视图，先支付50分；头肩成功后再确认全身三视图150分。成功后更新当前数字人，不新增模特。"
                : replacingHead
                    ? completeInOneGo
                        ? "一次制作头肩六视图和全身三视图，共200分（头肩50 + 全身150）。头肩成功后自动继续全身，不再二次确认；保存不收费。"
                        : "先制作头肩六视图，费用50分。头肩满意后再确认全身三视图150分；保存不收费。"
                    : completeInOneGo
                        ? "重新制作头肩六视图与全身三视图，共200分（头肩50 + 全身150）。头肩成功后自动继续全身，不再二次确认；保存不收费。"
                        : "重新制作头肩六视图，先支付50分；头肩成功后再确认全身三视图150分。保存不收费。";
        // The button says 200 points only for the one-go flow; every other case says 50.
        if (!await ConfirmAsync(
            title,
            message,
            bodyOnlyScope
                ? "确认支付50分"
                : completeInOneGo ? "确认支付200分" : "确认支付50分"))
        {
            return;
        }
        // Everything is captured before the first await, so edits made during submission don't
        // change the request, and recovery can match this exact intent.
        var epoch = _epoch;
        var cancellation = _lifetime.Token;
        var spec = CurrentSpec();
        var sources = SnapshotSources();
        var identity = Selected(_identity, "new");
        var submittedJobId = _job?.JobId;
        // While _working is true, a second click returns at the guard above.
        _working = true;
        UpdateControls();
        _status.Text = replacingBody
            ? "正在提交更新数字人的制作任务…"
            : completeInOneGo
                ? "正在提交完整数字人制作任务（头肩成功后自动继续全身）…"
                : "正在提交头肩六视图制作任务…";
        try
        {
            CheckCurrent(epoch);
            spec.Validate();
            await ValidateSelectedSourcesAsync(sources, cancellation);
            CheckCurrent(epoch);
            string? bodyPath = null;
            // With no body photo, a rendered proportion image stands in for it so the slider
            // values reach the job.
            if (!bodyOnlyScope && sources["body"] is null)
            {
                // A numeric slider alone is not a reproducible base shape.
                // Create the exact body-only proportion reference before the
                // portrait step can spend credits.
                _status.Text = "正在生成体型比例示意图，用滑杆数值锁定三视图…";
                bodyPath = await DigitalHumanBodyGuide.RenderAsync(spec, cancellation);
                CheckCurrent(epoch);
            }
            // The flag after identity is true whenever a job already exists or a body is being
            // replaced.
            var job = await _client.BeginDigitalHumanAsync(
                sources["face"]?.Path,
                spec,
                _quote,
                _authorized.IsChecked == true,
                identity,
                _job is not null || replacingBody,
                sources["body"]?.Path,
                sources["makeup"]?.Path,
                sources["hair"]?.Path,
                cancellation,
                completeInOneGo,
                bodyPath);
            CheckCurrent(epoch);
            // The snapshot is stored before AdoptJob, so its JobId matches the adopted job for
            // MatchesGenerated and RestoreLastAsync.
            _generated = new GenerationSnapshot(job.JobId, spec, identity, sources);
            AdoptJob(job);
            if (job.Status == "SUCCEEDED")
                await LoadResultAsync(job);
            // A job that is still pending is tracked; one that already succeeded has its result
            // loaded above.
            if (job.IsPending) StartTracking();
        }
        catch (OperationCanceledException)
        {
            // Recovery passes the job id from before submission, and only runs if this page still
            // owns the session and no newer run has bumped the epoch.
            if (IsSessionCurrent && epoch == _epoch)
            {
                await RecoverSubmissionAsync(
                    submittedJobId,
                    spec,
                    identity,
                    sources,
                    epoch,
                    cancellation);
            }
        }
        catch (Exception exception)
        {
            // The submission may have reached the cloud before the client
            // could durably seal its response. Adopt by epoch and exact intent
            // whenever this page is still the current owner; a newer
            // submission/job wins.
            if (IsSessionCurrent && epoch == _epoch)
            {
                _status.Text = exception.Message;
                await RecoverSubmissionAsync(
                    submittedJobId,
                    spec,
                    identity,
                    sources,
                    epoch,
                    cancellation);
            }
        }
        finally
        {
            // When a newer run has changed the epoch, that run owns _working and the controls, so
            // they are left alone here.
            if (epoch == _epoch)
            {
                _working = false;
                UpdateControls();
            }
        }
    }

    private async Task RestoreLastAsync()
    {
        // Restores only when the snapshot belongs to the current job, which also means _job is
        // non-null below.
        if (!CanEdit || _generated is null || _job?.JobId != _generated.JobId) return;
        var epoch = _epoch;
        var cancellation = _lifetime.Token;
        _working = true;
        UpdateControls();
        try
        {
            ApplySpec(_generated.Spec ?? new DigitalHumanSpec { Gender = _job.Gender });
            Select(_identity, _generated.Identity);
            _authorized.IsChecked = _job.PortraitAuthorized;
            // Each slot is set even when its source is null, which clears photos that were not
            // part of the job. Validation runs per key, so one bad reference doesn't block the
            // others.
            foreach (var (key, source) in _generated.Sources)
            {
                SetSource(_slots[key], source);
                if (source is null) continue;
                try
                {
                    await ValidateSelectedSourcesAsync(new Dictionary<
                        string, SourceImage?
                    > { [key] = source }, cancellation);
                    CheckCurrent(epoch);
                    // Decode a reduced-size preview rather than the
                    // full-size bitmap.
                    var preview = await LocalBitmap.LoadAsync(
                        source.Path,
                        440,
                        cancellation);
                    CheckCurrent(epoch);
                    // If the user picked a different photo while this preview was loading, the
                    // late preview is dropped.
                    if (_slots[key].Source?.Path == source.Path)
                        _slots[key].Image.Source = preview;
                }
                catch (Exception exception) when (
                    exception is not OperationCanceledException)
                {
                    // Validation and preview failures are shown on the slot and logged instead of
                    // aborting the whole restore.
                    _slots[key].Label.Text = "原参考暂无法预览";
                    Services.Logger.Write($"数字人参考预览：{exception.Message}");
                }
            }
            // With no spec in the snapshot, the source model id resets to empty.
            _sourceModelId = _generated.Spec?.SourceModelId ?? "";
            _status.Text =
                "已恢复原任务的生成参数；下方真实结果可按原参数保存。重新制作需要重新核对参考图。";
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            if (epoch == _epoch)
            {
                _working = false;
                UpdateControls();
            }
        }
    }
}
