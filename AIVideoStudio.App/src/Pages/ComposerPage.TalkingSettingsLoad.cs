using System.Text.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    private sealed partial class WorkflowDialogScope {
    private async Task LoadTalkingEditorAsync()
    {
        status.Text = "正在连接后台，检查口播编辑功能…";
        var capabilities = await client.SendAsync(HttpMethod.Get, "capabilities", null, lifetime.Token);
        // Only a JSON true enables plan editing; a missing field, false or a string all leave it
        // off.
        recommendationEditing = WorkflowField(capabilities, "recommendationEditing").ValueKind == JsonValueKind.True;
        // The editor needs talkingEditorVersion as an integer of at least 1; a missing,
        // non-numeric or out-of-range value makes the page report that the server must be updated
        // and stop before quoting.
        available = WorkflowJsonNumbers.TryGetInt32Safe(WorkflowField(capabilities, "talkingEditorVersion"), out var version)
                    && version >= 1;
        if (!available)
        {
            status.Text = "当前后台尚未加载新版口播编辑与测时功能，请更新后台后使用。";
            return;
        }
        status.Text = "后台已连接，正在加载报价…";
        var option = await Services.ResolveAnalysisOptionAsync(lifetime.Token);
        analysisOption = option?.OptionId;
        // Output length is derived from the source video's duration; a missing duration is passed
        // as 0.
        var seconds = AIVideoStudio.Core.Services.VideoWorkflowInputs.OutputSeconds(
            "remake", host.ViewModel.Video.Info?.DurationSeconds ?? 0, 5, 4);
        initialQuote = await client.SendAsync(HttpMethod.Post, "quote", new
        {
            outputSeconds = seconds,
            analysisOption = analysisOption ?? "",
            providerId = Services.Settings.ActiveProviderId,
            resolution = Services.Settings.DefaultVideoResolution
        }, lifetime.Token);
        status.Text = "正在读取当前账号的音色…";
        var voicesDocument = await client.SendAsync(HttpMethod.Get, "voices", null, lifetime.Token);
        voices.Items.Clear();
        var items = WorkflowField(voicesDocument, "items");
        // Only voices whose state is "ready" are listed; each tag holds a clone so the element
        // outlives the response document.
        if (items.ValueKind == JsonValueKind.Array)
            foreach (var voice in items.EnumerateArray().Where(x => WorkflowText(x, "state") == "ready"))
                voices.Items.Add(new ComboBoxItem
                {
                    Content = WorkflowText(voice, "label"),
                    Tag = voice.Clone()
                });
        // Falls back to the first ready voice when none is preferred; with no voices the selection
        // stays null and the status asks the user to save a voice.
        voices.SelectedItem = voices.Items.OfType<ComboBoxItem>().FirstOrDefault(IsPreferredVoice)
                              ?? voices.Items.OfType<ComboBoxItem>().FirstOrDefault();
        status.Text = voices.Items.Count == 0 ? "暂无可用音色，请在主窗口的我的音色中保存后重新加载。" : "报价和音色已就绪，可以分析三套口播方案。";
        await RefreshAccessoryOptionAsync();
    }

    private async Task LoadCurrentAsync()
    {
        // The fixture path runs only when both the probe flag and the environment variable equal
        // "1"; it injects the current input signature so the fixture passes the signature check.
        if (OriginalWorkflowProbeEnabled
            && Environment.GetEnvironmentVariable("AIVIDEO_TALKING_EDITOR_PROBE") == "1")
        {
            var fixture = Path.Combine(AIVideoStudio.Core.Services.AppPaths.RootDirectory, "workflow-ui-fixture.json");
            using var document = JsonDocument.Parse(await File.ReadAllTextAsync(fixture));
            var workflow = JsonNode.Parse(document.RootElement.GetRawText())!;
            workflow["constraints"]!["clientInputSignature"] = inputSignature;
            var voiceId = WorkflowText(WorkflowField(document.RootElement, "narration"), "voiceId");
            voices.Items.Add(new ComboBoxItem
            {
                Content = "卫衣 · 已保存音色",
                Tag = JsonSerializer.SerializeToElement(new { provider = "qwen", state = "cloned", id = voiceId })
            });
            available = true;
            SetPass(JsonSerializer.SerializeToElement(workflow));
            confirm.IsChecked = true;
            UpdateButtons();
            await RunTalkingEditorProbeAsync(content, ProbeSnapshot, Close, dialog);
            return;
        }
        await RunGuardedAsync(LoadSessionAsync);
    }

    private async Task ChooseRecommendationAsync(AIVideoStudio.Core.Services.VideoWorkflowChoice choice)
    {
        // A no-op when a render is already in progress or the chosen plan is already the selected
        // one, so re-clicking the current plan sends no request.
        if (rendering || choice.Id == WorkflowText(current, "selectedRecommendationId")) return;
        await SelectRecommendationAsync(choice.Id);
    }

    private async Task EditRecommendationAsync(string id)
    {
        var choice = AIVideoStudio.Core.Services.VideoWorkflowPresentation.GetChoices(current)
            .FirstOrDefault(item => item.Id == id);
        if (choice is null) return;
        await RunGuardedAsync(async () =>
        {
            var edit = await host.CaptureEditedRecommendationAsync(PlanFor(choice), false, dialog, lifetime.Token);
            if (edit is null) return;
            recommendationEdits[id] = edit;
            RenderRecommendations();
            // Editing the currently selected plan clears the confirmation, so the user has to
            // confirm again before the edited plan can be used.
            if (id == WorkflowText(current, "selectedRecommendationId"))
                confirm.IsChecked = false;
            status.Text = recommendationEditing
                ? "方案已保存到当前窗口，引用时会同步到后台。实际口播仍以右侧口播文案为准。"
                : "方案已保存到当前窗口；后台尚未加载方案编辑支持，暂不能引用编辑后的方案。";
        });
    }

    private async Task SelectAndQuoteAsync(string id)
    {
        // The voice is captured before posting, because SetPass replaces the workflow state and
        // may reset the combo box; it is then matched back by voiceId afterwards.
        var selectedVoice = SelectedVoice();
        var quoted = await PostWorkflowAsync("recommendation", new
        {
            turn = TurnNumber(),
            id
        }, null);
        SetPass(quoted);
        var match = voices.Items.OfType<ComboBoxItem>().FirstOrDefault(x =>
            WorkflowText((JsonElement)x.Tag!, "voiceId") == selectedVoice);
        if (match is not null)
        {
            // The rendering flag is raised around the programmatic selection so selection-change
            // handling that checks it treats this as a restore, not a user pick; it is cleared
            // before UpdateButtons runs.
            rendering = true;
            voices.SelectedItem = match;
            rendering = false;
            UpdateButtons();
        }
    }

    private async Task LoadWorkflowAsync(string id)
    {
        var loaded = await client.SendAsync(HttpMethod.Get, Uri.EscapeDataString(id), null, lifetime.Token);
        SetPass(loaded);
    }

#if false // only WorkflowDialogScope's second copy of the workflow dialog uploaded through it; the dialog built is VideoWorkflowSession (ShowVideoWorkflowAsync)
    private async Task AppendWorkflowMaterial(List<object> materials, string path, string role, string? sourceId = null)
    {
        // A missing file is silently skipped, so the materials list can come back shorter than the
        // paths given.
        if (!File.Exists(path)) return;
        var uploaded = await client.UploadAsync(path, role, lifetime.Token, sourceId);
        materials.Add(new { role, assetId = WorkflowText(uploaded, "assetId") });
    }
#endif
    }

    private string DraftTitle(bool styleMode, AIVideoStudio.Core.Services.StyleShootSelection styleSelection,
        bool buyerShowPhotoSet, bool buyerShowDesignAction)
    {
        if (styleMode) return "风格拍摄 · " + styleSelection.Name;
        var title = string.IsNullOrWhiteSpace(ViewModel.Title) ? "人物照" : ViewModel.Title.Trim();
        // Buyer-show titles drop a leading "拍摄 · " and get a "买家秀 · " prefix unless they already
        // start with 买家秀; plain titles get "拍摄 · " at most once. For example "拍摄 · 夏装" becomes
        // "买家秀 · 夏装".
        if (buyerShowPhotoSet | buyerShowDesignAction)
        {
            if (title.StartsWith("拍摄 · ", StringComparison.Ordinal))
                title = title["拍摄 · ".Length..].Trim();
            return title.StartsWith("买家秀", StringComparison.Ordinal) ? title : "买家秀 · " + title;
        }
        return title.StartsWith("拍摄 · ", StringComparison.Ordinal) ? title : "拍摄 · " + title;
    }

    private void ReportPrecheck(string message)
    {
        SetPrecheckMessage(message);
        App.ViewModel.StatusBar = message;
    }

