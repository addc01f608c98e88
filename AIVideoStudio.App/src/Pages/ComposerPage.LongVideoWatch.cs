/*
 * Turns a long-video project into per-segment generation jobs and watches them until it can stitch
 * the final film. CreateLongVideoSegmentRecord builds one job per segment, and TrimSegmentAsync
 * cuts the matching slice of the reference video with the bundled ffmpeg.
 * ResumeLongVideoGenerationWatch rebuilds a session from submitted segments and starts a 3-second
 * UI timer. On each tick UpdateLongVideoGeneration matches the session's jobs against the app's
 * job list, records finished output paths in the session plan, and mirrors job status onto the
 * project only while the session is the page's current one. Once every job has ended successfully
 * and every plan entry has a file on disk, it hands off to StitchLongVideoAsync.
 */
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;
using AIVideoStudio.App.Controls;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Globalization = System.Globalization;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// Builds a pending video-replication job for one segment, using the global settings, the
    /// project's identity data and the view model's accessory-removal choices. The title pattern
    /// "长视频 {Index:000} · {Look}" (for example "长视频 007 · A") is the same one the fallback lookup
    /// in UpdateLongVideoGeneration matches exactly.
    /// </summary>
    private JobRecord CreateLongVideoSegmentRecord(
        LongVideoSegmentItem segment,
        LongVideoWorkspaceViewModel project,
        IReadOnlyList<JobSubject>? activeSubjects = null)
    {
        var settings = Services.Settings;
        var record = JobRecordFactory.Create(settings, $"长视频 {segment.Index:000} · {segment.Look}", createTransferPackage: false);
        record.Id = Guid.NewGuid().ToString("N");
        record.TaskKind = JobTaskKind.VideoGeneration;
        record.VideoPresentation = VideoPresentationMode.LongContinuous;
        record.GenerationMode = GenerationMode.VideoReplication;
        record.SendFirstFrame = false;
        record.SendKeyframes = false;
        record.SendSubjectPhotos = true;
        record.SendReferenceVideo = true;
        // Only a segment that is neither product-only nor merged counts as a complete outfit. The
        // reference outfit is kept when the segment has no supplied look.
        record.OutfitIsCompleteLook = !segment.IsProductOnly && !segment.IsMerged;
        record.PreserveReferenceOutfit = !segment.HasSuppliedLook;
        record.PreserveVideoIdentity = false;
        record.OverlayReferenceAudio = true;
        record.ReplacementScope = VideoReplacementScope.FullBody;
        // The look image is attached only when the segment has one and the file still exists;
        // otherwise the job gets no main image.
        record.ImagePath = segment.HasLookImage && File.Exists(segment.LookImagePath) ? segment.LookImagePath : null;
        record.ExtraImagePaths = new List<string>();
        record.AppearanceImagePath = project.IdentityImagePath;
        record.VideoIdentityDescriptionJson = project.IdentityDescriptionJson;
        record.ProductImagePaths = new List<string>();
        // Subjects are cloned so that edits to the job's subjects do not change the objects held
        // by the project or by the caller's list.
        record.Subjects = (activeSubjects ?? ActiveSubjects(project, segment))
            .Select(subject => subject.Clone())
            .ToList();
        record.ReferenceSeconds = segment.GenerateSeconds;
        record.VideoExecutionSeconds = segment.GenerateSeconds;
        record.RemovedVideoAccessories = ViewModel.CaptureVideoAccessoryRemoval().ToList();
        record.RemovedVideoAccessoriesCustom = ViewModel.CaptureVideoAccessoryRemovalCustom().ToList();
        record.Status = JobStatus.Pending;
        record.CreatedAt = DateTimeOffset.Now;
        record.LongVideoAnalysisDirectory = project.AnalysisDirectory;
        // A background scene edit is attached only when the project's background image path is set
        // and the file exists. Its hash is stored along with the path.
        if (!string.IsNullOrWhiteSpace(project.BackgroundImagePath) && File.Exists(project.BackgroundImagePath))
        {
            record.SceneEdit = new VideoSceneEdit
            {
                Mode = "background",
                Title = "自定义背景",
                OriginalScene = "the reference video's original scene",
                TargetScene = "the selected background image",
                Adaptation = "Keep the subject's scale, contact shadows, perspective and light direction consistent with the selected background; adapt ground contact naturally without changing the action, camera or framing.",
                BackgroundImagePath = project.BackgroundImagePath,
                BackgroundImageHash = VideoSceneEdit.Hash(project.BackgroundImagePath)
            };
        }
        return record;
    }

    /// <summary>
    /// Cuts the segment's time range from the source into "segment-NNN.mp4" in the given directory.
    /// A full re-encode is tried first. If ffmpeg does not start, exits non-zero or writes no file,
    /// a stream-copy cut is tried. A failure of that second try throws, using the shortened ffmpeg
    /// output.
    /// </summary>
    private static async Task<string> TrimSegmentAsync(
        string ffmpeg, string source, LongVideoSegmentItem segment, string directory, CancellationToken token)
    {
        var output = Path.Combine(directory, $"segment-{segment.Index:000}.mp4");
        // Duration is at least 0.2 s. For example, Start 12.25 and End 17.5 give "-ss 12.25 -t
        // 5.25". Invariant culture keeps the decimal point a dot whatever the UI locale is.
        var duration = Math.Max(0.2, segment.End - segment.Start);      // 总时长 = 段的时间范围
        var start = Math.Max(0, segment.Start);                          // 从原参考视频补齐时间范围
        var startText = start.ToString("0.###", Globalization.CultureInfo.InvariantCulture);
        var durationText = duration.ToString("0.###", Globalization.CultureInfo.InvariantCulture);
        // 重编码并显式绑定容器时长：部分编辑场景和旧分片会让纯复制裁切产物的视频流/容器时长不一致，
        // 在火山提交前被拦截为长视频分段不完整。这里宁可多花几秒，也要保证输出严格等于目标时长。
        var encoded = new List<string>
        {
            "-y", "-hide_banner", "-loglevel", "error",
            "-ss", startText, "-i", source, "-t", durationText,
            "-c:v", "h264_mf", "-b:v", "8M", "-pix_fmt", "yuv420p",
            "-c:a", "aac_mf", "-b:a", "128k", output
        };
        var result = await BundledFfmpeg.RunAsync(ffmpeg, encoded, token);
        if (result.Started && result.ExitCode == 0 && File.Exists(output)) return output;
        // The fallback copies streams without re-encoding. "-avoid_negative_ts make_zero" shifts
        // timestamps so the cut starts at zero.
        var copied = new List<string>
        {
            "-y", "-hide_banner", "-loglevel", "error",
            "-ss", startText, "-i", source, "-t", durationText,
            "-c", "copy", "-avoid_negative_ts", "make_zero", output
        };
        result = await BundledFfmpeg.RunAsync(ffmpeg, copied, token);
        if (!result.Started || result.ExitCode != 0 || !File.Exists(output))
            throw new InvalidOperationException($"参考视频裁切失败（退出码 {result.ExitCode}）：{TrimFfmpeg(result.Output)}");
        return output;
    }

    /// <summary>
    /// Flattens ffmpeg output to one line and caps it at 240 characters plus an ellipsis, so that
    /// error messages stay short.
    /// </summary>
    private static string TrimFfmpeg(string text)
    {
        var t = text.Replace('\r', ' ').Replace('\n', ' ').Trim();
        return t.Length <= 240 ? t : t[..240] + "…";
    }

    /// <summary>
    /// Copies narration, background music and one plan entry per project segment, in index order,
    /// into an empty session. A session that already has a plan is left untouched. The job IDs and
    /// output paths copied here become the starting point for the watcher's matching.
    /// </summary>
    private static void FillSessionPlan(LongVideoGenerationSession session, LongVideoWorkspaceViewModel project)
    {
        if (session.Plan.Count > 0) return;                          // 已有方案（补生成时）则沿用原方案
        session.NarrationAudioPath = project.NarrationIsStale ? "" : project.NarrationAudioPath; // 过期口播不能进后台拼接
        session.NarrationSignature = project.NarrationSignature;
        session.BgmPath = project.BgmPath;
        session.BgmVolume = project.BgmVolume;
        foreach (var segment in project.Segments.OrderBy(item => item.Index))
            session.Plan.Add(new LongVideoPlanSegment
            {
                Index = segment.Index, Look = segment.Look, Start = segment.Start, End = segment.End,
                JobId = segment.JobId ?? "", OutputPath = segment.GeneratedOutputPath ?? "",
                EditStartSeconds = segment.EditStartSeconds,
                EditEndSeconds = segment.EditEndSeconds
            });
    }

    /// <summary>
    /// Rebuilds a watch after the page reloads. It does nothing while an unfinished session is
    /// current, when no segment is submitted, or when the reference video is gone.
    /// </summary>
    private void ResumeLongVideoGenerationWatch()
    {
        var project = LongVideoWorkspaceControl.Project;
        var submitted = project.Segments.Where(segment => segment.IsSubmitted).OrderBy(segment => segment.Index).ToList();
        if (_longVideoGeneration is { Completed: false }) return;
        if (submitted.Count == 0) return;
        if (string.IsNullOrWhiteSpace(project.ReferenceVideoPath) || !File.Exists(project.ReferenceVideoPath)) return;
        // When every segment already has a generated video and the stored final output still
        // exists, the project is restored to the finished state without starting a watch. If all
        // segments are generated but that final file is missing, the code falls through and
        // watches again, which leads to stitching.
        if (project.Segments.Count > 0 && project.Segments.All(segment => segment.HasGeneratedVideo))
        {
            var finalState = LongVideoGenerationStore.Load(project.AnalysisDirectory);
            if (!string.IsNullOrWhiteSpace(finalState.FinalOutputPath) && File.Exists(finalState.FinalOutputPath))
            {
                foreach (var segment in project.Segments.Where(segment => segment.HasGeneratedVideo))
                {
                    segment.Status = "完成";
                    segment.IsSubmitted = true;
                    segment.IsSelected = false;
                }
                project.SetFinalOutput(finalState.FinalOutputPath);
                project.CompleteGeneration($"完成：{Path.GetFileName(finalState.FinalOutputPath)}");
                return;
            }
        }
        else if (submitted.All(segment => segment.HasGeneratedVideo)) return;
        // The session ID is "resume-" plus a local timestamp, for example "resume-20240101093000".
        // Only submitted segments become jobs. The plan, however, covers all segments.
        var session = new LongVideoGenerationSession
        {
            Id = "resume-" + DateTime.Now.ToString("yyyyMMddHHmmss", Globalization.CultureInfo.InvariantCulture),
            Directory = project.AnalysisDirectory ?? "",
            AnalysisDirectory = project.AnalysisDirectory ?? "",
            ReferenceVideoPath = project.ReferenceVideoPath
        };
        foreach (var segment in submitted)
            session.Jobs.Add(new LongVideoGenerationJob
            {
                Index = segment.Index,
                Look = segment.Look,
                Start = segment.Start,
                End = segment.End,
                JobId = segment.JobId ?? ""
            });
        FillSessionPlan(session, project);               // 记下每段规划，老任务处理时要用
        _longVideoGeneration = session;

        StartLongVideoGenerationWatch(session, project);
    }

    /// <summary>
    /// Clearing the field makes the running session no longer current. Its timer keeps ticking and
    /// it may still stitch, but it stops updating the page.
    /// </summary>
    private void DetachLongVideoGenerationWatch()
    {
        // 后台任务继续检查；界面只改成普通入队按钮。
        _longVideoGeneration = null;
    }

    /// <summary>
    /// Links a session to a project by analysis directory alone. The comparison itself is done by
    /// LongVideoAnalysisStore.
    /// </summary>
    private static bool SessionMatchesProject(LongVideoGenerationSession session, LongVideoWorkspaceViewModel project)
    {
        return LongVideoAnalysisStore.SameAnalysisDirectory(session.AnalysisDirectory, project.AnalysisDirectory);
    }

    /// <summary>
    /// True only when the plan has the same number of entries as the project has segments, every
    /// plan index exists among the segments, start and end each differ by no more than 0.01 s, and
    /// looks match ignoring case.
    /// </summary>
    private static bool SessionPlanMatchesProject(LongVideoGenerationSession session, LongVideoWorkspaceViewModel project)
    {
        if (session.Plan.Count != project.Segments.Count) return false;
        foreach (var plan in session.Plan)
        {
            var segment = project.Segments.FirstOrDefault(item => item.Index == plan.Index);
            if (segment is null) return false;
            if (Math.Abs(plan.Start - segment.Start) > 0.01 || Math.Abs(plan.End - segment.End) > 0.01) return false;
            if (!string.Equals(plan.Look, segment.Look, StringComparison.OrdinalIgnoreCase)) return false;
        }
        return true;
    }

    /// <summary>
    /// The timer runs on the UI dispatcher, so ticks can touch the project safely. It is stored on
    /// the session so UpdateLongVideoGeneration can stop it. The direct call shows the status at
    /// once instead of after the first 3-second interval.
    /// </summary>
    private void StartLongVideoGenerationWatch(
        LongVideoGenerationSession session,
        LongVideoWorkspaceViewModel project)
    {
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        timer.Tick += (_, _) => UpdateLongVideoGeneration(session, project);
        session.Timer = timer;
        timer.Start();
        UpdateLongVideoGeneration(session, project);
    }

    /// <summary>
    /// One polling pass. It first matches the session's jobs to job records, then fills in missing
    /// plan outputs, and finally decides whether to keep waiting, fail, or stitch.
    /// </summary>
    private void UpdateLongVideoGeneration(
        LongVideoGenerationSession session,
        LongVideoWorkspaceViewModel project)
    {
        // The Assembling flag stops later timer ticks from starting a second stitch while one is
        // running.
        if (session.Completed || session.Assembling) return;
        // The session updates the page only when it is the page's active session and belongs to
        // the project's analysis directory.
        var current = ReferenceEquals(_longVideoGeneration, session) &&
            SessionMatchesProject(session, project);
        var records = new List<JobRecord>();
        foreach (var job in session.Jobs.OrderBy(item => item.Index))
        {
            // 优先按任务编号精确匹配——同片段（如循环两次）名字一样，按名字会挑错。
            var record = App.ViewModel?.Jobs.FirstOrDefault(item => item.Record.Id == job.JobId)?.Record;
            if (record != null)
            {
                records.Add(record);
                // 占住任务编号并登记成品路径：之后即便这段失败又重新生成，也认得出来。
                var planItem = session.Plan.FirstOrDefault(item => item.Index == job.Index);
                if (planItem != null)
                {
                    planItem.JobId = record.Id;
                    // A plan entry's output path is replaced only by a completed job whose output
                    // file exists. An earlier path is never cleared here.
                    if (record.Status == JobStatus.Completed
                        && !string.IsNullOrWhiteSpace(record.OutputVideoPath)
                        && File.Exists(record.OutputVideoPath))
                        planItem.OutputPath = record.OutputVideoPath;
                }

                if (current)
                {
                    var status = record.Status switch
                    {
                        JobStatus.Completed => "完成",
                        JobStatus.Failed => "失败",
                        JobStatus.Cancelled => "已取消",
                        JobStatus.Running or JobStatus.Submitting or JobStatus.Generating => "生成中",
                        JobStatus.Queued => "排队中",
                        JobStatus.Uploading => "上传中",
                        JobStatus.Analyzing => "分析中",
                        _ => "等待"
                    };
                    // Completed jobs whose file is missing fall through to SetSegmentStatus with
                    // "完成" instead of being registered as generated output.
                    if (record.Status == JobStatus.Completed &&
                        File.Exists(record.OutputVideoPath)) project.SetGeneratedOutput(job.Index, record.Id, record.OutputVideoPath, "完成");
                    else if (record.Status is JobStatus.Failed or JobStatus.Cancelled) project.MarkSegmentFailed(job.Index, status);
                    else project.SetSegmentStatus(job.Index, status);
                }
            }
        }
        // 任务删了或没认出来时，退回规划登记的成品路径。
        foreach (var plan in session.Plan)
        {
            // Plan entries that already point to an existing file are skipped.
            if (!string.IsNullOrWhiteSpace(plan.OutputPath) && File.Exists(plan.OutputPath)) continue;
            // Without a job ID, the code takes the newest completed job from the same analysis
            // whose title matches exactly. Newest means by completion time, or by creation time
            // when none is set.
            var record = string.IsNullOrWhiteSpace(plan.JobId)
                ? App.ViewModel?.Jobs
                    .Where(item => LongVideoAnalysisStore.JobBelongsToAnalysis(item.Record, session.AnalysisDirectory))
                    .Where(item => string.Equals(item.Record.Title, $"长视频 {plan.Index:000} · {plan.Look}", StringComparison.Ordinal))
                    .Where(item => item.Record.Status == JobStatus.Completed)
                    .OrderByDescending(item => item.Record.CompletedAt ?? item.Record.CreatedAt)
                    .FirstOrDefault()?.Record
                : App.ViewModel?.Jobs.FirstOrDefault(item => item.Record.Id == plan.JobId)?.Record;
            if (record is { Status: JobStatus.Completed } &&
                !string.IsNullOrWhiteSpace(record.OutputVideoPath) &&
                File.Exists(record.OutputVideoPath)) plan.OutputPath = record.OutputVideoPath;
        }
        if (current) project.SaveGenerationState();
        // If any job record is not found in the app's job list, the pass stops here and waits for
        // the next tick.
        if (records.Count < session.Jobs.Count) return;

        var succeeded = records.Count(record => record.Status == JobStatus.Completed);
        var failed = records.Count(record => record.Status is JobStatus.Failed or JobStatus.Cancelled);
        // Some jobs are still running. For example, 2 completed out of 3 shows "生成中：2/3 段完成…".
        if (succeeded + failed < records.Count)
        {
            if (current) project.SetGenerationStatus($"生成中：{succeeded}/{records.Count} 段完成…");
            return;
        }

        // Every job has reached a final state, so polling stops here.
        session.Timer?.Stop();
        if (failed > 0)
        {
            session.Completed = true;
            if (current)
            {
                project.FailGeneration($"有 {failed} 段生成失败，未拼接。");
                _ = ShowLongVideoMessageAsync(
                    "长视频生成未完成",
                    $"有 {failed} 段生成失败。已成功的分段仍在任务历史里，可逐段检查后重试。");
            }
            else Services.Logger.Write($"后台长视频 {session.Id} 有 {failed} 段失败，未拼接。");
            return;
        }

        // Counts across the whole plan, not just the watched jobs. Segments that were never
        // submitted still block stitching even when every job succeeded.
        var missing = session.Plan.Count(item =>
            string.IsNullOrWhiteSpace(item.OutputPath) || !File.Exists(item.OutputPath));
        if (missing > 0)
        {
            session.Completed = true;
            if (current)
            {
                project.FailGeneration($"还有 {missing} 段未生成，补齐后会自动拼接。");
                return;
            }
            Services.Logger.Write($"后台长视频 {session.Id} 还有 {missing} 段未生成，未拼接。");
            return;
        }

        // Set before the fire-and-forget stitch so the guard at the top stays in force during
        // assembly.
        session.Assembling = true;
        _ = StitchLongVideoAsync(project, session, current);
    }

    /// <summary>从参考视频里抽出整段音频，拼接时代替分段各自自带的音轨。</summary>
    private static async Task<string?> ExtractReferenceAudioAsync(
        string reference, string directory, IReadOnlyList<(double Start, double End)>? ranges = null)
    {
        try
        {
            // Returns null when ffmpeg cannot be found. Every ffmpeg failure and every exception
            // also ends in null.
            var ffmpeg = BundledFfmpeg.Locate(null, "ffmpeg.exe");
            if (ffmpeg == null) return null;
            var folder = string.IsNullOrWhiteSpace(directory) ? Path.GetTempPath() : directory;
            // With ranges, the file names get a suffix: the first 12 lowercase hex characters of
            // the SHA-256 of strings like "0-5;10-12.5". The same ranges always map to the same
            // names, and "-y" overwrites those files.
            var key = ranges == null || ranges.Count == 0
                ? ""
                : "-" + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
                        System.Text.Encoding.UTF8.GetBytes(string.Join(";",
                        ranges.Select(range => range.Start.ToString("0.###", Globalization.CultureInfo.InvariantCulture) + "-" + range.End.ToString("0.###", Globalization.CultureInfo.InvariantCulture)))))).ToLowerInvariant()[..12];
            var target = Path.Combine(folder, "reference-audio" + key + ".wav");
            if (ranges == null || ranges.Count == 0)
            {
                // Without ranges, the whole audio track is written as 48 kHz stereo 16-bit PCM
                // WAV.
                var whole = await BundledFfmpeg.RunAsync(ffmpeg,
                    new[] { "-y", "-hide_banner", "-loglevel", "error", "-i", reference, "-vn", "-ac", "2", "-ar", "48000", "-c:a", "pcm_s16le", target },
                    CancellationToken.None);
                return whole.Started && whole.ExitCode == 0 && File.Exists(target) ? target : null;
            }
            var concat = new System.Text.StringBuilder();
            for (var index = 0; index < ranges.Count; index++)
            {
                var (inStart, inEnd) = ranges[index];
                // Each range is cut to its own WAV part and lasts at least 0.05 s. One failed part
                // abandons the whole extraction.
                var duration = Math.Max(0.05, inEnd - inStart);
                var part = Path.Combine(folder, $"reference-audio-part-{index:00}{key}.wav");
                var split = await BundledFfmpeg.RunAsync(ffmpeg, new[]
                {
                    "-y", "-hide_banner", "-loglevel", "error",
                    "-ss", inStart.ToString("0.###", Globalization.CultureInfo.InvariantCulture),
                    "-t", duration.ToString("0.###", Globalization.CultureInfo.InvariantCulture),
                    "-i", reference, "-vn", "-ac", "2", "-ar", "48000", "-c:a", "pcm_s16le", part
                }, CancellationToken.None);
                if (!split.Started || split.ExitCode != 0 || !File.Exists(part)) return null;
                // Single quotes in the path are escaped in the concat list's quoted-path form.
                concat.AppendLine($"file '{part.Replace("'", "'\\''")}'");
            }
            var listPath = Path.Combine(folder, "reference-audio-parts" + key + ".txt");
            await File.WriteAllTextAsync(listPath, concat.ToString());
            // "-safe 0" lets the concat list name absolute paths. The parts are joined in range
            // order into the target WAV.
            var selected = await BundledFfmpeg.RunAsync(ffmpeg, new[]
            {
                "-y", "-hide_banner", "-loglevel", "error",
                "-f", "concat", "-safe", "0", "-i", listPath,
                "-vn", "-ac", "2", "-ar", "48000", "-c:a", "pcm_s16le", target
            }, CancellationToken.None);
            return selected.Started && selected.ExitCode == 0 && File.Exists(target) ? target : null;
        }
        catch
        {
            return null;
        }
    }
    /// <summary>
    /// For example, a 95 s track under a 90 s film gets 5 s trimmed from its end. A difference of 1
    /// ms or less is left as it is.
    /// </summary>
    private static void TrimBackgroundTrack(
        Windows.Media.Editing.BackgroundAudioTrack track,
        TimeSpan filmDuration)
    {
        // 背景音轨比影片长时，统一裁切到影片总长；用结束裁切保留开头节奏。
        if (track.OriginalDuration <= filmDuration) return;
        var trim = track.OriginalDuration - filmDuration;
        if (trim > TimeSpan.FromMilliseconds(1)) track.TrimTimeFromEnd = trim;
    }

    /// <summary>
    /// The flag keeps a second click from opening another narration window while one is open.
    /// ShowLongVideoNarrationAsync clears it when the window closes.
    /// </summary>
    private void OnLongVideoNarration(object? sender, EventArgs e)
    {
        if (_longVideoNarrationOpen) return;
        _longVideoNarrationOpen = true;
        _ = ShowLongVideoNarrationAsync();
    }

    /// <summary>
    /// Errors from the narration window are logged and shown instead of escaping the
    /// fire-and-forget call. The finally block always clears the open flag, so the window can be
    /// opened again.
    /// </summary>
    private async Task ShowLongVideoNarrationAsync()
    {
        try
        {
            await OpenLongVideoNarrationAsync();
        }
        catch (Exception exception)
        {
            Services.Logger.Write("长视频口播窗口：" + exception);
            await ShowLongVideoMessageAsync("口播/配音", exception.Message);
        }
        finally
        {
            _longVideoNarrationOpen = false;
        }
    }
}
