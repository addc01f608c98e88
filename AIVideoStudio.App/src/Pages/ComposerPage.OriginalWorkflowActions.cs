using System.Text.Json;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.Media.Playback;

using Windows.Storage.Pickers;
using WinRT.Interop;
using VideoWorkflowPresentation = AIVideoStudio.Core.Services.VideoWorkflowPresentation;
using Brushes = Microsoft.UI.Xaml.Media.SolidColorBrush;
using Application = Microsoft.UI.Xaml.Application;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    private sealed partial class VideoWorkflowSession {
    /// <summary>
    /// The supplement is listed before preparation starts, so the preview works even if later steps
    /// fail; its LocalPath decides between local extraction and server-side extraction from a saved
    /// job.
    /// </summary>
    async Task PrepareVideoAsync(WorkflowMaterial supplement)
    {
        previewMedia.Pause();
        // Replacing rather than appending by default prevents stale continuation/frame roles from being silently reused.
        supplements.RemoveAll(x => x.Role is "prefix_video" or "end_frame" or "continuation_video");
        supplements.Add(supplement);
        UpdateChoices();
        // These are declared outside the try so the finally block can delete the temporary files
        // even when a later upload throws.
        string? localFrame = null, localTail = null;
        try
        {
            var prefix = supplement;
            var localPath = supplement.LocalPath;
            WorkflowMaterial frame;
            WorkflowMaterial tail;
            if (localPath is not null)
            {
                status.Text = "正在本地截取视频最后一帧…";
                localFrame = await LocalVideoEndFrame.ExtractAsync(localPath, Path.Combine(AppPaths.JobsDirectory, "workflow-preparation"), lifetime.Token);
                status.Text = "本地尾帧已取得，正在准备分析素材…";
                // The prefix is uploaded before the frame and the tail because both of those
                // uploads pass prefix.AssetId as their parent asset.
                prefix = await CreateMaterialAsync(localPath, "prefix_video");
                var e = await client.UploadAsync(localFrame, "end_frame", lifetime.Token, prefix.AssetId);
                frame = new("end_frame", null, WorkflowText(e, "url"), WorkflowText(e, "assetId"), null, null);
                status.Text = "正在本地准备末段动作参考…";
                localTail = await LocalVideoEndFrame.ExtractTailAsync(localPath, Path.Combine(AppPaths.JobsDirectory, "workflow-preparation"), lifetime.Token);
                var u = await client.UploadAsync(localTail, "continuation_video", lifetime.Token, prefix.AssetId);
                tail = new("continuation_video", null, WorkflowText(u, "url"), WorkflowText(u, "assetId"), null, null);
            }
            else
            {
                status.Text = "正在自动提取已有成片的最后一帧…";
                var f = await client.SendAsync(HttpMethod.Post, "materials/end-frame", new { prefixMaterial = ToWorkflowMaterial(prefix) }, lifetime.Token);
                frame = new("end_frame", prefix.SourceJobId, WorkflowText(f, "url"), WorkflowText(f, "assetId"), null, null);
                var u = await client.SendAsync(HttpMethod.Post, "materials/continuation-video", new { prefixMaterial = ToWorkflowMaterial(prefix) }, lifetime.Token);
                tail = new("continuation_video", prefix.SourceJobId, WorkflowText(u, "url"), WorkflowText(u, "assetId"), null, null);
            }
            // Cleared a second time because the same roles may have been added again while the
            // awaits above were running; the prefix, frame and tail go in together, so analysis
            // never sees half a set.
            supplements.RemoveAll(x => x.Role is "prefix_video" or "end_frame" or "continuation_video");
            supplements.Add(prefix); supplements.Add(frame); supplements.Add(tail);
            UpdateChoices();
            status.Text = "视频与尾帧已准备好，选择新增段时长后分析获取建议。";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Keep the thumbnail/player and the selected video. The user can retry after the transient service issue.
            UpdateChoices();
            status.Text = "视频素材准备未完成：" + ex.Message + "\n视频预览已保留，准备好素材后才能分析续写。";
        }
        finally
        {
            // Temporary frame and tail files are always deleted, including on cancellation; the
            // uploaded copies stay with the service.
            foreach (var file in new[] { localFrame, localTail })
                if (file is not null && File.Exists(file))
                    File.Delete(file);
        }
    }
#if false // second copy: PrepareAnalysisAsync (.OriginalWorkflowMaterials.cs) keeps each mode's roles with its own filter
    /// <summary>
    /// In extend mode, reference and source videos are left out. In every other mode, the three
    /// continuation roles are left out.
    /// </summary>
    bool FitsWorkflowMode(WorkflowMaterial x) => WorkflowMode() == "extend"
        ? x.Role is not ("reference_video" or "source_video")
        : x.Role is not ("prefix_video" or "end_frame" or "continuation_video");
#endif
    /// <summary>Restart only real-time advice; all other form values—including the selected video and supplements—are kept.</summary>
    async Task RefreshQuoteAsync()
    {
        // Every call takes a new version number, and only the newest request may store its quote
        // or change the status text. Overlapping refreshes from mode and seconds changes can
        // finish out of order.
        var request = ++quoteVersion;
        // A materials/settings change can make a previous estimate stale.
        var seconds = SecondsChoice();
        // The old quote is cleared first so generation cannot go ahead on a price that no longer
        // fits the settings.
        initialQuote = default;
        UpdateGenerateState();
        try
        {
            var option = await Services.ResolveAnalysisOptionAsync(lifetime.Token);
            // When no analysis option resolves, an empty option id is sent.
            var quote = await client.SendAsync(HttpMethod.Post, "quote", new { outputSeconds = seconds, analysisOptionId = option?.OptionId ?? "", providerId = Services.Settings.ActiveProviderId, resolution = Services.Settings.DefaultVideoResolution }, lifetime.Token);
            if (lifetime.IsCancellationRequested || !IsActiveWorkflowPage() || request != quoteVersion) return;
            initialQuote = quote;
        }
        catch (OperationCanceledException) when (lifetime.IsCancellationRequested) { return; }
        catch (Exception ex)
        {
            // A backend that does not expose the quote endpoint is treated as unavailable. The product must not fake a zero price.
            Services.Logger.Write("原创视频报价加载失败：" + ex.Message);
            // The error text only shows for the newest request while nothing else is working and
            // the draft has unsaved changes, so it does not overwrite newer status messages.
            if (!lifetime.IsCancellationRequested && IsActiveWorkflowPage() && request == quoteVersion && !working && draftDirty)
                status.Text = "价格暂未加载成功，可先选择素材，切换玩法后重新查价。";
        }
        // The state refreshes after both success and failure, but a superseded request leaves it
        // to the newer one.
        if (!lifetime.IsCancellationRequested && request == quoteVersion) UpdateGenerateState();
    }
    async void OnModeChanged(object sender, SelectionChangedEventArgs e)
    {
        if (rendering) return;
        // Recommendations must match the selected task. Clearing supplements avoids a stale prefix+continuation artifact.
        supplements.RemoveAll(x => x.Role is "prefix_video" or "end_frame" or "continuation_video" or "background");
        UpdateChoices();
        await RefreshQuoteAsync();
    }
    void OnThemeChanged(object sender, TextChangedEventArgs e)
    {
        // Changing the theme must not erase already selected media or restart stale generation.
        if (!rendering && !working) UpdateChoices();
    }
    async void OnPickBackgroundClicked(object sender, RoutedEventArgs e)
    {
        await RunLockedWorkflowAsync(async () =>
        {
            // The mode is checked again inside the lock, since it may have changed while the lock
            // was being awaited.
            if (WorkflowMode() != "background") return;
            var files = await PickImageFilesAsync(false);
            if (files.Paths.Count == 0) { status.Text = files.Problems.Count > 0 ? string.Join(" ", files.Problems) : "没有选中背景图。"; return; }
            var path = files.Paths[0];
            supplements.RemoveAll(x => x.Role == "background");
            supplements.Add(await CreateMaterialAsync(path, "background"));
            UpdateChoices();
        });
    }
    async Task<bool> ConfirmReferenceTrimAsync(ReferenceVideoTrimPrompt prompt)
    {
        // Continuations run asynchronously so that a button click completing the result does not
        // run the rest of this method inside the click handler.
        var decision = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        var notice = new StackPanel { Spacing = 8 };
        notice.Children.Add(NoticeText(string.Concat(
            $"当前视频 {prompt.DurationSeconds:0.#} 秒，系统参考视频最长 15 秒。",
            prompt.MaximumSeconds < 15 ? $"当前线路上限 {prompt.MaximumSeconds:0.#} 秒。" : "",
            $"是否截取开头 {prompt.MaximumSeconds:0.#} 秒？原文件不会修改。")));
        var agree = new Button { Content = $"同意，截取前 {prompt.MaximumSeconds:0.#} 秒" };
        var decline = new Button { Content = "不同意，返回" };
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        buttons.Children.Add(agree);
        buttons.Children.Add(decline);
        notice.Children.Add(buttons);
        agree.Click += (_, _) => decision.TrySetResult(true);
        decline.Click += (_, _) => decision.TrySetResult(false);
        // Closing the dialog counts as declining. TrySetResult makes sure only the first of click
        // or close takes effect.
        TypedEventHandler<ContentDialog, ContentDialogClosedEventArgs> closed = (_, _) => decision.TrySetResult(false);
        dialog.Closed += closed;
        panel.Children.Insert(0, notice);
        workflowContent.ChangeView(null, 0, null);
        try
        {
            // The returned task (set outside this method) ends the wait with false; otherwise the
            // user's answer is used.
            var decided = await Task.WhenAny(decision.Task, returned.Task) == decision.Task;
            if (decided) decided = await decision.Task;
            return decided;
        }
        finally
        {
            // Both the handler and the notice are removed on every exit, so repeated prompts do
            // not pile up.
            dialog.Closed -= closed;
            panel.Children.Remove(notice);
        }
    }
    async void OnSecondsChanged(object sender, SelectionChangedEventArgs e)
    {
        if (rendering) return;
        UpdateChoices();
        await RefreshQuoteAsync();
    }
    void OnAudioModeChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!rendering) UpdateGenerateState();
    }
    void OnVoiceChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!rendering) UpdateGenerateState();
    }
    async void OnAnalyzeClicked(object sender, RoutedEventArgs e) => await RunLockedWorkflowAsync(AnalyzeClickedAsync);
    async Task AnalyzeClickedAsync() => await analysisProgress.RunAsync(AnalyzeAsync);
    async Task AnalyzeAsync()
    {
        if (!string.IsNullOrWhiteSpace(theme.Text) && !recommendationEditingAvailable)
            throw new InvalidOperationException("后台尚未加载主题与方案编辑支持，暂不能按主题分析。");
        if (VideoWorkflowPresentation.IsAnalysisFailure(current) && !VideoWorkflowPresentation.CanRetryAnalysis(current))
            throw new InvalidOperationException("预授权状态尚未确认，请先刷新进度后再重新分析。");
        // The analysis price is recorded before the draft is saved. If saving changes the price,
        // the request stops so the user is never charged an amount they did not see.
        var expected = CurrentNumber("analysisCent");
        if (draftDirty || WorkflowId().Length == 0) await CreateOrPatchAsync();
        if (CurrentNumber("analysisCent") != expected)
            throw new InvalidOperationException("报价已更新，请查看按钮上的新价格后再点击分析。");
        status.Text = WorkflowMode() switch
        {
            "background" => HasBackgroundImage()
                ? "模型正在分析原片和你指定的背景图，生成 1 套锁定方案，请稍候…"
                : "模型正在分析原片背景与素材，生成换背景方案，请稍候…",
            "extend" => "模型正在一次分析，生成 3 套简洁续写方案，请稍候…",
            "remake" => "模型正在一次分析，生成 3 套简洁口播方案，请稍候…",
            _ => "模型正在分析素材、建议拍法并独立检查，请稍候…"
        };
        // Edits made to the previous set of recommendations would not fit the new analysis.
        editedRecommendations.Clear();
        // Both the confirmation version and the price are sent, so a change made on the server
        // between these steps can be rejected there.
        var m = await Mutate("analyze", new { expectedConfirmationVersion = ConfirmationVersion(), expectedAnalysisCent = expected });
        ApplyStatus(m);
        if (WorkflowMode() == "background")
        {
            var displayed = VideoWorkflowPresentation.GetChoices(m);
            // Auto-selection happens only when there is exactly one choice, nothing is selected
            // yet, and the status allows selecting.
            if (displayed.Count == 1 && WorkflowText(m, "selectedRecommendationId").Length == 0 && VideoWorkflowPresentation.CanSelect(m))
            {
                // A makeover has one model-recommended plan. The user should not have to perform a second "select"
                // ceremony before seeing the locked review and the direct-submission button.
                var single = displayed[0];
                var selected = await client.SendAsync(HttpMethod.Post, $"{Uri.EscapeDataString(WorkflowId())}/recommendation", new { expectedConfirmationVersion = ConfirmationVersion(), recommendationId = single.Id }, lifetime.Token);
                ApplyStatus(selected);
            }
        }
    }
    async void OnRecoverClicked(object sender, RoutedEventArgs e) => await RunLockedWorkflowAsync(async () =>
    {
        var recovered = await client.SendAsync(HttpMethod.Post, $"{Uri.EscapeDataString(WorkflowId())}/recover", new { }, lifetime.Token);
        ApplyStatus(recovered);
    });
    async void OnCancelClicked(object sender, RoutedEventArgs e) => await RunLockedWorkflowAsync(async () =>
    {
        var cancelled = await Mutate("cancel", new { });
        ApplyStatus(cancelled);
    });
    async void OnSavedChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!rendering && saved.SelectedItem is ComboBoxItem { Tag: string id })
            await RunLockedWorkflowAsync(async () => await OpenSavedWorkflowAsync(id));
    }
    async Task LoadSavedWorkflowsAsync()
    {
        try
        {
            ClearSavedWorkflows();
            var result = await client.SendAsync(HttpMethod.Get, "", null, lifetime.Token);
            if (lifetime.IsCancellationRequested || !IsActiveWorkflowPage()) return;
            // Both a bare array and an object with an items array are accepted.
            var items = result.ValueKind == JsonValueKind.Array ? result : WorkflowField(result, "items");
            if (items.ValueKind != JsonValueKind.Array) return;
            foreach (var item in items.EnumerateArray())
            {
                var modeIndex = Array.IndexOf(WorkflowModes, WorkflowText(item, "mode"));
                // Index 0 is never listed, and an unknown mode gives -1; both are skipped.
                if (modeIndex > 0)
                    saved.Items.Add(new ComboBoxItem { Content = WorkflowModeLabels[modeIndex] + " · " + WorkflowState(WorkflowText(item, "state")), Tag = WorkflowText(item, "workflowId") });
            }
        }
        catch (OperationCanceledException) when (lifetime.IsCancellationRequested) { return; }
        catch (Exception ex)
        {
            // History lookup failure is logged but does not block the current draft.
            Services.Logger.Write("原创视频历史加载失败：" + ex.Message);
        }
    }
