/*
 * Builds and shows a modal dialog for narrating a long video project: writing the script, picking
 * or cloning a voice, synthesizing audio and managing background music. The method first checks
 * that the project can take narration and that the reference video is on disk, then creates a
 * cloud workflow client and lays out every control in a scrollable panel. Local functions share
 * captured state: busy, pending, selectedVoice, the cached audio fields and a cancellation source.
 * StateChanged recomputes each control's enabled and visible state from that state and the
 * project. Action buttons only stage a PendingConfirmation, and the confirm button hands its
 * action key to RunTask.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using Windows.Storage.Pickers;
using Windows.Media.Playback;
using Windows.Media.Core;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// Returns early after a message when a precondition fails; otherwise it awaits the dialog, so
    /// the caller resumes only after the user dismisses it.
    /// </summary>
    private async Task LongVideoNarrationAsync()
    {
        // The null-forgiving operator means a loaded project is required here; a null Project
        // throws at the first member access.
        var project = LongVideoWorkspaceControl.Project!;
        if (!project.CanEditNarration)
        {
            await ShowLongVideoMessageAsync("口播/配音", "请先完成所有分段的生成，再写口播。");
            return;
        }
        // Cloning reads the reference video, so a blank path is rejected before File.Exists runs,
        // and a path to a deleted file is rejected too.
        if (string.IsNullOrWhiteSpace(project.ReferenceVideoPath) || !File.Exists(project.ReferenceVideoPath))
        {
            await ShowLongVideoMessageAsync("口播/配音", "参考视频文件不存在，无法克隆原片音色。");
            return;
        }

        // The subaccount token wins; the account token is used only when the subaccount token is
        // null, empty or whitespace. If both are missing, the client gets an empty string.
        var cloudToken = string.IsNullOrWhiteSpace(Services.Settings.CloudSubaccountToken) ? Services.Settings.CloudAccountToken : Services.Settings.CloudSubaccountToken;
        // The environment variable overrides the settings URL whenever it is defined, even as an
        // empty string, because ?? only replaces null.
        var baseUrl = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl;
        // Dialog.Closed cancels this source, which stops every cloud request and polling delay
        // that uses its token; it is disposed when the method returns after ShowAsync.
        using var lifetime = new CancellationTokenSource();
        var client = new CloudVideoWorkflowClient(Services.HttpClient, baseUrl, cloudToken ?? "");
        var analysisDirectory = project.AnalysisDirectory;
        // These locals snapshot the saved narration, and SaveNarrationAudio and RejectOldNarration
        // rewrite localAudio, audioText and audioVoiceId so they track the project; all three stay
        // null when the project has no narration.
        string? linesJson = string.IsNullOrWhiteSpace(project.NarrationLinesJson) ? null : project.NarrationLinesJson;
        string? localAudio = project.HasNarration ? project.NarrationAudioPath : null;
        string? audioText = project.HasNarration ? project.NarrationText.Trim() : null;
        string? audioVoiceId = project.HasNarration ? project.NarrationVoiceId : null;
        // busy locks controls during long work; closed lets handlers that resume after an await
        // skip touching a dialog that has already closed.
        var busy = false; var closed = false;

        var panel = new StackPanel { Spacing = 12, RequestedTheme = ElementTheme.Dark, HorizontalAlignment = HorizontalAlignment.Stretch };
        panel.Children.Add(Text("长视频口播 / 配音", 13));
        var script = new TextBox { Header = "口播文案", Text = project.NarrationText, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 180, MaxHeight = 340, MaxLength = 2000, HorizontalAlignment = HorizontalAlignment.Stretch };
        panel.Children.Add(script);
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var generate = new Button { Content = "生成文案（Qwen）", MinHeight = 36 }; var clear = new Button { Content = "清空", MinHeight = 36 };
        actions.Children.Add(generate); actions.Children.Add(clear); panel.Children.Add(actions);
        var voices = new ComboBox { Header = "音色", PlaceholderText = "加载音色…", HorizontalAlignment = HorizontalAlignment.Stretch }; panel.Children.Add(voices);
        var voiceActions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var clone = new Button { Content = "克隆参考视频声音", MinHeight = 36 }; var refreshVoices = new Button { Content = "刷新音色", MinHeight = 36 };
        voiceActions.Children.Add(clone); voiceActions.Children.Add(refreshVoices); panel.Children.Add(voiceActions);
        // Speed is limited to 0.8–1.6 and starts at 1.1, with spin steps of 0.05.
        var speed = new NumberBox { Header = "语速", Minimum = .8, Maximum = 1.6, Value = 1.1, SmallChange = .05, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline, Width = 160 };
        panel.Children.Add(speed);
        var synth = new Button { Content = "生成整条配音", MinHeight = 40, HorizontalAlignment = HorizontalAlignment.Stretch };
        // When the resource is missing or is not a Style, the button keeps its default look
        // instead of throwing.
        if (Application.Current.Resources.TryGetValue("PrimaryActionButtonStyle", out var primaryStyle) && primaryStyle is Style style) synth.Style = style;
        panel.Children.Add(synth);

        // The confirmation area stays hidden until an action is staged; StateChanged shows it
        // whenever pending is non-null.
        var confirmPanel = new StackPanel { Spacing = 8, Visibility = Visibility.Collapsed };
        var confirmText = Text("", 12); confirmPanel.Children.Add(confirmText);
        var confirmRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var confirmYes = new Button { Content = "确认", MinHeight = 34 }; var confirmNo = new Button { Content = "取消", MinHeight = 34 };
        confirmRow.Children.Add(confirmYes); confirmRow.Children.Add(confirmNo); confirmPanel.Children.Add(confirmRow); panel.Children.Add(confirmPanel);
        var status = Text("", 13); panel.Children.Add(status);

        // The player is disposed when the method returns, which happens only after the dialog
        // closes because ShowAsync is awaited.
        using var player = new MediaPlayer { AutoPlay = false };
        var play = new Button { Content = "播放配音", MinHeight = 36, Visibility = Visibility.Collapsed };
        var playerElement = new MediaPlayerElement { Height = 72, AreTransportControlsEnabled = true, Visibility = Visibility.Collapsed };
        playerElement.SetMediaPlayer(player);
        panel.Children.Add(play); panel.Children.Add(playerElement); panel.Children.Add(Text("", 15)); panel.Children.Add(Text("", 13));

        var bgmActions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var separateBgm = new Button { Content = "自动分离原片 BGM", MinHeight = 36 };
        var pickBgm = new Button { Content = "选择本地音乐", MinHeight = 36 };
        var clearBgm = new Button { Content = "不使用 BGM", MinHeight = 36 };
        bgmActions.Children.Add(separateBgm); bgmActions.Children.Add(pickBgm); bgmActions.Children.Add(clearBgm); panel.Children.Add(bgmActions);
        var bgmVolume = new Slider { Header = "BGM 音量", Minimum = 0, Maximum = 1, StepFrequency = .01, Value = project.BgmVolume, Width = 260 };
        panel.Children.Add(bgmVolume);
        // A stored BGM status string is shown as is; without one, the text depends only on whether
        // a BGM path is set. StateChanged repeats the same choice.
        var bgmStatus = Text(string.IsNullOrWhiteSpace(project.BgmStatus) ? (string.IsNullOrWhiteSpace(project.BgmPath) ? "未设置 BGM" : "BGM 已就绪") : project.BgmStatus, 13); panel.Children.Add(bgmStatus);
        // Guards the volume handler so slider events raised before the wiring finishes do not
        // write into the project; it is set to true only after every handler is attached.
        var bgmVolumeReady = false;

        var dialog = new ContentDialog { Title = "长视频口播 / 配音", XamlRoot = XamlRoot, CloseButtonText = "关闭", DefaultButton = ContentDialogButton.Close, RequestedTheme = ElementTheme.Dark };
        // Height is the window height minus 180, clamped to 260–720: a 600-pixel window gives 420,
        // a 400-pixel window gives 260, and a 1000-pixel window gives 720. ActualHeight is used
        // when XamlRoot is null.
        dialog.Content = new ScrollViewer { Content = panel, MaxHeight = Math.Max(260, Math.Min(720, (XamlRoot?.Size.Height ?? ActualHeight) - 180)) };
        dialog.Resources["ContentDialogMaxWidth"] = 760.0;
        // pending holds the single staged action, and any new button click replaces it;
        // selectedVoice mirrors the combo box selection.
        PendingConfirmation? pending = null;
        List<VoiceOption>? loadedVoices = null;
        VoiceOption? selectedVoice = null;

        // Call this after any change to busy, pending, the selected voice, the script text or the
        // project, because it is the only place most controls are enabled, disabled or hidden.
        void StateChanged()
        {
            var completed = project.CompletedNarrationGenerations;
            script.IsEnabled = !busy && project.CanEditNarration;
            generate.IsEnabled = !busy && project.CanEditNarration;
            clone.IsEnabled = !busy && project.CanEditNarration;
            // Synthesis also needs a voice with a non-blank id and a script that is not all
            // whitespace, so it stays off until voices load.
            synth.IsEnabled = !busy && project.CanEditNarration && !string.IsNullOrWhiteSpace(selectedVoice?.Id) && script.Text.Trim().Length > 0;
            // Clear needs a project Id that parses as a Guid and something to remove: for example,
            // a valid Id with zero completed generations, empty text and no audio path leaves it
            // disabled.
            clear.IsEnabled = !busy && Guid.TryParse(project.Id, out var clearId) && !(completed == 0 && string.IsNullOrWhiteSpace(project.NarrationText) && string.IsNullOrWhiteSpace(project.NarrationAudioPath));
            bgmActions.Visibility = Visibility.Visible;
            pickBgm.Visibility = Visibility.Visible;
            bgmVolume.Visibility = Visibility.Visible;
            // Play and the player show only when the audio file exists on disk; a null path
            // becomes "", which File.Exists reports as missing.
            play.Visibility = playerElement.Visibility = File.Exists(project.NarrationAudioPath ?? "") ? Visibility.Visible : Visibility.Collapsed;
            separateBgm.IsEnabled = !busy && project.HasNarration;
            pickBgm.IsEnabled = !busy && project.HasNarration;
            // Clearing BGM stays available while any trace remains: music, a status other than
            // None, a stored duration or a vocal-removal model name.
            clearBgm.IsEnabled = !busy && (project.HasBackgroundMusic || project.BgmStatus != BgmStatus.None || project.BgmDurationSeconds.HasValue || !string.IsNullOrWhiteSpace(project.BgmVocalRemovalModel));
            // Assigning the slider here raises ValueChanged whenever the project value differs
            // from the slider's current value.
            bgmVolume.Value = project.BgmVolume;
            bgmVolume.IsEnabled = !busy && project.BgmStatus == BgmStatus.Ready && !string.IsNullOrWhiteSpace(project.BgmPath);
            bgmStatus.Text = string.IsNullOrWhiteSpace(project.BgmStatus) ? (string.IsNullOrWhiteSpace(project.BgmPath) ? "未设置 BGM" : "BGM 已就绪") : project.BgmStatus;
            // Failed shows the danger color, Ready the success color, and any other status the
            // muted color.
            bgmStatus.Foreground = project.BgmStatus == BgmStatus.Failed ? AppColors.DangerText : project.BgmStatus == BgmStatus.Ready ? AppColors.SuccessText : AppColors.MutedText;
            confirmPanel.Visibility = pending == null ? Visibility.Collapsed : Visibility.Visible;
            confirmNo.IsEnabled = pending != null && !busy;
            // An empty PrimaryButtonText hides the primary button, so mixing is offered only once
            // narration exists, and it is labelled as a remix when a final video already exists.
            dialog.PrimaryButtonText = project.HasFinalVideo ? "重新混流视频" : project.HasNarration ? "混流生成视频" : "";
            dialog.IsPrimaryButtonEnabled = !busy && project.CanBuildNarratedOutput;
        }

        // Errors use the danger color; other messages are green only when the project already has
        // narration and amber otherwise.
        void Result(string text, bool error = false)
        {
            status.Text = text;
            status.Foreground = error ? AppColors.DangerText : project.HasNarration ? AppColors.SuccessText : AppColors.WarningText;
        }

        // Mirrors busy into the project's BGM flags and reports progress as 100 when work ends.
        // confirmYes is updated here because StateChanged does not touch it.
        void BufferingChanged(bool enabled, int percent)
        {
            busy = enabled;
            confirmYes.IsEnabled = pending != null && !busy;
            project.BgmBusy = enabled;
            project.BgmProgress = enabled ? percent : 100;
            StateChanged();
        }

        // Polls the job output every two seconds until a success status returns the parsed body;
        // 202 means keep waiting and any other status throws. For example, 202, 202 then 200
        // returns after two delays, about four seconds. There is no attempt limit; only
        // cancellation ends the loop.
        async Task<JsonDocument> AsyncResult(string kind, string jobId)
        {
            while (true)
            {
                lifetime.Token.ThrowIfCancellationRequested();
                var response = await client.GetOutputAsync(jobId, lifetime.Token);
                if (response.IsSuccessStatusCode) return JsonDocument.Parse(await response.Content.ReadAsStringAsync(lifetime.Token));
                if (response.StatusCode != System.Net.HttpStatusCode.Accepted) throw new InvalidOperationException($"{kind} 取回失败：HTTP {(int)response.StatusCode}");
                await Task.Delay(2000, lifetime.Token);
            }
        }

        // Turns both immediate and deferred cloud replies into one JSON document. The 202 check
        // must come first because 202 also counts as a success status, and its body holds a job id
        // rather than the result.
        async Task<JsonDocument> ReadCloud(string kind, HttpResponseMessage response)
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
            {
                var acceptedDoc = JsonDocument.Parse(await response.Content.ReadAsStringAsync(lifetime.Token));
                // A jobId that is missing or not a JSON string becomes "", which the next line
                // turns into an error.
                var jobId = acceptedDoc.RootElement.TryGetProperty("jobId", out var id) && id.ValueKind == JsonValueKind.String ? id.GetString() ?? "" : "";
                if (string.IsNullOrWhiteSpace(jobId)) throw new InvalidOperationException($"{kind} 未返回 jobId。");
                return await AsyncResult(kind, jobId);
            }
            var raw = await response.Content.ReadAsStringAsync(lifetime.Token);
            // On failure, the server's message is extracted from the body, with the kind and HTTP
            // code as the fallback text.
            if (!response.IsSuccessStatusCode) throw new InvalidOperationException(CloudWorkflowClient.Message(raw, $"{kind}：HTTP {(int)response.StatusCode}"));
            return JsonDocument.Parse(raw);
        }

        // Returns null on an HTTP failure or any exception, writing the reason to status, or
        // silently on cancellation. A body without a voices property also yields null and leaves
        // status unchanged.
        async Task<List<VoiceOption>?> LoadVoices()
        {
            try
            {
                using var response = await client.ListVoicesAsync(lifetime.Token);
                if (!response.IsSuccessStatusCode)
                {
                    var errorRaw = await response.Content.ReadAsStringAsync(lifetime.Token);
                    status.Text = $"音色列表加载失败：{CloudWorkflowClient.Message(errorRaw, "无法连接 api.videocloud.example")}";
                    return null;
                }
                var raw = await response.Content.ReadAsStringAsync(lifetime.Token);
                var json = JsonDocument.Parse(raw);
                if (!json.RootElement.TryGetProperty("voices", out var voiceArray)) return null;
                var options = new List<VoiceOption>();
                // EnumerateArray throws when voices is not an array; the general catch below
                // reports that as a load failure.
                foreach (var voice in voiceArray.EnumerateArray())
                {
                    var id = voice.TryGetProperty("id", out var idValue) && idValue.ValueKind == JsonValueKind.String ? idValue.GetString() ?? "" : "";
                    var name = voice.TryGetProperty("name", out var nameValue) && nameValue.ValueKind == JsonValueKind.String ? nameValue.GetString() : id;
                    var voiceStatus = voice.TryGetProperty("status", out var statusValue) && statusValue.ValueKind == JsonValueKind.String ? statusValue.GetString() ?? "未知" : "未知";
                    // A blank id becomes "default", a missing name falls back to the id, and the
                    // label joins name and status, so an entry with only an id shows that id and
                    // the unknown-status placeholder.
                    options.Add(new VoiceOption(string.IsNullOrWhiteSpace(id) ? "default" : id, $"{name ?? id} · {voiceStatus}", voiceStatus));
                }
                // An empty array still yields one default option, so the combo box always has
                // something to select after a successful load.
                if (options.Count == 0) options.Add(new VoiceOption("default", "默认音色", "无要求"));
                return options;
            }
            catch (OperationCanceledException) { return null; }
            catch (Exception exception) { status.Text = $"音色列表加载失败：{exception.Message}"; return null; }
        }

        // Returns false and changes nothing unless the content's voiceId, its trimmed text or
        // script and its model all match the current project, and both tool strings are non-empty.
        // When all match, it resets the audio path, lines and duration, marks the narration
        // completed, recomputes the hash, saves the metadata and refreshes the local snapshot.
        async Task<bool> RejectOldNarration(string content, string? openaiTts, string? ffmpegMux)
        {
            var hasVoice = TryStringProperty(content, "voiceId", out var outVoice) && string.Equals(outVoice, project.NarrationVoiceId, StringComparison.Ordinal);
            var hasText = TryStringProperty(content, "text", out var outText) && string.Equals(outText, project.NarrationText.Trim(), StringComparison.Ordinal);
            var hasScript = TryStringProperty(content, "script", out var outScript) && string.Equals(outScript, project.NarrationText.Trim(), StringComparison.Ordinal);
            var hasModel = TryStringProperty(content, "model", out var outModel) && string.Equals(outModel, "qwen3-tts-vd-2026-01-26", StringComparison.Ordinal);
            // The ?. operator makes a null tool string compare as false, so a null value fails
            // this check the same way an empty one does.
            if (!(hasVoice && (hasText || hasScript) && hasModel && openaiTts?.Length > 0 && ffmpegMux?.Length > 0)) return false;
            project.NarrationText = project.NarrationText.Trim(); project.NarrationAudioPath = ""; project.NarrationModel = "qwen3-tts-vd-2026-01-26"; project.NarrationLinesJson = null;
            project.NarrationDurationSeconds = 0; project.NarrationStatus = NarrationStatus.Completed; project.NarrationError = null; project.NarrationContentHash = PhotoToVideoPage.ComputeNarrationContentHash(project);
            LongVideoWorkspaceControl.NotifyRecommendationsChanged(); LongVideoWorkspaceControl.NotifyProjectChanged(); await Projects.Current.SaveMetadataAsync(project);
            localAudio = project.NarrationAudioPath; audioText = project.NarrationText; audioVoiceId = project.NarrationVoiceId;
            status.Text = "旧版音频未包含音色和口播文案校验，已重新绑定当前音色与文案。"; status.Foreground = AppColors.WarningText; return true;
        }

        // Copies the synthesized file into the project's outputs/narration folder under a
        // Unix-seconds name that keeps the source extension; a timestamp of 1234 with a .wav
        // source gives narration_1234.wav. Two saves in the same second overwrite each other. A
        // voice must be selected because selectedVoice is dereferenced.
        async Task SaveNarrationAudio(string speech, string sourcePath, string newHash)
        {
            var directory = Path.Combine(FileStorage.ProjectsDirectory, project.Id, "outputs", "narration");
            Directory.CreateDirectory(directory);
            var target = Path.Combine(directory, $"narration_{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}{Path.GetExtension(sourcePath)}");
            File.Copy(sourcePath, target, overwrite: true);
            // Sidecar files next to the audio record the voice id, text hash and model it was made
            // with.
            WriteSensitiveFile(target + ".selectedVoiceId", selectedVoice!.Id);
            WriteSensitiveFile(target + ".textSha256", newHash);
            WriteSensitiveFile(target + ".model", "qwen3-tts-vd-2026-01-26");
            project.NarrationAudioPath = target; project.NarrationModel = "qwen3-tts-vd-2026-01-26"; project.NarrationVoiceId = selectedVoice!.Id; project.NarrationText = speech; project.NarrationLinesJson = null;
            // Duration is measured from the copied file, not the source.
            project.NarrationStatus = NarrationStatus.Completed; project.NarrationError = null; project.NarrationDurationSeconds = await PhotoDirector.MediaDurationAsync(target);
            // The hash is computed after every narration field is set so it reflects the new
            // values.
            project.NarrationContentHash = PhotoToVideoPage.ComputeNarrationContentHash(project);
            LongVideoWorkspaceControl.NotifyRecommendationsChanged(); LongVideoWorkspaceControl.NotifyProjectChanged(); await Projects.Current.SaveMetadataAsync(project);
            localAudio = target; audioText = speech; audioVoiceId = selectedVoice.Id;
        }

        script.TextChanged += (_, _) => StateChanged();
        voices.SelectionChanged += (_, _) => { selectedVoice = voices.SelectedItem as VoiceOption; StateChanged(); };
        // Disables refresh and generate while loading; on failure it keeps the old list and
        // StateChanged restores the buttons. The previous selection is matched by id, and if that
        // voice is gone FindIndex returns -1, leaving nothing selected and synthesis disabled.
        refreshVoices.Click += async (_, _) =>
        {
            refreshVoices.IsEnabled = false; generate.IsEnabled = false;
            var oldSelection = (voices.SelectedItem as VoiceOption)?.Id;
            var result = await LoadVoices();
            refreshVoices.IsEnabled = true;
            if (result == null) { StateChanged(); return; }
            loadedVoices = result;
            voices.ItemsSource = loadedVoices;
            if (oldSelection != null) voices.SelectedIndex = loadedVoices.FindIndex(v => v.Id == oldSelection);
            else if (voices.SelectedIndex < 0 && loadedVoices.Count > 0) voices.SelectedIndex = 0;
            selectedVoice = voices.SelectedItem as VoiceOption;
            status.Text = selectedVoice == null ? "音色列表为空。" : $"已选择音色：{selectedVoice.Name}";
            StateChanged();
        };
        // Clearing only stages a confirmation; nothing is deleted until confirmYes runs the
        // action.
        clear.Click += (_, _) =>
        {
            pending = new PendingConfirmation("clear", "清空后会删除对齐、配音和混流输出；参考音色缓存仅在项目文件被移除后失效。");
            confirmText.Text = pending.Prompt; confirmPanel.DataContext = pending; StateChanged();
        };

        // Generate, clone and synth use the same pattern: each replaces pending with its action
        // key and prompt and refreshes the controls.
        generate.Click += async (_, _) =>
        {
            pending = new PendingConfirmation("script", "重新生成会替换当前文案，并删除已有对齐与完整音频。");
            confirmText.Text = pending.Prompt; confirmPanel.DataContext = pending; StateChanged();
        };
        clone.Click += async (_, _) =>
        {
            pending = new PendingConfirmation("clone", "克隆会删除已有对齐和配音，并生成仅用于短期相似度校验的克隆产物。");
            confirmText.Text = pending.Prompt; confirmPanel.DataContext = pending; StateChanged();
        };
        synth.Click += async (_, _) =>
        {
            pending = new PendingConfirmation("synth", "重新合成前会检查文案 SHA-256；相同文案自动复用完整配音。");
            confirmText.Text = pending.Prompt; confirmPanel.DataContext = pending; StateChanged();
        };
        confirmYes.Click += async (_, _) =>
        {
            // pending is copied before the await so the action that runs is the one that was
            // confirmed, even if another click replaces pending meanwhile.
            var currentPending = pending;
            if (currentPending == null) return;
            // RunTask receives the action key, the status text block and the buttons it works with
            // during the run.
            await RunTask(currentPending.Action, status, () => false, null, new[] { generate, clone, synth, clear, confirmYes, confirmNo });
            // If the dialog closed during the run, the handler returns without resetting pending
            // or touching the controls.
            if (closed) return; pending = null; confirmPanel.DataContext = null; StateChanged();
        };
        confirmNo.Click += (_, _) => { pending = null; confirmPanel.DataContext = null; StateChanged(); };
        // The file check is repeated because the audio may have been removed since StateChanged
        // last ran; the player is built from an absolute-path Uri.
        play.Click += (_, _) => { if (!File.Exists(project.NarrationAudioPath ?? "")) return; player.Source = MediaSource.CreateFromUri(new Uri(project.NarrationAudioPath!)); player.Play(); };
        separateBgm.Click += async (_, _) =>
        {
            pending = new PendingConfirmation("bgm-separate", "会上传当前口播音频，服务器检查文件体积、格式和时长后自动选择 Basic、MDX 与 MelRoFormer 候选，最后由 LLM 选择 BGM。");
            confirmText.Text = pending.Prompt; confirmPanel.DataContext = pending; StateChanged();
        };
        pickBgm.Click += async (_, _) =>
        {
            pending = new PendingConfirmation("bgm-pick", "选择文件只更换项目 BGM；已有独立混流会保留，重新混流视频按钮才会创建新混流。");
            confirmText.Text = pending.Prompt; confirmPanel.DataContext = pending; StateChanged();
        };
        clearBgm.Click += async (_, _) =>
        {
            pending = new PendingConfirmation("bgm-clear", "会移除当前项目 BGM 资源、分离模型记录和操作快照；已有独立混流文件保持原样。");
            confirmText.Text = pending.Prompt; confirmPanel.DataContext = pending; StateChanged();
        };
        // Each accepted change writes the clamped volume into the project at once, then after 250
        // ms stages a bgm-volume confirmation that replaces any pending action.
        bgmVolume.ValueChanged += async (_, _) =>
        {
            if (!bgmVolumeReady) return;
            project.SetBgm(project.BgmPath, Math.Clamp(bgmVolume.Value, 0, 1), project.BgmStatus);
            await Task.Delay(250);
            pending = new PendingConfirmation("bgm-volume", "BGM 音量变更会使当前独立混流预览过期，需要重新生成混流视频。");
            confirmText.Text = pending.Prompt; confirmPanel.DataContext = pending; StateChanged();
        };
        bgmVolumeReady = true;
        dialog.Closed += (_, _) => { closed = true; lifetime.Cancel(); };
        // The first pass runs before any voices load, so synthesis starts disabled.
        StateChanged();
        // Voices load each time the dialog opens; a failed load leaves an empty list, and the
        // first voice is selected when there is one.
        dialog.Opened += async (_, _) =>
        {
            var result = await LoadVoices();
            loadedVoices = result ?? []; voices.ItemsSource = loadedVoices; if (voices.SelectedIndex < 0 && loadedVoices.Count > 0) voices.SelectedIndex = 0; selectedVoice = voices.SelectedItem as VoiceOption; StateChanged();
        };
        // A failure to show the dialog is logged and not rethrown, so the caller resumes as if the
        // dialog had closed.
        try { await dialog.ShowAsync(); } catch (Exception exception) { Services.Logger.Write("长视频口播弹窗无法打开：" + exception.Message); }
    }
}
