/*
 * Prepares one long-video segment for generation and runs the long-video narration dialog. Segment
 * preparation waits on a shared gate, trims the clip, builds and imports a job record, and
 * registers it in the session. It then resolves an authored prompt or lets the view model analyse
 * the segment, and marks the segment submitted. The dialog is built entirely in code, and its
 * local functions share closure state (busy, closed, lifetime, localAudio, linesJson). RunAsync
 * allows one operation at a time, UpdateNarrationControls mirrors that state, and a confirmation
 * banner defers chosen actions. Closing the dialog cancels lifetime so outstanding requests stop.
 */
using AIVideoStudio.App;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.Windows.Storage.Pickers;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// The caller's gate caps how many segments prepare at once. If WaitAsync is cancelled it
    /// throws before the outer try is entered, so Release in the finally runs only after a slot was
    /// actually taken.
    /// </summary>
    private async Task PrepareLongVideoSegmentAsync(string ffmpeg, LongVideoWorkspaceViewModel project, LongVideoGenerationSession session, LongVideoSegmentItem segment, string account, CancellationTokenSource timeout, SemaphoreSlim gate)
    {
        await gate.WaitAsync(timeout.Token);
        try
        {
            // The inner catch marks the segment failed and logs the full exception, then rethrows
            // so the caller still observes the failure.
            try
            {
                project.SetSegmentStatus(segment.Index, "准备中");
                // The trimmed clip is written under the session directory and becomes the record's
                // video before import.
                string clip = await TrimSegmentAsync(ffmpeg, project.ReferenceVideoPath, segment, session.Directory, timeout.Token);
                var subjects = ActiveSubjects(project, segment);
                var row = CreateLongVideoSegmentRecord(segment, project, subjects);
                // If the segment has active subjects but the built record carries none, nothing is
                // submitted, so a generation never runs without the character reference images.
                if (subjects.Count > 0 && row.Subjects.Count == 0)
                    throw new InvalidOperationException("本段有额外角色，但参考图没有带入生成，已停止提交；请检查角色参考图后重试。");
                row.VideoPath = clip;
                // Supplied look images are filtered to files that still exist; a segment without a
                // supplied look contributes no images.
                string[] beforePreview = segment.HasSuppliedLook
                    ? segment.SuppliedImagePaths.Where(File.Exists).ToArray() : Array.Empty<string>();
                // The plan-to-execution image map is taken before import; it is used only to
                // renumber image references in a user-authored prompt and its inventory.
                var executionIndexes = PlanToExecutionImageMap(segment, project, row);
                // ImportAssets returns the stored copies, and the record is repointed at them. The
                // first image becomes ImagePath and the rest become ExtraImagePaths; for example,
                // three images give one primary and two extras.
                var assets = Services.JobStore.ImportAssets(row, beforePreview, clip,
                    appearanceImagePath: row.AppearanceImagePath, subjects: row.Subjects);
                row.VideoPath = assets.VideoPath;
                row.ImagePath = assets.ImagePaths.FirstOrDefault();
                row.ExtraImagePaths = [.. assets.ImagePaths.Skip(1)];
                // The scene edit hash is recomputed against the imported video path, so it
                // describes the file the record actually references.
                if (row.SceneEdit != null && !string.IsNullOrWhiteSpace(row.VideoPath))
                    row.SceneEdit.VideoHash = VideoSceneEdit.Hash(row.VideoPath);

                var generationJob = new LongVideoGenerationJob
                {
                    Index = segment.Index,
                    Look = segment.Look,
                    Start = segment.Start,
                    End = segment.End,
                    JobId = row.Id,
                    ClipPath = clip
                };
                // Several segment tasks can add to session.Jobs at the same time, so the add is
                // locked on the list.
                lock (session.Jobs) session.Jobs.Add(generationJob);

                string? authored = null;
                bool authoredFromUser = false;
                string inventoryJson = "";
                // The signature is stored with any analysed prompt below, so a later run can tell
                // whether a cached analysis still fits this segment.
                string analysisSignature = LongVideoSegmentSignature(segment, project);
                (authored, authoredFromUser) = ResolveSegmentAuthoredPrompt(segment, analysisSignature);
                // Only a user-authored prompt is remapped: its image references and the plan
                // inventory are renumbered to the execution order from the map above.
                if (authoredFromUser && !string.IsNullOrWhiteSpace(authored))
                {
                    authored = RemapImageReferences(authored, executionIndexes);
                    inventoryJson = RemapSegmentInventory(segment.PlanInventoryJson, executionIndexes);
                }
                // Without an authored prompt the segment shows as analysing; with one, it shows as
                // compiling the prompt.
                project.SetSegmentStatus(segment.Index, authored == null ? "分析中" : "编译提示词");
                // The callback compares the account captured at start with the current cloud
                // token, and it throws if they differ so preparation aborts after an account
                // switch.
                await ViewModel.PrepareLongVideoSegmentRecordAsync(row, timeout.Token,
                    () =>
                    {
                        if (account != Services.Settings.CloudAccountToken)
                            throw new InvalidOperationException("账号已切换，请重新开始。");
                    }, authored, inventoryJson);
                // When no authored prompt was supplied and analysis produced one, it is cached on
                // the segment with its signature for reuse.
                if (authored == null && !string.IsNullOrWhiteSpace(row.AuthoredPrompt))
                {
                    segment.AnalyzedPrompt = row.AuthoredPrompt;
                    segment.AnalyzedSignature = analysisSignature;
                }
                // Marking the segment submitted with the record id is the last step, so a segment
                // that throws earlier never reaches this state.
                project.MarkSegmentSubmitted(segment.Index, row.Id);
            }
            catch (Exception exception)
            {
                project.SetSegmentStatus(segment.Index, "失败");
                Services.Logger.Write($"长视频分段 {segment.Index:000} 准备失败：{exception}");
                throw;
            }
        }
        finally { gate.Release(); }
    }

    /// <summary>
    /// Returns at once when no project is open.
    /// </summary>
    private async Task OpenLongVideoNarrationAsync()
    {
        if (_project is null)
            return;
        // The project is captured once, so every closure below works on the same workspace object.
        var project = _project;
        AIVideoStudio.Core.Services.LongVideoAnalysisStore.TryRestoreAnalysis(
            AppPaths.LongVideoAnalysesDirectory(), project.ReferenceVideoPath);
        // analysisDirectory is the folder of the reviewed analysis file, or empty when none is
        // set. When empty, script generation sends no analysis JSON, and narration and BGM files
        // go under the jobs directory.
        string analysisDirectory = project.ReviewedAnalysisPath is { Length: > 0 } reviewed
            ? Path.GetDirectoryName(reviewed) ?? ""
            : "";
        var client = new CloudVideoWorkflowClient(Services.HttpClient, () => Services.Settings, message => Services.Logger.Write(message));
        // Every request in the dialog uses this token, and it is cancelled when the dialog closes.
        using var lifetime = new CancellationTokenSource();
        // Controls are declared up front with null! because the local functions below refer to
        // them before they are created; all of them are assigned before the dialog is shown.
        Button generate = null!, clear = null!, synth = null!, play = null!;
        Button separateBgm = null!, pickBgm = null!, clearBgm = null!;
        Button confirmYes = null!, confirmNo = null!, clone = null!, refreshVoices = null!;
        TextBox script = null!;
        ComboBox voices = null!;
        Slider bgmVolume = null!;
        NumberBox speed = null!;
        // The MediaPlayer is hosted in a 1-pixel element that is handed to the form sheet, so
        // playback has a place in the visual tree.
        var player = new Windows.Media.Playback.MediaPlayer();
        var playerElement = new MediaPlayerElement { Height = 1, MinWidth = 1 };
        playerElement.SetMediaPlayer(player);
        TextBlock status = null!, confirmText = null!, bgmStatus = null!;
        StackPanel confirmPanel = null!;
        // Holds the action the confirm button will run; null means no confirmation is pending.
        Func<Task>? pendingConfirmation = null;

        // These locals record which text, voice and speed produced localAudio, so an unchanged
        // synth click can replay the file instead of synthesizing again.
        string? localAudio = project.NarrationAudioPath;
        bool closed = false;
        bool busy = false;
        bool bgmVolumeReady = false;
        string audioText = project.NarrationText;
        string? audioVoiceId = project.NarrationVoiceId;
        double audioSpeed = project.NarrationSpeechSpeed;
        string linesJson = project.NarrationLinesJson;
        // Only one operation runs at a time: while busy, or after close or cancellation, a call
        // returns without doing anything. Cancellation shows a note, other errors show their
        // message and are logged with the exception type, and busy is always cleared in the
        // finally.
        async Task RunAsync(Func<Task> work)
        {
            if (busy || closed || lifetime.IsCancellationRequested)
                return;
            busy = true;
            UpdateNarrationControls();
            try
            {
                await work();
            }
            catch (OperationCanceledException)
            {
                // After close the controls are gone from view, so status is written only while the
                // dialog is open.
                if (!closed)
                    status.Text = "请求已取消；已提交的配音请重新打开核对，不会自动重复合成。";
            }
            catch (Exception exception)
            {
                if (!closed)
                    status.Text = exception.Message;
                Services.Logger.Write("长视频口播操作未完成：" + exception.GetType().Name + " " + exception.Message);
            }
            finally
            {
                busy = false;
                UpdateNarrationControls();
            }
        }
        // Merges the shared "voices" list and the user's "my-voices" list. Each fetch fails on its
        // own and is only logged, so one failing list still leaves the other.
        async Task LoadVoicesAsync(string? selectedVoiceId = null)
        {
            var items = new List<ComboBoxItem>();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            void Add(JsonElement root)
            {
                void One(JsonElement voice)
                {
                    string identifier = WorkflowText(voice, "voiceId");
                    // Entries without an id are skipped, and the seen set keeps only the first
                    // occurrence of each voiceId across both lists.
                    if (identifier.Length == 0 || !seen.Add(identifier))
                        return;
                    string label = WorkflowText(voice, "label");
                    if (label.Length == 0)
                        label = identifier;
                    string state = WorkflowText(voice, "state");
                    // Any non-empty state other than "ready" prefixes the label; for example,
                    // state "processing" with owned "true" and label "A" becomes "我的音色｜A".
                    if (!string.IsNullOrEmpty(state) && state != "ready")
                        label = (WorkflowText(voice, "owned") == "true" ? "我的音色" : "克隆音色") + "｜" + label;
                    items.Add(new ComboBoxItem { Content = label, Tag = identifier });
                }
                if (WorkflowList(root, "voices") is { } list)
                    foreach (var item in list.EnumerateArray())
                        One(item);
            }
            try { Add(await client.SendAsync(HttpMethod.Get, "voices", null, lifetime.Token)); }
            catch (Exception exception) { Services.Logger.Write("长视频口播加载验证音色失败：" + exception.Message); }
            try { Add(await client.SendAsync(HttpMethod.Get, "my-voices", null, lifetime.Token)); }
            catch (Exception exception) { Services.Logger.Write("长视频口播加载我的音色失败：" + exception.Message); }
            voices.Items.Clear();
            foreach (var item in items)
                voices.Items.Add(item);
            // The requested voice wins, then the project's saved voice, then the first item; the
            // selection is null when no voices loaded.
            voices.SelectedItem = items.FirstOrDefault(item =>
                string.Equals((string?)item.Tag, selectedVoiceId ?? project.NarrationVoiceId, StringComparison.Ordinal)) ?? items.FirstOrDefault();
            status.Text = items.Count == 0
                ? "还没有可用音色。可以先点「克隆参考视频声音」，或到「我的音色」保存一个音色。"
                : $"已加载 {items.Count} 个音色。";
            UpdateNarrationControls();
        }
        // The target length is the sum of segment FinalSeconds; for example, segments of 8, 10 and
        // 12 seconds give a 30-second target.
        async Task GenerateScriptAsync()
        {
            var segments = BuildLongVideoNarrationSegments(project);
            if (segments.Count == 0)
                throw new InvalidOperationException("没有可写口播的分段。");
            double target = segments.Sum(segment => segment.FinalSeconds);
            status.Text = "正在让 Qwen 学原片节奏并写文案…";
            string analysisJson = "";
            // reviewed-analysis.json is read when present, and an IO error leaves analysisJson
            // empty instead of stopping generation.
            if (!string.IsNullOrWhiteSpace(analysisDirectory))
            {
                string reviewed = Path.Combine(analysisDirectory, "reviewed-analysis.json");
                if (File.Exists(reviewed))
                {
                    try { analysisJson = await File.ReadAllTextAsync(reviewed, lifetime.Token); }
                    catch (IOException) { }
                }
            }
            var billing = new CloudBillingClient(Services.HttpClient, () => Services.Settings,
                message => Services.Logger.Write(message));
            // Each call gets a fresh request key made from a new GUID, so repeated generations are
            // separate requests.
            var result = await LongVideoNarrationScript.GenerateAsync(Services.HttpClient, billing,
                analysisJson, segments, target, "long-video-narration-" + Guid.NewGuid().ToString("N"),
                message => Services.Logger.Write(message), lifetime.Token);
            // The dialog can close during the await, in which case the result is not written into
            // the controls.
            if (closed)
                return;
            script.Text = result.Text;
            // The line breakdown is kept so SetNarration can store it with the synthesized audio.
            linesJson = result.LinesJson;
            status.Text = $"文案已生成：{result.TotalChars} 字，按后台分析线路扣 {result.ChargedCent} 分。"
                + " 可修改后再生成整条配音。";
        }
        // Extracts a sample from the reference video, uploads it, and asks for a saved voice with
        // a fresh idempotency key. It then polls until the voice is ready. The temporary sample
        // folder is removed in the finally, whatever the outcome.
        async Task CloneVoiceAsync()
        {
            string cacheDirectory = Path.Combine(AppPaths.JobsDirectory, "long-video-narration", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(cacheDirectory);
            try
            {
                status.Text = "正在从参考视频提取 15 秒声音样本…";
                var sample = await LocalVoiceSample.PrepareAsync(
                    project.ReferenceVideoPath, cacheDirectory,
                    cancellationToken: lifetime.Token);
                status.Text = "正在上传声音样本…";
                string sampleId = WorkflowText(await client.UploadVoiceSampleAsync(sample.Path, lifetime.Token), "sampleId");
                if (sampleId.Length == 0)
                    throw new InvalidOperationException("声音样本上传失败。");
                var saveRoot = await client.SendAsync(HttpMethod.Post, "my-voices",
                    new { sampleId, label = "长视频参考音色-" + DateTime.Now.ToString("MMdd-HHmm"), idempotencyKey = Guid.NewGuid().ToString("N") }, lifetime.Token);
                string identifier = WorkflowText(saveRoot, "id");
                if (identifier.Length == 0)
                    throw new InvalidOperationException("音色提炼请求没有返回记录号。");
                status.Text = "正在提炼音色（约 10–30 秒）…";
                // Polls up to 12 times at 5-second intervals, about one minute in all. "ready"
                // reloads the list with the new voice selected and saves it to the project,
                // "failed" throws with the reason, and any other state keeps waiting.
                for (int attempt = 0; attempt < 12; attempt++)
                {
                    await Task.Delay(TimeSpan.FromSeconds(5), lifetime.Token);
                    var root = await client.SendAsync(HttpMethod.Get, "my-voices/" + Uri.EscapeDataString(identifier), null, lifetime.Token);
                    string state = WorkflowText(root, "state");
                    if (state == "ready")
                    {
                        string voiceId = WorkflowText(root, "voiceId");
                        string label = WorkflowText(root, "label");
                        await LoadVoicesAsync(voiceId);
                        project.NarrationVoiceId = voiceId;
                        project.NarrationVoiceLabel = label;
                        project.SaveGenerationState();
                        status.Text = "参考视频音色已就绪，并已选中。";
                        return;
                    }
                    if (state == "failed")
                        throw new InvalidOperationException("音色提炼失败：" + WorkflowText(root, "reason"));
                }
                status.Text = "音色仍在处理中；稍后点「刷新音色」再选。";
            }
            finally
            {
                // Cleanup failures are swallowed so they cannot hide the operation's own result or
                // exception.
                try { Directory.Delete(cacheDirectory, recursive: true); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }
        // The text and voice were captured at click time; if either changed before this runs, it
        // stops rather than synthesizing content the user did not quote.
        async Task SynthesizeAsync(string text, string voiceId, string label, double speechSpeed, int cent)
        {
            if (script.Text.Trim() != text ||
                (voices.SelectedItem as ComboBoxItem)?.Tag is not string selected || selected != voiceId)
                throw new InvalidOperationException("文案或音色已变化，请重新确认配音报价。");
            // The key is the first 32 lowercase hex characters of SHA-256 over
            // "text|voiceId|speed". The same inputs always give the same key, so a resubmission
            // reuses it as the request key and the file name.
            string key = "longvideo-" + Convert.ToHexString(SHA256.HashData(
                Encoding.UTF8.GetBytes($"{text}|{voiceId}|{speechSpeed:0.##}"))).ToLowerInvariant()[..32];
            status.Text = "正在合成整条配音…";
            var result = await client.SynthesizeNarrationAsync(text, voiceId, speechSpeed, cent,
                key, LongVideoNarrationModel, LongVideoNarrationInstruction, lifetime.Token);
            string state = WorkflowText(result, "state");
            // A pending or unknown state is not an error: pressing synth again sends the same key,
            // so the result is checked instead of synthesized twice.
            if (state is "submitting" or "result_unknown")
            {
                status.Text = "配音已提交，结果待确认；请稍等再点一次「生成整条配音」核对，不会重复合成。";
                return;
            }
            if (state != "succeeded")
                throw new InvalidOperationException("配音失败：" + WorkflowText(result, "reason"));
            string audioPath = WorkflowText(result, "audioPath");
            // A returned audioPath is preferred, and audioUrl is used only when it is empty.
            string audioUrl = audioPath.Length > 0 ? audioPath : WorkflowText(result, "audioUrl");
            if (audioUrl.Length == 0)
                throw new InvalidOperationException("配音已完成，但没有返回下载地址。");
            // Audio goes into the analysis folder when there is one, otherwise into a folder named
            // by the key under the jobs directory.
            string directory = string.IsNullOrWhiteSpace(analysisDirectory)
                ? Path.Combine(AppPaths.JobsDirectory, "long-video-narration", key)
                : analysisDirectory;
            Directory.CreateDirectory(directory);
            string mp3 = Path.Combine(directory, "narration-" + key + ".mp3");
            status.Text = "正在下载配音…";
            await client.DownloadNarrationAsync(audioUrl, mp3, lifetime.Token);
            string wav = Path.Combine(directory, "narration-" + key + ".wav");
            string ffmpeg = BundledFfmpeg.Locate() ?? throw new InvalidOperationException("客户端缺少随包 ffmpeg，无法转换配音。");
            // The downloaded MP3 is converted to 48 kHz stereo 16-bit PCM WAV; a failed start, a
            // non-zero exit or a missing output all count as failure.
            var convert = await BundledFfmpeg.RunAsync(ffmpeg,
                new[] { "-y", "-hide_banner", "-loglevel", "error", "-i", mp3, "-vn", "-ac", "2", "-ar", "48000", "-c:a", "pcm_s16le", wav },
                lifetime.Token);
            if (!convert.Started || convert.ExitCode != 0 || !File.Exists(wav))
                throw new InvalidOperationException("配音转换失败，请重试。");
            // Duration falls back to 0 when the field is missing or is not a number.
            double duration = WorkflowField(result, "durationSeconds").ValueKind == JsonValueKind.Number
                ? WorkflowField(result, "durationSeconds").GetDouble() : 0;
            // A null linesJson keeps the lines already stored on the project.
            project.SetNarration(text, linesJson ?? project.NarrationLinesJson,
                voiceId, label, wav, duration, "已生成");
            // Updating the snapshot lets the next click with the same text, voice and speed replay
            // this file.
            audioText = text;
            audioVoiceId = voiceId;
            audioSpeed = speechSpeed;
            localAudio = wav;
            status.Text = $"配音已生成：约 {duration:0.0} 秒。点「播放配音」试听，关闭窗口后回工作区点「合成成片」。";
            UpdateNarrationControls();
        }

        // Converts a BGM file to 48 kHz stereo 16-bit PCM WAV. With trimSeconds above zero, the
        // input is looped without end and cut to that length. For example, 90 gives "-stream_loop
        // -1 -t 90", placed before -i so it applies to the input. Null or non-positive values
        // convert the file as is.
        async Task<string> ConvertBgmToWavAsync(
            string input,
            string output,
            double? trimSeconds = null)
        {
            string ffmpeg = BundledFfmpeg.Locate()
                ?? throw new InvalidOperationException("客户端缺少随包 ffmpeg，无法转换 BGM。");
            var arguments = new List<string>
                {
                    "-y", "-hide_banner", "-loglevel", "error"
                };
            if (trimSeconds is > 0)
            {
                // Invariant culture keeps a dot as the decimal separator that ffmpeg expects,
                // whatever the user's locale.
                arguments.AddRange(["-stream_loop", "-1", "-t",
                    trimSeconds.Value.ToString(
                        "0.###",
                        System.Globalization.CultureInfo.InvariantCulture)]);
            }
            arguments.AddRange([
                "-i", input, "-vn", "-ac", "2", "-ar", "48000",
                "-c:a", "pcm_s16le", output
            ]);
            var result = await BundledFfmpeg.RunAsync(ffmpeg, arguments.ToArray(), lifetime.Token);
            if (!result.Started || result.ExitCode != 0 || !File.Exists(output))
                throw new InvalidOperationException("BGM 音频转换失败，请换一个文件重试。");
            return output;
        }

        // Extracts the reference audio into a temporary folder and sends it for separation. The
        // separated BGM is downloaded into the analysis folder or a new bgm folder, and the
        // temporary folder is deleted afterwards.
        async Task SeparateBgmAsync()
        {
            if (string.IsNullOrWhiteSpace(project.ReferenceVideoPath))
                throw new InvalidOperationException("参考视频路径为空，无法分离原片 BGM。");
            string temporaryDirectory = Path.Combine(
                AppPaths.JobsDirectory, "long-video-narration", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temporaryDirectory);
            try
            {
                string source = Path.Combine(temporaryDirectory, "reference.wav");
                string ffmpeg = BundledFfmpeg.Locate()
                    ?? throw new InvalidOperationException("客户端缺少随包 ffmpeg，无法提取参考音轨。");
                status.Text = "正在提取参考视频音轨…";
                // The reference track is extracted at 44.1 kHz, unlike the 48 kHz used for
                // narration and BGM conversion.
                var extract = await BundledFfmpeg.RunAsync(ffmpeg,
                    ["-y", "-hide_banner", "-loglevel", "error",
                        "-i", project.ReferenceVideoPath, "-vn", "-ac", "2", "-ar", "44100",
                        "-c:a", "pcm_s16le", source],
                    lifetime.Token);
                if (!extract.Started || extract.ExitCode != 0 || !File.Exists(source))
                    throw new InvalidOperationException("参考视频音轨提取失败。");
                bgmStatus.Text = "正在分离原片 BGM（首次可能需要 5–10 分钟，之后复用缓存）…";
                var result = await client.SeparateBgmAsync(source, lifetime.Token);
                string url = WorkflowText(result, "bgmUrl");
                if (url.Length == 0)
                    throw new InvalidOperationException("BGM 分离没有返回下载地址。");
                string directory = string.IsNullOrWhiteSpace(analysisDirectory)
                    ? Path.Combine(AppPaths.JobsDirectory, "long-video-narration", "bgm-" + Guid.NewGuid().ToString("N"))
                    : analysisDirectory;
                Directory.CreateDirectory(directory);
                string wav = Path.Combine(directory, "bgm-original.wav");
                await client.DownloadBgmAsync(url, wav, lifetime.Token);
                // The current slider value, clamped to 0–1, is stored with the new BGM.
                double volume = Math.Clamp(bgmVolume.Value, 0, 1);
                project.SetBgm(wav, volume, "已分离原片 BGM");
                // A true "cached" field means the service reused an earlier separation.
                bgmStatus.Text = WorkflowField(result, "cached").ValueKind == JsonValueKind.True
                    ? "已复用原片 BGM 缓存。" : "原片 BGM 已分离完成。";
                status.Text = "BGM 已就绪；生成配音后回工作区点「合成成片」。";
            }
            finally
            {
                try { Directory.Delete(temporaryDirectory, recursive: true); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }
        // Recomputes every control from busy and the current inputs. Synth needs non-blank text
        // and a selected voice with a string tag. Play, together with the player element, shows
        // only when the local audio file exists.
        void UpdateNarrationControls()
        {
            if (closed)
                return;
            generate.IsEnabled = !busy;
            clear.IsEnabled = !busy && script.Text.Length > 0;
            voices.IsEnabled = !busy;
            clone.IsEnabled = !busy;
            refreshVoices.IsEnabled = !busy;
            synth.IsEnabled = !busy && script.Text.Trim().Length > 0 &&
                voices.SelectedItem is ComboBoxItem selected && selected.Tag is string;
            play.IsEnabled = !busy && localAudio is { Length: > 0 } && File.Exists(localAudio);
            play.Visibility = play.IsEnabled ? Visibility.Visible : Visibility.Collapsed;
            playerElement.Visibility = play.IsEnabled ? Visibility.Visible : Visibility.Collapsed;
            separateBgm.IsEnabled = !busy;
            pickBgm.IsEnabled = !busy;
            clearBgm.IsEnabled = !busy && !string.IsNullOrWhiteSpace(project.BgmPath);
            bgmVolume.IsEnabled = !busy;
            confirmYes.IsEnabled = !busy;
            confirmNo.IsEnabled = !busy;
        }
        // A new confirmation replaces any earlier pending action; it runs only when the user
        // presses confirm.
        void ShowConfirmation(string message, Func<Task> action)
        {
            if (closed)
                return;
            pendingConfirmation = action;
            confirmText.Text = message;
            confirmPanel.Visibility = Visibility.Visible;
            UpdateNarrationControls();
        }
        void ClearConfirmation()
        {
            pendingConfirmation = null;
            confirmPanel.Visibility = Visibility.Collapsed;
            UpdateNarrationControls();
        }
        generate = new Button
        {
            Content = "生成参考文案",
            Width = 148
        };
        AutomationProperties.SetName(generate, "生成长视频口播文案");
        generate.HorizontalAlignment = HorizontalAlignment.Left;

        clear = new Button { Content = "清空文案", Width = 112 };
        AutomationProperties.SetName(clear, "清空长视频口播文案");
        clear.HorizontalAlignment = HorizontalAlignment.Left;

        script = new TextBox
        {
            AcceptsReturn = false, TextWrapping = TextWrapping.NoWrap, MinHeight = 52,
            PlaceholderText = "例如：看见石头上移动的东西 | 是两个小生物，滚过去看看 | 突然著光，霎时变成两只发光独角兽"
        };
        AutomationProperties.SetName(script, "长视频整条口播文案");

        voices = new ComboBox { MinWidth = 190 };
        AutomationProperties.SetName(voices, "长视频口播音色");
        ToolTipService.SetToolTip(voices, "整条成片统一使用的配音音色");

        // Speech speed is limited to 0.5–1.5 and starts from the project's saved value.
        speed = new NumberBox
        {
            Minimum = 0.5, Maximum = 1.5, SmallChange = 0.05,
            Width = 180,
            Value = project.NarrationSpeechSpeed
        };
        AutomationProperties.SetName(speed, "口播语速");
        ToolTipService.SetToolTip(speed, "整条配音的语速");

        refreshVoices = new Button { Content = "刷新音色", Width = 108 };
        clone = new Button { Content = "克隆参考视频声音", Width = 168 };
        AutomationProperties.SetName(clone, "从参考视频克隆长视频口播声音");

        synth = new Button
        {
            Content = "生成整条配音", Width = 152
        };
        AutomationProperties.SetName(synth, "生成整条长视频口播");

        play = new Button { Content = "播放配音", Width = 112, Visibility = Visibility.Collapsed };
        AutomationProperties.SetName(play, "播放整条长视频口播");

        separateBgm = new Button { Content = "分离原片 BGM", Width = 152 };
        AutomationProperties.SetName(separateBgm, "分离参考视频原片背景音");
        pickBgm = new Button { Content = "更换 BGM…", Width = 128 };
        clearBgm = new Button { Content = "移除 BGM", Width = 108 };
        // The slider starts from the project's BGM volume, before the ValueChanged handler is
        // attached.
        bgmVolume = new Slider
        {
            Minimum = 0, Maximum = 1,
            TickFrequency = 0.1, StepFrequency = 0.05,
            Value = project.BgmVolume, Width = 190
        };
        AutomationProperties.SetName(bgmVolume, "BGM 音量");
        bgmStatus = WorkflowUi.Text(BgmSummary(project), 12, theme.Resource("TextSecondaryBrush"));
        status = WorkflowUi.Text("", 12, theme.Resource("TextSecondaryBrush"));

        refreshVoices.Click += async (_, _) => await RunAsync(() => LoadVoicesAsync());
        clone.Click += async (_, _) => await RunAsync(CloneVoiceAsync);
        // Play does not go through RunAsync; it rechecks that the local file exists and plays it
        // from a file URI.
        play.Click += async (_, _) =>
        {
            if (localAudio is not { Length: > 0 } || !File.Exists(localAudio))
                return;
            player.Source = Windows.Media.Core.MediaSource.CreateFromUri(
                new Uri(localAudio));
            player.Play();
        };
        separateBgm.Click += async (_, _) => await RunAsync(SeparateBgmAsync);
        // A picked file with a readable duration goes through a confirmation that shows the BGM
        // and narration lengths. A file whose duration cannot be read is applied directly below.
        pickBgm.Click += async (_, _) =>
        {
            string? bgm = await PickBgmAsync();
            if (string.IsNullOrWhiteSpace(bgm))
                return;
            if (MediaFileProbe.GetDurationSeconds(bgm) is double audioDuration)
            {
                string bgmDuration = MediaFileProbe.FormatDuration(TimeSpan.FromSeconds(audioDuration));
                string narrationDuration = project.NarrationAudioPath is { Length: > 0 } narration
                    && File.Exists(narration)
                    && MediaFileProbe.GetDurationSeconds(narration) is double narrationSeconds
                        ? MediaFileProbe.FormatDuration(TimeSpan.FromSeconds(narrationSeconds))
                        : "暂无口播";
                ShowConfirmation(
                    $"这条 BGM 长度为 {bgmDuration}，当前口播长度为 {narrationDuration}。号角会延长口播或视频去适配 BGM；若选择「保留完整 BGM」，极长 BGM 也会按最终成片的 10 倍上限限制。确认使用这条 BGM 吗？",
                    () => InvokeOnUiThreadAsync(async () =>
                    {
                        // The confirmed work runs inside the RunAsync that the confirm button
                        // already started, so its busy flag guards the work and its errors are
                        // shown in the status line.
                        double o_libraryVolume = Math.Clamp(bgmVolume.Value, 0, 1);
                        // Cloud library paths are stored as references. Local files are converted
                        // to WAV under the project's backup BGM folder, or a new folder in
                        // PrepareBgmDirectory when there is no backup root.
                        if (IsCloudBgmPath(bgm))
                        {
                            project.SetCloudBgm(bgm, "创作者音乐库", o_libraryVolume);
                            bgmStatus.Text = "BGM 已就绪（创作者音乐库）。";
                        }
                        else
                        {
                            string o_bgmRoot = project.BackupRoot is { Length: > 0 } backupRoot
                                ? Path.Combine(backupRoot, "BGM")
                                : Path.Combine(AppPaths.PrepareBgmDirectory, Guid.NewGuid().ToString("N"));
                            Directory.CreateDirectory(o_bgmRoot);
                            string wav = await ConvertBgmToWavAsync(
                                bgm,
                                Path.Combine(o_bgmRoot, "bgm-" + Guid.NewGuid().ToString("N") + ".wav"));
                            project.SetBgm(wav, o_libraryVolume, "声音助手 BGM");
                            bgmStatus.Text = "BGM 已就绪。";
                        }
                        UpdateNarrationControls();
                    }));
                return;
            }

            // Reached only when the duration could not be probed; it applies the same steps
            // without asking.
            await RunAsync(async () =>
            {
                double o_libraryVolume = Math.Clamp(bgmVolume.Value, 0, 1);
                if (IsCloudBgmPath(bgm))
                {
                    project.SetCloudBgm(bgm, "创作者音乐库", o_libraryVolume);
                    bgmStatus.Text = "BGM 已就绪（创作者音乐库）。";
                }
                else
                {
                    string o_bgmRoot = project.BackupRoot is { Length: > 0 } backupRoot
                        ? Path.Combine(backupRoot, "BGM")
                        : Path.Combine(AppPaths.PrepareBgmDirectory, Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(o_bgmRoot);
                    string wav = await ConvertBgmToWavAsync(
                        bgm,
                        Path.Combine(o_bgmRoot, "bgm-" + Guid.NewGuid().ToString("N") + ".wav"));
                    project.SetBgm(wav, o_libraryVolume, "声音助手 BGM");
                    bgmStatus.Text = "BGM 已就绪。";
                }
                UpdateNarrationControls();
            });
        };
        clearBgm.Click += async (_, _) =>
        {
            // Removing BGM needs confirmation; ClearBgm runs on the UI thread once it is
            // confirmed.
            ShowConfirmation("移除 BGM 后，最终成片只保留口播人声。已生成的 BGM 缓存文件不会被删除。确认移除吗？",
                () => InvokeOnUiThreadAsync(() =>
                {
                    project.ClearBgm();
                    bgmStatus.Text = BgmSummary(project);
                    UpdateNarrationControls();
                    return Task.CompletedTask;
                }));
            await Task.CompletedTask;
        };

        // Volume changes are ignored until wiring finishes and after close; otherwise they keep
        // the current path and status, store the new volume and save the state.
        bgmVolume.ValueChanged += (_, e) =>
        {
            if (!bgmVolumeReady || closed)
                return;
            double value = Math.Clamp(e.NewValue, 0, 1);
            project.SetBgm(project.BgmPath, value, project.BgmStatus);
            project.SaveGenerationState();
        };
        // The speed is clamped and written to the project, but this handler does not save the
        // generation state.
        speed.ValueChanged += (_, e) =>
        {
            double value = Math.Clamp(e.NewValue, 0.5, 1.5);
            project.NarrationSpeechSpeed = value;
        };

        // Set only after both value handlers are attached, so no setup-time change is written
        // back.
        bgmVolumeReady = true;

        script.TextChanged += (_, _) => UpdateNarrationControls();
        voices.SelectionChanged += (_, _) => UpdateNarrationControls();

        var actions = WorkflowUi.Row(0);
        actions.Children.Add(clone);
        actions.Children.Add(refreshVoices);
        actions.Children.Add(synth);
        actions.Children.Add(play);
        confirmText = WorkflowUi.Text("", 12, theme.Resource("TextSecondaryBrush"));
        confirmYes = new Button { Content = "确认操作", Width = 112 };
        confirmNo = new Button { Content = "取消", Width = 76 };
        var confirmActions = WorkflowUi.Row(7);
        confirmActions.Children.Add(confirmYes);
        confirmActions.Children.Add(confirmNo);
        var confirmStack = new StackPanel { Spacing = 8 };
        confirmStack.Children.Add(confirmText);
        confirmStack.Children.Add(confirmActions);
        confirmPanel = WorkflowUi.Banner(confirmStack);
        confirmPanel.Visibility = Visibility.Collapsed;

        confirmNo.Click += (_, _) => ClearConfirmation();
        // The pending action is captured and the banner cleared before running it, so it runs
        // inside RunAsync with the busy guard and status error reporting.
        confirmYes.Click += async (_, _) =>
        {
            if (pendingConfirmation is not null)
            {
                var action = pendingConfirmation;
                ClearConfirmation();
                await RunAsync(action);
            }
        };

        // A script of 10 or fewer trimmed characters generates immediately; a longer one asks for
        // confirmation first. For example, empty text runs at once, and 11 characters shows the
        // banner.
        generate.Click += async (_, _) =>
        {
            if (script.Text.Trim().Length <= 10)
            {
                await RunAsync(GenerateScriptAsync);
                return;
            }
            ShowConfirmation("生成文案会按当前文本有效字数开具账本报价；还没有固定提示词版本，取消不会写虚假的预占记录。确认继续吗？",
                GenerateScriptAsync);
        };
        // Clearing also unlocks the script box and restores its opacity and the generate button.
        clear.Click += (_, _) =>
        {
            script.Text = "";
            script.IsReadOnly = false;
            script.Opacity = 1;
            generate.IsEnabled = true;
            generate.Content = "生成口播文案";
            status.Text = "已清空文案；Composer 正在释放配音报价。";
        };
        synth.Click += async (_, _) =>
        {
            // An unchanged text, voice and speed with an existing local file just replays it, so a
            // click does not synthesize again.
            if (script.Text.Trim() == audioText && voices.SelectedItem is ComboBoxItem selected && selected.Tag is string selectedVoice && selectedVoice == audioVoiceId && Math.Clamp(speed.Value, 0.5, 1.5) == audioSpeed && File.Exists(localAudio))
            {
                player.Source = Windows.Media.Core.MediaSource.CreateFromUri(
                    new Uri(localAudio));
                player.Play();
                return;
            }
            string text = script.Text.Trim();
            if (text.Length == 0 || voices.SelectedItem is not ComboBoxItem tag || tag.Tag is not string identifier)
                return;
            string label = tag.Content?.ToString() ?? identifier;
            double speechSpeed = Math.Clamp(speed.Value, 0.5, 1.5);
            // The estimated cents are passed through to SynthesizeAsync as the price for this
            // text.
            var quote = WorkflowUi.EstimateNarration(
                WorkflowUi.TaskFamily.Composer, text, out int cent);

            // The selection and linesJson are saved before the UI is locked, and all of them are
            // restored in the finally whether synthesis succeeds, fails or is cancelled.
            int selectionStart = script.SelectionStart;
            int selectionLength = script.SelectionLength;
            string? linesBefore = linesJson;
            script.IsReadOnly = true;
            script.Opacity = 0.72;
            var originalSynthContent = synth.Content;
            synth.Content = "生成中…";
            UpdateNarrationControls();
            try
            {
                await RunAsync(() => SynthesizeAsync(text, identifier, label, speechSpeed, cent));
            }
            finally
            {
                synth.Content = originalSynthContent;
                script.IsReadOnly = false;
                script.Opacity = 1;
                script.SelectionStart = selectionStart;
                script.SelectionLength = selectionLength;
                linesJson = linesBefore;
                UpdateNarrationControls();
            }
        };

        var content = WorkflowUi.Stack(12);
        content.Children.Add(WorkflowUi.Text("先让 Qwen 学习原片节奏并写出整条文案，再生成整条", 12, theme.Resource("TextSecondaryBrush")));
        content.Children.Add(WorkflowUi.Line(script));
        var voiceRow = WorkflowUi.Row();
        voiceRow.Children.Add(generate);
        voiceRow.Children.Add(clear);
        WorkflowUi.MakeFlexible(voiceRow, voices);
        var voiceLine = WorkflowUi.Line(voiceRow);
        WorkflowUi.ApplyEmphasizedSubgroup(voiceLine);
        content.Children.Add(voiceLine);
        var speedLine = WorkflowUi.Wrap(WorkflowUi.Label("配音语速"), speed);
        WorkflowUi.AlignCenter(speedLine);
        content.Children.Add(speedLine);
        content.Children.Add(actions);
        var bgmActions = WorkflowUi.Row();
        bgmActions.Children.Add(separateBgm);
        bgmActions.Children.Add(pickBgm);
        bgmActions.Children.Add(clearBgm);
        content.Children.Add(WorkflowUi.Field("BGM", bgmActions));
        var bgmVolumeLine = WorkflowUi.Wrap(WorkflowUi.Label("BGM 音量"), bgmVolume);
        WorkflowUi.AlignCenter(bgmVolumeLine);
        content.Children.Add(bgmVolumeLine);
        var bgmStatusLine = WorkflowUi.Line(bgmStatus);
        WorkflowUi.ApplyEmphasizedSubgroup(bgmStatusLine);
        content.Children.Add(bgmStatusLine);
        content.Children.Add(status);
        content.Children.Add(confirmPanel);
        // The note about cached audio appears only when an analysis folder is in use.
        if (analysisDirectory.Length > 0)
            content.Children.Add(WorkflowUi.Text("音讯与 BGM 缓存保存在已运行 15 分钟以上的分析目录，并记入关联。", 12, theme.Resource("TextSecondaryBrush")));

        var dialog = new ContentDialog
        {
            Title = "整条长视频口播文案",
            PrimaryButtonText = "关闭",
            DefaultButton = ContentDialogButton.Primary,
            Content = ScrollableDialogBody(content)
        };
        AutomationProperties.SetName(dialog, "整条长视频口播文案配置");
        // closed is set first so later callbacks skip the controls. The player is detached and
        // disposed, and lifetime is cancelled, so in-flight requests end with
        // OperationCanceledException, which RunAsync handles quietly.
        dialog.Closed += async (s, e) =>
        {
            closed = true;
            player.Pause();
            playerElement.SetMediaPlayer(null);
            player.Dispose();
            ClearConfirmation();
            lifetime.Cancel();
            await Task.CompletedTask;
        };
        // The sheet hosts both the dialog and the player element.
        var sheet = new FormSheetController(dialog, playerElement);
        // Voices load before the sheet is shown, so the list and its selection are ready when the
        // dialog appears. The using-declared lifetime is disposed only after ShowAsync completes.
        await LoadVoicesAsync();
        await sheet.ShowAsync(wide: true);
    }

}
