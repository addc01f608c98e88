/*
 * Renders a long video by joining each planned segment's local output file, in index order, into
 * one MP4 with a chosen background audio bed, and separately opens an offline dialog for checking
 * the analysis progress control. The stitch checks that every segment has an existing output file,
 * sums the trimmed segment lengths into a target duration, then adds narration (with optional BGM)
 * or, failing that, audio extracted from the reference video as background tracks. Session values
 * win; the project supplies fallbacks and receives status and results only when current is true.
 * The session is marked completed whether rendering succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using Windows.Media.Editing;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Microsoft.UI.Xaml.Controls.Page, IComponentConnector
{
    /// <summary>
    /// The project is read or updated only when current is true, so with current false the stitch
    /// runs purely from the session's own data and reports only to the status bar and log.
    /// </summary>
    private async Task StitchLongVideoAsync(LongVideoWorkspaceViewModel project, LongVideoGenerationSession session, bool current)
    {
        try
        {
            if (current)
            {
                project.SetGenerationStatus("全部分段完成，正在拼接…");
            }

            // Sorting by Index fixes the playback order, which the contiguity check and the clip
            // loop both rely on.
            List<LongVideoPlanSegment> plan = session.Plan.OrderBy(item => item.Index).ToList();
            if (plan.Count == 0)
            {
                throw new InvalidOperationException("没有可拼接的分段。");
            }

            // Every output file is checked before anything is created on disk, so a missing
            // segment aborts the stitch before an output file is made.
            foreach (LongVideoPlanSegment segment in plan)
            {
                if (string.IsNullOrWhiteSpace(segment.OutputPath) || !File.Exists(segment.OutputPath))
                {
                    throw new InvalidOperationException($"第 {segment.Index:000} 段没有本地成片。");
                }
            }

            string outputDirectory = Path.Combine(Services.ResolveOutputDirectory(), "长视频");
            Directory.CreateDirectory(outputDirectory);
            StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(outputDirectory);
            // The name carries a timestamp to the second, so with ReplaceExisting a second stitch
            // within the same second overwrites the first.
            StorageFile outputFile = await folder.CreateFileAsync($"长视频-{DateTime.Now:yyyyMMdd-HHmmss}.mp4", CreationCollisionOption.ReplaceExisting);
            MediaComposition composition = new MediaComposition();

            // This pass only estimates the finished length so that background tracks can be cut to
            // match. It mirrors the trim rules of the clip loop but works from probed durations.
            double totalSeconds = 0.0;
            foreach (LongVideoPlanSegment segment in plan)
            {
                double duration = 0.0;
                try
                {
                    duration = MediaProbe.Probe(segment.OutputPath).DurationSeconds;
                }
                catch
                {
                }
                if (duration <= 0.0)
                {
                    // When probing fails or reports zero, the edit end is used as the length, or 5
                    // s if it is unset, with a 0.05 s floor.
                    duration = Math.Max(0.05, segment.EditEndSeconds > 0.0 ? segment.EditEndSeconds : 5.0);
                }
                // Example: a probed length of 8 s with EditStart 2 and EditEnd 6 gives start 2 and
                // end 6, adding 4 s. With EditEnd 0 the end becomes 8, adding 6 s. An edit end
                // within 0.1 s of start is ignored and the full length is used.
                double start = Math.Clamp(segment.EditStartSeconds, 0.0, Math.Max(0.0, duration - 0.1));
                double end = segment.EditEndSeconds > start + 0.1 ? Math.Min(segment.EditEndSeconds, duration) : duration;
                totalSeconds += Math.Max(0.05, end - start);
            }
            TimeSpan targetDuration = TimeSpan.FromSeconds(Math.Max(0.05, totalSeconds));

            // Narration comes from the session when its file exists. Otherwise it comes from the
            // project only when current, the narration is not stale and the project has narration.
            // Failing both, it is empty and the reference-audio path is used later.
            string narrationPath = !string.IsNullOrWhiteSpace(session.NarrationAudioPath) && File.Exists(session.NarrationAudioPath)
                ? session.NarrationAudioPath
                : current && !project.NarrationIsStale && project.HasNarration
                    ? project.NarrationAudioPath
                    : "";
            string bgmPath = !string.IsNullOrWhiteSpace(session.BgmPath) && File.Exists(session.BgmPath)
                ? session.BgmPath
                : current && File.Exists(project.BgmPath)
                    ? project.BgmPath
                    : "";
            // Example: a session volume of 0 with current false gives 0.18. Any value is later
            // clamped to the 0–1 range when applied.
            double bgmVolume = session.BgmVolume > 0.0 ? session.BgmVolume : (current ? project.BgmVolume : 0.18);

            BackgroundAudioTrack narrationTrack = null;
            BackgroundAudioTrack bgmTrack = null;
            if (!string.IsNullOrWhiteSpace(narrationPath))
            {
                try
                {
                    StorageFile narrationFile = await StorageFile.GetFileFromPathAsync(narrationPath);
                    narrationTrack = await BackgroundAudioTrack.CreateFromFileAsync(narrationFile);
                    narrationTrack.Delay = TimeSpan.Zero;
                    narrationTrack.Volume = 1.0;
                    TrimBackgroundTrack(narrationTrack, targetDuration);
                    composition.BackgroundAudioTracks.Add(narrationTrack);
                    // A 0.3 s tolerance keeps small length differences from being logged as an
                    // overrun.
                    if (narrationTrack.OriginalDuration > targetDuration + TimeSpan.FromSeconds(0.3))
                    {
                        Services.Logger.Write($"长视频口播比成片长：{narrationTrack.OriginalDuration.TotalSeconds:0.0}s > {targetDuration.TotalSeconds:0.0}s，已裁掉尾部。");
                    }
                }
                catch (Exception ex)
                {
                    // Clearing the track on failure sends the stitch to the reference-audio branch
                    // below instead of aborting the render.
                    narrationTrack = null;
                    Services.Logger.Write("长视频口播音轨加载失败，回退参考音轨：" + ex.Message);
                }
            }

            // BGM is added only alongside narration. Without narration, the reference audio alone
            // forms the background.
            if (narrationTrack is not null && !string.IsNullOrWhiteSpace(bgmPath))
            {
                try
                {
                    StorageFile bgmFile = await StorageFile.GetFileFromPathAsync(bgmPath);
                    bgmTrack = await BackgroundAudioTrack.CreateFromFileAsync(bgmFile);
                    bgmTrack.Delay = TimeSpan.Zero;
                    bgmTrack.Volume = Math.Clamp(bgmVolume, 0.0, 1.0);
                    TrimBackgroundTrack(bgmTrack, targetDuration);
                    composition.BackgroundAudioTracks.Add(bgmTrack);
                }
                catch (Exception ex)
                {
                    bgmTrack = null;
                    Services.Logger.Write("长视频 BGM 加载失败，保留口播：" + ex.Message);
                }
            }

            StorageFile referenceAudioFile = null;
            if (narrationTrack is null)
            {
                // The plan is contiguous when the first segment starts at 0 (within 0.01 s) and
                // each segment's End meets the next Start within 0.05 s. Example: ranges 0–5 and
                // 5.02–9 qualify, while 0–5 and 6–9 do not.
                bool contiguous = plan.Count > 0
                    && Math.Abs(plan[0].Start) < 0.01
                    && plan.Zip(plan.Skip(1)).All(pair => Math.Abs(pair.First.End - pair.Second.Start) < 0.05);

                string referenceAudioPath;
                if (contiguous)
                {
                    // For a contiguous plan, null is passed instead of a range list.
                    referenceAudioPath = await ExtractReferenceAudioAsync(session.ReferenceVideoPath, session.Directory, null);
                }
                else
                {
                    // A gapped plan passes each segment's source range, with negatives raised to 0
                    // and ranges of 0.05 s or less dropped.
                    referenceAudioPath = await ExtractReferenceAudioAsync(
                        session.ReferenceVideoPath,
                        session.Directory,
                        plan.Select(segment => (Math.Max(0.0, segment.Start), Math.Max(0.0, segment.End)))
                            .Where(range => range.Item2 - range.Item1 > 0.05)
                            .ToList());
                }

                referenceAudioFile = !string.IsNullOrWhiteSpace(referenceAudioPath) && File.Exists(referenceAudioPath)
                    ? await StorageFile.GetFileFromPathAsync(referenceAudioPath)
                    : null;

                if (referenceAudioFile is not null)
                {
                    try
                    {
                        BackgroundAudioTrack referenceTrack = await BackgroundAudioTrack.CreateFromFileAsync(referenceAudioFile);
                        referenceTrack.Delay = TimeSpan.Zero;
                        referenceTrack.Volume = 1.0;
                        composition.BackgroundAudioTracks.Add(referenceTrack);
                    }
                    catch
                    {
                        // Clearing this on failure lets the clip loop keep each clip's own audio
                        // at full volume.
                        referenceAudioFile = null;
                    }
                }
            }

            foreach (LongVideoPlanSegment segment in plan)
            {
                StorageFile segmentFile = await StorageFile.GetFileFromPathAsync(segment.OutputPath);
                MediaClip mediaClip = await MediaClip.CreateFromFileAsync(segmentFile);
                double clipSeconds = mediaClip.OriginalDuration.TotalSeconds;
                // These are the same trim rules as the estimate pass, but they use the clip's
                // actual OriginalDuration, so the trims always stay within the file.
                double start = Math.Clamp(segment.EditStartSeconds, 0.0, Math.Max(0.0, clipSeconds - 0.1));
                double end = segment.EditEndSeconds > start + 0.1 ? Math.Min(segment.EditEndSeconds, clipSeconds) : clipSeconds;
                // Trims under 0.01 s are skipped, leaving the clip untouched at that end.
                if (start > 0.01)
                {
                    mediaClip.TrimTimeFromStart = TimeSpan.FromSeconds(start);
                }
                if (clipSeconds - end > 0.01)
                {
                    mediaClip.TrimTimeFromEnd = TimeSpan.FromSeconds(clipSeconds - end);
                }
                // A clip's own sound plays only when no background track was added. Otherwise it
                // is muted so the audio is not doubled.
                mediaClip.Volume = (narrationTrack is null && bgmTrack is null && referenceAudioFile is null) ? 1.0 : 0.0;
                composition.Clips.Add(mediaClip);
            }

            // The 720p MP4 preset is the base; its frame size is replaced by the reference video's
            // width and height when both probe as positive.
            MediaEncodingProfile profile = MediaEncodingProfile.CreateMp4(VideoEncodingQuality.HD720p);
            uint width = 0u;
            uint height = 0u;
            try
            {
                MediaInfo mediaInfo = MediaProbe.Probe(session.ReferenceVideoPath);
                width = (uint)Math.Max(0, mediaInfo.Width);
                height = (uint)Math.Max(0, mediaInfo.Height);
            }
            catch
            {
            }
            if (width > 0u && height > 0u)
            {
                profile.Video.Width = width;
                profile.Video.Height = height;
            }

            // Precise trimming is requested so cuts fall at the exact trim times rather than the
            // nearest keyframe.
            TranscodeFailureReason failure = await composition.RenderToFileAsync(outputFile, MediaTrimmingPreference.Precise, profile);
            if (failure != TranscodeFailureReason.None)
            {
                throw new InvalidOperationException("分段视频拼接失败：" + failure.ToString());
            }

            string finalPath = outputFile.Path;
            // Recording the final path in the stored generation state is best-effort; a load or
            // save error leaves the rendered file and the success reporting unaffected.
            try
            {
                LongVideoGenerationState state = LongVideoGenerationStore.Load(session.AnalysisDirectory);
                state.FinalOutputPath = finalPath;
                LongVideoGenerationStore.Save(session.AnalysisDirectory, state);
            }
            catch
            {
            }
            session.Completed = true;
            if (current)
            {
                project.SetFinalOutput(finalPath);
                project.CompleteGeneration("完成：" + Path.GetFileName(finalPath));
            }
            App.ViewModel.StatusBar = (current ? "长视频已生成：" : "后台长视频已拼接：") + finalPath;
            Services.Logger.Write("长视频拼接完成：" + finalPath);
        }
        catch (Exception ex)
        {
            // The session is marked completed on failure too, so it is not treated as still
            // running. The message dialog appears only for the current project.
            session.Completed = true;
            if (current)
            {
                project.FailGeneration("拼接失败：" + ex.Message);
                await ShowLongVideoMessageAsync("长视频拼接失败", ex.Message);
            }
            Services.Logger.Write("长视频拼接失败：" + ex.ToString());
        }
    }

    /// <summary>
    /// Builds a dialog holding a live analysis progress control inside a dedicated folder under the
    /// app root, for checking progress display without running an analysis.
    /// </summary>
    private async Task ShowAnalysisProgressProbeAsync()
    {
        AnalysisProgressCheck probe = new AnalysisProgressCheck();
        probe.directory = Path.Combine(AppPaths.RootDirectory, "analysis-progress-probe");
        Directory.CreateDirectory(probe.directory);
        probe.progress = new VideoAnalysisProgress("正在分析视频并生成方案，请稍候…");
        probe.surface = new StackPanel { Spacing = 16.0, Width = 420.0 };
        probe.surface.Children.Add(new TextBlock { Text = "原创视频分析", FontSize = 20.0 });
        probe.surface.Children.Add(probe.progress);
        probe.dialog = new ContentDialog
        {
            Title = "分析进度离线验证",
            Content = probe.surface,
            XamlRoot = XamlRoot,
            CloseButtonText = "关闭",
            RequestedTheme = ElementTheme.Dark
        };
        // RunContinuationsAsynchronously keeps code awaiting this completion from running inline
        // inside the dialog's Closed handler.
        probe.closed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        probe.dialog.Closed += probe.kxo;
        probe.checks = new List<object>();
        // Handlers are attached before ShowAsync so the Opened and Closed events of this showing
        // are not missed.
        probe.dialog.Opened += probe.OnDialogOpened;
        await probe.dialog.ShowAsync();
    }
}