#if false // second copy: the buyer-show batch (.BuyerShowRecord.cs) grades its photos with ReferenceGrade.ComputeProfile inline, the single shoot (.ClientShootSubmit.cs) through BuyerShowGradeWriter
    private static AIVideoStudio.Core.Services.BuyerShowGradeProfile BuyerShowGrade(string[] buyerShowPhotos) =>
        AIVideoStudio.Core.Services.ReferenceGrade.ComputeProfile(buyerShowPhotos, message =>
            Services.Logger.Write("买家秀调色：" + message));
#endif

    private void ReportSingleShootStage(string message, JobRecord? preparingJob, SubmissionFeedbackViewModel? feedback)
    {
        Services.Logger.Write("拍照片页（新合同）：" + message);
        var clientMessage = UserFacingShootStage(message);
        // Logging happens on the calling thread, while UI and view-model updates are marshalled to
        // the dispatcher queue.
        DispatcherQueue.TryEnqueue(() =>
        {
            ViewModel.UpdateClientShootStage(clientMessage);
            App.ViewModel.StatusBar = clientMessage;
            if (preparingJob is not null)
            {
                preparingJob.StatusDetail = clientMessage;
                ViewModel.UpdateClientShootPreparing(preparingJob);
            }
            if (feedback is not null)
            {
                feedback.StatusTitle = "正在准备拍摄";
                feedback.Message = clientMessage;
                feedback.IsBusy = true;
            }
        });
    }

    private static void EnsureBatchContext(string account, string baseUrl, string provider)
    {
        // Cancels the batch when the account token, base URL or provider has changed since it
        // started, so later items are not sent under different credentials.
        if (account != Services.Settings.CloudAccountToken || baseUrl != CurrentBaseUrl()
            || provider != Services.Settings.ActiveProviderId)
            throw new OperationCanceledException("页面、账号或生成线路已切换，已停止后续任务。");
    }

    private static bool IsOtherAccountItem(SingleVideoBatchItem item, string baseUrl, string? account)
    {
        var source = item.Unit.CatalogSource;
        // Items with no catalog source are never treated as belonging to another account.
        return source is not null
               && source.AccountScope != AIVideoStudio.Core.Services.CatalogMediaSync.AccountScope(baseUrl, account ?? "");
    }

    private static bool ExceedsImageLimit(SingleVideoBatchItem item, VideoBatchIdentity identity, int imageLimit) =>
        item.Unit.Paths.Count + (identity.AppearanceFor(item) == null ? 0 : 1) > imageLimit;
}