#if false // second copy: VideoWorkflowSession.LoadWorkflowAsync (.OriginalWorkflowVoices.cs) lists the ready voices with its own filter
    bool VoiceChoiceReady(JsonElement x) => WorkflowText(x, "state") == "ready"
        && readyProviders.Contains(WorkflowText(x, "providerId"))
        && WorkflowText(x, "voiceId").Length > 0;
#endif
    async void OnReloadVoicesClicked(object sender, RoutedEventArgs e)
    {
        if (!voicesLoading && !working) await LoadVoicesAsync();
    }
    async Task PollWorkflowAsync()
    {
        try
        {
            while (!lifetime.IsCancellationRequested)
            {
                // Every 4 seconds. Cancelling the lifetime ends the delay and the loop quietly.
                await Task.Delay(TimeSpan.FromSeconds(4), lifetime.Token);
                // Skipped while another action runs, while an editor is open, or while no workflow
                // is saved. The loop keeps going, so polling resumes afterwards.
                if (working || editorOpen || !IsActiveWorkflowPage() || WorkflowId().Length == 0) continue;
                var state = WorkflowText(current, "state");
                var delivery = WorkflowText(WorkflowField(current, "delivery"), "state");
                // Recovery only runs in states that are still waiting on work outside the app, or
                // while a delivery is authorized.
                if (needsRecovery || state is "pending_video" or "polling" or "result_unknown" or "audio_pending" or "composing" || delivery == "authorized")
                    await RunLockedWorkflowAsync(async () =>
                    {
                        var recovered = await client.SendAsync(HttpMethod.Post, $"{Uri.EscapeDataString(WorkflowId())}/recover", new { }, lifetime.Token);
                        ApplyStatus(recovered);
                    });
            }
        }
        catch (OperationCanceledException) when (lifetime.IsCancellationRequested) { }
    }
    /// <summary>
    /// Polling never finishes while the page is alive, so this Task.WhenAll only completes once the
    /// lifetime is cancelled.
    /// </summary>
    async Task RefreshWorkflowAndLoadingsAsync() =>
        await Task.WhenAll(RefreshQuoteAsync(), LoadSavedWorkflowsAsync(), LoadVoicesAsync(), PollWorkflowAsync());
    async void OnWorkflowDialogOpened(ContentDialog sender, ContentDialogOpenedEventArgs args) => await RefreshWorkflowAndLoadingsAsync();
    /// <summary>
    /// The dialog stays open only when the variable is exactly "1"; any other value, or none,
    /// closes it after capture.
    /// </summary>
    async void OnWorkflowProbeDialogOpened(ContentDialog sender, ContentDialogOpenedEventArgs args) =>
        await RunWorkflowProbeAsync(Environment.GetEnvironmentVariable("AIVIDEO_ORIGINAL_THEME_EDITOR_PROBE") != "1");

    Task RunWorkflowProbeAsync(bool closeAfter = true) => CaptureOriginalWorkflowEvidence(
        mode,
        layout,
        () => new
        {
            ownerAuthority = sharedDialog is not null && ReferenceEquals(dialog, sharedDialog),
            selectedMode = WorkflowMode(),
            source = ViewModel.Video.Path,
            preview = videoPreview.Visibility.ToString(),
            upload = reference.IsEnabled,
            modeEnabled = mode.IsEnabled,
            changeLabels = WorkflowElements(layout).OfType<Button>().Count(x => x.Content as string == "更换视频"),
            sourceTitles = WorkflowElements(layout).OfType<ContentControl>().Count(x => x.Content is "从电脑上传" or "从已有成片选择"),
            secondsVisible = secondsChoice.Visibility.ToString(),
            legacyChoices = choices.Children.Count,
            generateEnabled = generate.IsEnabled,
            generateVisible = generate.Visibility.ToString(),
            audioModes = audioMode.Items.Cast<string>().ToArray(),
            voiceVisible = voiceChoice.Visibility.ToString(),
            voiceEnabled = voiceChoice.IsEnabled,
            voiceItems = voiceChoice.Items.Count,
            voiceInPanel = ReferenceEquals(voiceChoice.Parent, panel),
            submitEnabled = !draftDirty && VideoWorkflowPresentation.CanGenerate(current),
            status = status.Text,
            statusCritical = ReferenceEquals(status.Foreground, Application.Current.Resources["SystemFillColorCriticalBrush"]),
            recommendButton = recommend.Content,
            recommendEnabled = recommend.IsEnabled,
            retryPriceHint = retryPriceHint.Text
        },
        value => ApplyStatus(value),
        closeAfter,
        dialog);
    }
}
