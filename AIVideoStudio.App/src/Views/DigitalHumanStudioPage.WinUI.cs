/*
 * Recomputes the enabled state, visibility and text of the studio page's controls from the page's
 * shared fields (session, job, quote, scope, slots and verified results). UpdateControls first
 * derives flags such as quoted, ready, hasCompletedResult and hasVerifiedHead. It then uses them
 * to drive the generate, save, reload and open buttons, the header and the stage and result
 * messages. It finishes by calling UpdateAppearanceModeHints and UpdateFigure. It returns nothing
 * and keeps no state of its own, so it must be called again whenever any field it reads changes.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Windows.Storage.Pickers;
using Windows.Storage;
using Windows.UI;
using WinRT.Interop;
using Controls = Microsoft.UI.Xaml.Controls;
using Media = Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Views;

public sealed partial class DigitalHumanStudioPage : Page
{
    private void UpdateControls()
    {
        // Does nothing until at least six sliders exist; before that, no control on the page is
        // touched.
        if (_sliders.Count < 6) return;
        var sessionCurrent = IsSessionCurrent;
        // A null job counts as not running; only a job whose IsPending is true blocks editing and
        // quote refresh.
        var running = _job?.IsPending == true;
        var canEdit = CanEdit;
        var setupScope = _scope;
        var bodyOnly = setupScope == PortraitScope.BodyOnly;
        var existingHead = ExistingHeadPath();
        // Body-only setup needs an existing model and a head path, which comes from the last head
        // result or else from the face slot's picked file (see ExistingHeadPath).
        var hasExistingHeadSetup = _hasExistingModel && !string.IsNullOrWhiteSpace(existingHead);
        foreach (var control in _editControls) control.IsEnabled = canEdit;
        foreach (var slotView in _slots.Values)
        {
            slotView.Pick.IsEnabled = canEdit;
            slotView.Remove.IsEnabled = canEdit;
        }
        _name.IsEnabled = sessionCurrent && !_working && !running;
        var q = _quote;
        // The quote counts only when it is available and has this exact profile. Every price must
        // also equal what the labels below show: 200 in total, 50 for the head, and 150 for the
        // body and body retry. It must also allow at least four images. Any mismatch keeps
        // generation disabled.
        var quoted = q is not null && q.Available && q.Profile == "digital-human-v1"
            && q.PriceCent == 200 && q.MaxImages >= 4 && q.SupportsWithoutReference
            && q.HeadPriceCent == 50 && q.BodyPriceCent == 150 && q.BodyRetryPriceCent == 150;
        var hasFace = _slots["face"].Source is not null;
        // In body-only scope, the existing head setup plus the authorization box are required.
        // Otherwise, choosing the "new" identity needs nothing more, and any other identity needs
        // a face reference and the box checked.
        var identityOk = bodyOnly
            ? hasExistingHeadSetup && _authorized.IsChecked == true
            : Selected(_identity, "new") == "new" ? true : hasFace && _authorized.IsChecked == true;
        var hasHeight = double.IsFinite(_height.Value);
        // ready gathers every precondition for starting a new generation; the fresh-generate
        // button and the normal generate path both depend on it.
        var ready = sessionCurrent && !_working && !_loadingResult && !_headLoading && !running
            && _recoveryReady && quoted && identityOk && hasHeight;
        var job = _job;
        // A result is treated as completed only when the job succeeded and the displayed result
        // belongs to this job. Its verified hash must also equal the result's Sha256, and a local
        // path must exist. Otherwise the reload button appears instead of the open button.
        var hasCompletedResult = job?.Status == "SUCCEEDED" && job.Result is not null
            && _displayedResultJob == _job.JobId && _verifiedSha == _job.Result.Sha256 && _resultPath is not null;
        var hasVerifiedHead = _job?.HeadResult is not null && _displayedHeadJob == _job.JobId
            && _verifiedHeadSha == _job.HeadResult.Sha256 && _headPath is not null;
        // Continuing or retrying the body is offered only while the current inputs still match the
        // ones that were generated.
        var canStartBody = _job?.CanStartDigitalHumanBody == true && MatchesGenerated();
        var canRetryBody = _job?.CanRetryDigitalHumanBody == true && MatchesGenerated();
        var reviewBodyAction = canStartBody || canRetryBody;
        // While a body step is waiting, generate does not need ready; it needs an idle current
        // session and a valid quote. Starting the body (but not retrying it) also requires a
        // verified head.
        _generate.IsEnabled = reviewBodyAction
            ? sessionCurrent && !_working && !_loadingResult && !_headLoading && quoted && (!canStartBody || hasVerifiedHead)
            : ready;
        var hasExistingModel = _job is not null || _editTarget is not null;
        var quotedPrice = _quote?.PriceCent;
        var editingExistingModel = _editTarget is not null;
        // A null job counts as allowing completion in one go; only a job known not to be a digital
        // human turns it off.
        var willCompleteBody = setupScope == PortraitScope.Full
            && _completeInOneGo.IsChecked == true && _job?.IsDigitalHuman != false;
        // The first matching branch wins: a pending body start or retry comes first, then a
        // missing quote, then the scope. For example, full scope with no existing model and the
        // checkbox unchecked gives the 50-point head-first label.
        if (canStartBody) _generate.Content = ActionLabel("继续生成全身 · 150分");
        else if (canRetryBody) _generate.Content = ActionLabel("重试全身 · 150分");
        else if (quotedPrice is null) _generate.Content = ActionLabel("等待报价");
        else if (setupScope == PortraitScope.BodyOnly)
            _generate.Content = ActionLabel(hasExistingModel
                ? "重做全身三视图 · 150分"
                : "只做全身三视图 · 150分");
        else if (setupScope == PortraitScope.HeadOnly)
            _generate.Content = ActionLabel(hasExistingModel
                ? "重新制作头肩 · 50分"
                : "制作头肩六视图 · 50分");
        else _generate.Content = ActionLabel(hasExistingModel
                ? (editingExistingModel
                    ? (willCompleteBody ? "重新制作并更新 · 200分" : "重新制作头肩 · 50分")
                    : (willCompleteBody ? "一次重新制作完整数字人 · 200分" : "重新制作头肩 · 50分"))
                : (willCompleteBody ? "一次制作完整数字人 · 200分" : "先制作头肩 · 50分"));
        // The fresh-generate button is shown only in full scope with a body retry pending. Its
        // enabled state below follows ready regardless of whether it is shown.
        _freshGenerate.Visibility = setupScope == PortraitScope.Full && canRetryBody
            ? Visibility.Visible : Visibility.Collapsed;
        _freshGenerate.IsEnabled = setupScope == PortraitScope.Full && ready;
        _freshGenerate.Content = _quote is null ? "重做两张结果 · 等待报价" : $"重做两张结果 · {_quote.PriceCent}分";
        // Digital-human jobs need a verified head as well as the completed result before the
        // result counts as current.
        var hasCurrentResult = hasCompletedResult && (_job?.IsDigitalHuman != true || hasVerifiedHead);
        var matches = MatchesGenerated();
        _save.Content = ActionLabel(editingExistingModel
            ? (_job?.Saved == true ? "已更新当前数字人" : "更新当前数字人 · 不收费")
            : (_job?.IsDigitalHuman == false ? "保存旧版头肩模特" : "保存新数字人 · 不收费"));
        _openResult.Content = _job?.IsDigitalHuman == false
            ? "放大旧版头肩原图" : "放大全身三视图原图";
        // Saved must be explicitly false, so a null job keeps save disabled. The parameters must
        // still match, and the name must not be blank.
        _save.IsEnabled = sessionCurrent && !_working && !_loadingResult && !_headLoading
            && hasCurrentResult && matches && _job?.Saved == false && !string.IsNullOrWhiteSpace(_name.Text);
        _openResult.IsEnabled = sessionCurrent && hasCompletedResult;
        _reloadResult.IsEnabled = sessionCurrent && !_working && !_loadingResult
            && _job?.Status == "SUCCEEDED";
        // Reload appears when the job succeeded but its result has not been verified and displayed
        // locally.
        _reloadResult.Visibility = _job?.Status == "SUCCEEDED" && !hasCompletedResult
            ? Visibility.Visible : Visibility.Collapsed;
        _openResult.Visibility = hasCompletedResult ? Visibility.Visible : Visibility.Collapsed;
        _openHead.IsEnabled = sessionCurrent && hasVerifiedHead;
        _openHead.Visibility = hasVerifiedHead ? Visibility.Visible : Visibility.Collapsed;
        _reloadHead.Visibility = _job?.HeadResult is not null && !hasVerifiedHead
            ? Visibility.Visible : Visibility.Collapsed;
        _reloadHead.IsEnabled = sessionCurrent && !_working && !_headLoading;
        // Covers a new model whose job made a digital human and explicitly did not run body-only.
        var standaloneHeadOnly = _editTarget is null && _job?.IsDigitalHuman == true
            && _job?.BodyOnly == false;
        var showStandaloneHeadSave = standaloneHeadOnly && hasVerifiedHead && !hasCompletedResult;
        _saveHead.Visibility = showStandaloneHeadSave ? Visibility.Visible : Visibility.Collapsed;
        _saveHead.Content = _headSaved ? "头肩数字人已保存" : "保存头肩数字人 · 不收费";
        _saveHead.IsEnabled = sessionCurrent && !_working && !_loadingResult && !_headLoading
            && showStandaloneHeadSave && !_headSaved && !string.IsNullOrWhiteSpace(_name.Text);
        // Restore is offered once something has been generated and the current inputs differ from
        // it.
        _restore.Visibility = _generated is not null && !matches
            ? Visibility.Visible : Visibility.Collapsed;
        _restore.IsEnabled = canEdit;
        _resultSelector.Visibility = Visibility.Collapsed;
        _refresh.IsEnabled = sessionCurrent && !_working;
        _quoteRefresh.IsEnabled = sessionCurrent && !_working && !running;
        // The two Selected calls pass different defaults ("preserve" here, "new" below), so
        // enabling and visibility can differ when no identity is selected.
        _authorized.IsEnabled = canEdit && Selected(_identity, "preserve") == "preserve";
        _authorized.Visibility = Selected(_identity, "new") == "preserve"
            ? Visibility.Visible : Visibility.Collapsed;
        var supportsCompleteInOneGo = _job is null || _job.IsDigitalHuman;
        _completeInOneGo.Visibility = setupScope == PortraitScope.Full && supportsCompleteInOneGo
            && !canStartBody && !canRetryBody && !running ? Visibility.Visible : Visibility.Collapsed;
        _completeInOneGo.IsEnabled = setupScope == PortraitScope.Full && canEdit && supportsCompleteInOneGo
            && !canStartBody && !canRetryBody;
        // The quote texts are only rewritten when the quote is valid; otherwise they keep whatever
        // they showed before.
        if (quoted)
        {
            _quoteDetail.Text = QuoteDetailText();
            _quoteText.Text = setupScope switch
            {
                PortraitScope.HeadOnly => "只做头肩六视图 · 50分；保存头肩数字人不收费",
                PortraitScope.BodyOnly => "只做全身三视图 · 150分（复用现有头肩六视图）",
                _ => "头肩 50 + 全身 150 = 200分"
            };
        }
        UpdateAppearanceModeHints();
        _progress.Visibility = _working || running || _loadingResult || _headLoading
            ? Visibility.Visible : Visibility.Collapsed;
        // Earlier conditions take precedence. For example, a cleared session shows its state even
        // while a job is running.
        _headerState.Text = !sessionCurrent ? "内容已清空" : running ? "原任务制作中"
            : editingExistingModel && _job?.Saved == true ? "已更新当前数字人"
            : editingExistingModel && _job is null ? "正在修改数字人"
            : editingExistingModel && hasCurrentResult ? "新结果已载入 · 待更新"
            : (hasCompletedResult || hasVerifiedHead) && !matches ? "参数已修改 · 未重新生成"
            : hasCurrentResult ? "两张真实结果已载入"
            : _job?.Status == "AWAITING_BODY" ? "头肩已完成 · 等待确认全身"
            : hasVerifiedHead ? "头肩已完成 · 等待全身" : "本地比例示意";
        // The result message is only reassigned in these branches; in any other state it keeps its
        // previous text.
        if ((hasCompletedResult || hasVerifiedHead) && !matches)
            _resultMessage.Text = "参数或参考图已修改，尚未重新生成。下面仍是上次结果，不能按新参数保存；可恢复已生成参数，或再次制作。";
        else if (hasCurrentResult && _job?.BodyOnly == true)
            _resultMessage.Text = "已复用当前头肩六视图并完成新的全身三视图；保存/更新不收费。";
        else if (hasCurrentResult)
            _resultMessage.Text = editingExistingModel
                ? (_job?.Saved == true ? "已更新当前数字人；模特库中的这个数字人已替换为新外观，编号不变。" : "这是重新生成的真实结果；点“更新当前数字人”会用这组结果覆盖原记录，编号不变，也不会新增模特。")
                : (_job?.Saved == true ? "已保存到我的模特，可在后续搭配中选用。"
                    : (_job?.IsDigitalHuman == true ? "这是已校验原图的真实结果。核对人物、身形与妆发后，保存为新的完整数字人。" : "这是旧版六宫格头肩图，不包含完整身体参数。可按原结果保存为模特。"));
        else if (hasVerifiedHead && canStartBody)
            _resultMessage.Text = "头肩六视图已完成并计费50分。核对身份与妆发后，点底部“继续生成全身”支付150分；保存不收费。";
        else if (hasVerifiedHead && canRetryBody)
            _resultMessage.Text = "头肩六视图已完成，全身三视图尚未成功；暂不能保存完整数字人。可查看头肩原图，明确点击底部按钮重试全身150分。";
        _headMessage.Text = _job?.BodyOnly == true && hasVerifiedHead
            ? "复用的现有头肩六视图。与新的全身三视图一起保存。"
            : hasVerifiedHead
            ? "已校验的真实头肩六视图。与全身三视图共同保存为一个数字人。"
            : editingExistingModel && _job is null && _headImage.Source is not null
            ? "当前已保存的头肩六视图（修改前）。重新制作后会显示新结果。" : "头肩六视图尚未载入。";
        // The head message is shown only while no head image is displayed.
        _headMessage.Visibility = _headImage.Source is null ? Visibility.Visible : Visibility.Collapsed;
        // Body-only, editing and legacy jobs are checked before the job's status and stage; an
        // unknown or null stage falls through to the default three-step text.
        _stageProgress.Text = _job?.BodyOnly == true ? "复用现有头肩六视图 → 全身三视图 → 核对保存"
            : editingExistingModel && _job is null ? "修改当前数字人：1 头肩六视图 → 2 全身三视图 → 3 更新保存"
            : _job?.IsDigitalHuman == false ? "旧版六宫格头肩图 · 不含完整身体参数"
            : _job?.Status == "AWAITING_BODY" ? "头肩六视图已完成并计费50分 · 等待确认全身（150分）"
            : _job?.Stage switch
            {
                "head" => "正在制作：1 头肩六视图 → 2 全身三视图 → 3 核对保存",
                "body" => "头肩六视图已完成 → 全身三视图 → 核对保存",
                "completed" => "头肩六视图与全身三视图已完成 → 核对后保存",
                _ => "1 头肩六视图 → 2 全身三视图 → 3 核对保存"
            };
        UpdateFigure();
    }

    /// <summary>
    /// Builds a new wrapping, centered TextBlock for each call, so long button labels wrap instead
    /// of being clipped.
    /// </summary>
    private static TextBlock ActionLabel(string label)
        => new()
        {
            Text = label,
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
            FontSize = 13
        };

    private void UpdateAppearanceModeHints()
    {
        // Skips the hints if either the makeup or the hair slot is missing.
        if (!_slots.TryGetValue("makeup", out var makeupReference)
            || !_slots.TryGetValue("hair", out var hairReference))
            return;
        var makeupHasReference = makeupReference.Source is not null;
        // The accent brush marks the case where a makeup reference exists and the makeup choice is
        // "preserve"; every other case uses the secondary brush.
        var preserveMakeup = Selected(_makeup, "natural") == "preserve";
        _makeupModeHint.Text = makeupHasReference
            ? (preserveMakeup ? "已选参考图 · 当前按参考图上妆" : "已选参考图 · 当前按预设覆盖参考图")
            : "未选参考图 · 当前按预设上妆";
        _makeupModeHint.Foreground = ResourceBrush(makeupHasReference && preserveMakeup
            ? "BrandAccentBrush" : "TextSecondaryOnGlassBrush");

        var hairHasReference = hairReference.Source is not null;
        // Hair counts as following the reference only when both hairstyle and hair color are set
        // to "preserve".
        var preserveHair = Selected(_hairstyle, "preserve") == "preserve"
            && Selected(_hairColor, "preserve") == "preserve";
        _hairModeHint.Text = hairHasReference
            ? (preserveHair ? "已选参考图 · 当前按参考图发型和发色" : "已选参考图 · 当前按预设覆盖发型或发色")
            : "未选参考图 · 当前按预设或脸部参考";
        _hairModeHint.Foreground = ResourceBrush(hairHasReference && preserveHair
            ? "BrandAccentBrush" : "TextSecondaryOnGlassBrush");
    }

    /// <summary>
    /// Prefers the last head result path, then the face slot source's Path, and returns null when
    /// neither exists.
    /// </summary>
    private string ExistingHeadPath()
    {
        if (!string.IsNullOrWhiteSpace(_headPath)) return _headPath;
        return _slots.TryGetValue("face", out var face) ? face.Source?.Path : null;
    }

    /// <summary>
    /// The text depends only on scope, on whether an existing model is being edited, and on the
    /// one-go checkbox. The amounts are fixed text, not values read from _quote.
    /// </summary>
    private string QuoteDetailText() => _scope switch
    {
        PortraitScope.HeadOnly => "只制作头肩六视图，费用50分；保存头肩数字人不收费。之后可再继续全身三视图150分。",
        PortraitScope.BodyOnly => "复用当前模特的头肩六视图，只制作全身三视图，费用150分；保存/更新不收费。",
        _ => _editTarget is null ? (_completeInOneGo.IsChecked == true
            ? "一次完成头肩六视图和全身三视图，共200分；头肩成功后自动继续全身，不再二次确认。保存不收费。"
            : "先出头肩六视图50分，确认后再生成全身三视图150分；全身重试同为150分。保存不收费。")
        : (_completeInOneGo.IsChecked == true
            ? "重新制作头肩六视图和全身三视图，共200分；成功后更新当前数字人，不新增模特。保存更新不收费。"
            : "重新制作头肩六视图先收50分，确认后再生成全身三视图150分；成功后更新当前数字人，不新增模特。")
    };

    /// <summary>
    /// The session is current when the page is neither closed nor invalidated and _session equals
    /// what _currentSession returns. UpdateControls uses this as the first gate for almost every
    /// control.
    /// </summary>
    public bool IsSessionCurrent => !_closed && !_invalidated && _session == _currentSession();
}
