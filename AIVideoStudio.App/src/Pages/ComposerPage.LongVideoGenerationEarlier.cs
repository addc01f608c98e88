/*
 * Confirms and submits the ticked, not-yet-submitted segments of a long-video project for
 * generation. It checks the project state and the local reference video and shows a cost summary
 * dialog unless told to skip it. It then reuses the current generation session or creates a new
 * one with its own render directory. Up to three segments at a time get a segment prompt,
 * reference bindings and a submission that does not wait for the result, and each is recorded as a
 * job on the shared session. Once every segment is submitted, a watch is started on the session,
 * and the submission phase is closed on every path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.Storage.Pickers;
using Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages
{
    public sealed partial class ComposerPage : Page, Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private async Task ConfirmAndGenerateLongVideoAsync(bool skipConfirmation, bool regenerate)
        {
            LongVideoWorkspaceViewModel project = LongVideoWorkspaceControl.Project;
            // A round that is still preparing or submitting segments blocks a new one, and the
            // user is asked to wait.
            if (project.IsSubmittingSegments)
            {
                await ShowLongVideoMessageAsync("开始生成", "正在准备/提交选中分段，请等这一轮结束再操作。");
                return;
            }
            // When the project cannot generate, the method returns silently with no message.
            if (!project.CanGenerate)
            {
                return;
            }
            System.Collections.ObjectModel.ObservableCollection<LongVideoSegmentItem> segments = project.Segments;
            // Only ticked segments that are not yet submitted take part, so a repeated call skips
            // segments that were already sent.
            List<LongVideoSegmentItem> selectedSegments = segments.Where(delegate (LongVideoSegmentItem segment)
            {
                return segment.IsSelected && !segment.IsSubmitted;
            }).ToList();
            if (selectedSegments.Count == 0)
            {
                await ShowLongVideoMessageAsync("开始生成", "没有勾选任何分段。");
            }
            else if (string.IsNullOrWhiteSpace(project.ReferenceVideoPath) || !File.Exists(project.ReferenceVideoPath))
            {
                await ShowLongVideoMessageAsync("开始生成", "参考视频不在本机，请重新选择后再生成。");
            }
            else
            {
                // Total billed seconds, formatted "0.#": segments of 5 and 7.5 seconds give
                // "12.5", and 10 seconds shows as "10".
                double seconds = selectedSegments.Sum((LongVideoSegmentItem segment) => segment.GenerateSeconds);
                if (!skipConfirmation)
                {
                    // Segments with an unedited, non-blank plan prompt reuse the whole-film
                    // analysis, and the rest are re-analysed. For example, 4 selected with 3 such
                    // prompts gives reuse 3 and replan 1.
                    int reuse = selectedSegments.Count((LongVideoSegmentItem segment) => !segment.IsPlanEdited && !string.IsNullOrWhiteSpace(segment.PlanPrompt));
                    int replan = selectedSegments.Count - reuse;
                    // Only the opening line depends on regenerate, where it becomes a re-billing
                    // warning. The reuse and replan lines and the closing question are appended in
                    // both modes.
                    string body = (regenerate ? ("这一段已经生成过。再次生成会重新分析、重新生成并重新计费（合计 " + seconds.ToString("0.#") + " 秒）。继续？") : ("将按 " + selectedSegments.Count + " 段提交生成（合计 " + seconds.ToString("0.#") + " 秒）。\n") + ((reuse > 0) ? ("· " + reuse + " 段直接使用整片分析给出的提示词，不再分析\n") : "") + ((replan > 0) ? ("· " + replan + " 段改过分段或缺少整片提示词，提交时会重新分析本段（平台承担，不向客户单独计费）\n") : "") + "视频生成按秒计费；全部成功后自动拼接，并保留参考片音轨。是否开始？");
                    // Any result other than the primary button cancels before any session or
                    // project state is touched.
                    if (await new ContentDialog
                    {
                        Title = (regenerate ? "再次生成这一段" : "开始生成长视频"),
                        Content = new Microsoft.UI.Xaml.Controls.TextBlock { Text = body, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap },
                        PrimaryButtonText = (regenerate ? "再次生成" : "开始生成"),
                        CloseButtonText = "取消",
                        DefaultButton = ContentDialogButton.Primary,
                        XamlRoot = base.XamlRoot,
                        RequestedTheme = ElementTheme.Dark
                    }.ShowAsync() != ContentDialogResult.Primary)
                    {
                        return;
                    }
                }
                LongVideoGenerationSession? session = _longVideoGeneration;
                // The existing session is reused only while it is still open, is not assembling,
                // and matches the project's reference video, analysis directory (compared
                // case-insensitively) and plan. Otherwise a fresh session replaces it.
                if (session == null || session.Completed || session.Assembling || !string.Equals(session.ReferenceVideoPath, project.ReferenceVideoPath, StringComparison.OrdinalIgnoreCase) || !string.Equals(session.AnalysisDirectory, project.AnalysisDirectory ?? "", StringComparison.OrdinalIgnoreCase) || !SessionPlanMatchesProject(session, project))
                {
                    // Id and render directory both come from the local time to the second, so the
                    // folder name matches the id unless the clock crosses a second between the two
                    // reads.
                    session = new LongVideoGenerationSession
                    {
                        Id = System.DateTime.Now.ToString("yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture),
                        Directory = Path.Combine(AppPaths.RootDirectory, "long-video-render", System.DateTime.Now.ToString("yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture)),
                        AnalysisDirectory = (project.AnalysisDirectory ?? ""),
                        ReferenceVideoPath = project.ReferenceVideoPath
                    };
                    Directory.CreateDirectory(session.Directory);
                    // The plan snapshot stored here is what SessionPlanMatchesProject compares
                    // against on later calls.
                    FillSessionPlan(session, project);
                    _longVideoGeneration = session;
                }
                // BeginGeneration runs before the try, and the finally below pairs it with
                // EndSegmentSubmission whether submission succeeds, times out or fails.
                project.BeginGeneration();
                try
                {
                    // A missing bundled ffmpeg throws into the general catch, which fails the
                    // generation and shows the message.
                    string ffmpeg = BundledFfmpeg.Locate(null, "ffmpeg.exe") ?? throw new InvalidOperationException("客户端缺少随包 ffmpeg，无法裁切参考视频。");
                    using System.Threading.CancellationTokenSource timeout = new System.Threading.CancellationTokenSource(TimeSpan.FromMinutes(40.0));
                    // At most three segments prepare and submit at once; with 7 selected, the
                    // other 4 wait for a slot.
                    SemaphoreSlim gate = new SemaphoreSlim(3);
                    // The account token is read once, so every segment in this round is submitted
                    // under the same account.
                    string? submitAccount = Services.Settings.CloudAccountToken;
                    await Task.WhenAll(selectedSegments.Select(async (LongVideoSegmentItem segment) =>
                    {
                        // The slot is acquired outside the try, so Release only runs for a slot
                        // that was actually taken.
                        await gate.WaitAsync(timeout.Token).ConfigureAwait(false);
                        try
                        {
                            string segmentPlan = await BuildSegmentPlanAsync(session, project, segment, ffmpeg, timeout.Token, submitAccount).ConfigureAwait(false);
                            // Each await is followed by this check. If the page's current session
                            // is no longer this one, the segment is abandoned as cancelled.
                            if (_longVideoGeneration != session)
                            {
                                throw new OperationCanceledException("长视频生成已中断。");
                            }
                            string bindings = await WriteReferenceBindingsAsync(session, project, segment, ffmpeg, timeout.Token).ConfigureAwait(false);
                            if (_longVideoGeneration != session)
                            {
                                throw new OperationCanceledException("长视频生成已中断。");
                            }
                            LongVideoGenerationService segmentService = new LongVideoGenerationService();
                            // Submission returns without waiting for the video. The job name
                            // combines session id and segment id, and completion is left to the
                            // watch started below.
                            LongVideoGenerationSubmission submission = await segmentService.GenerateAsync(project.ReferenceVideoPath, segmentPlan, session.Id + "-" + segment.Id, session.Directory, GenerateWithReferenceAudio: project.ReferenceSoundEnabled, ReferenceImagePath: segment.ReferenceImagePath, ReferenceBindings: bindings, PrepareReferenceVideo: true, WaitForCompletion: false, CancellationToken: timeout.Token, CloudAccount: submitAccount).ConfigureAwait(false);
                            if (_longVideoGeneration != session)
                            {
                                throw new OperationCanceledException("长视频生成已中断。");
                            }
                            // This dictionary is serialized as the job's stored response. It
                            // records the segment's prompt, size, bindings and the submission's
                            // request identifiers and status.
                            Dictionary<string, object?> dictionary = new Dictionary<string, object?>();
                            dictionary["segmentId"] = segment.Id;
                            dictionary["prompt"] = segmentPlan;
                            dictionary["durationSeconds"] = segment.DurationSeconds;
                            dictionary["outputWidth"] = segment.OutputWidth;
                            dictionary["outputHeight"] = segment.OutputHeight;
                            dictionary["referenceImagePath"] = segment.ReferenceImagePath;
                            // Clone detaches the bindings element from the parsed document so it
                            // can be serialized later. Blank bindings are stored as null.
                            dictionary["referenceBindings"] = string.IsNullOrWhiteSpace(bindings) ? null : System.Text.Json.JsonDocument.Parse(bindings).RootElement.Clone();
                            dictionary["reference_audio"] = project.ReferenceSoundEnabled;
                            dictionary["reference_segment_seconds"] = submission.LocalSegmentSeconds;
                            dictionary["mode"] = (submission.Mode ?? "");
                            dictionary["model"] = (submission.Model ?? "");
                            dictionary["rootRequestId"] = submission.RootRequestId;
                            dictionary["lastRequestId"] = submission.LastRequestId;
                            dictionary["requestChainId"] = submission.RequestChainId;
                            dictionary["status"] = (submission.Status ?? "");
                            session.Jobs.Add(new LongVideoGenerationJob
                            {
                                SegmentId = segment.Id,
                                Response = System.Text.Json.JsonSerializer.Serialize(dictionary, new System.Text.Json.JsonSerializerOptions
                                {
                                    WriteIndented = true
                                }),
                                Status = (submission.Message ?? "")
                            });
                        }
                        finally
                        {
                            gate.Release();
                        }
                    }).ToList());
                    // On a reused session, the count also includes jobs added by earlier rounds.
                    project.SetGenerationStatus($"已提交 {session.Jobs.Count} 段，等待生成…");
                    // The watch is started only once per session, so a reused session that already
                    // has a timer is not watched twice.
                    if (session.Timer == null)
                    {
                        StartLongVideoGenerationWatch(session, project);
                    }
                }
                catch (OperationCanceledException)
                {
                    // This covers both the timeout and segments abandoned because the session
                    // changed; no dialog is shown in this case.
                    project.FailGeneration("分段准备超时或已取消。");
                }
                catch (Exception ex)
                {
                    // Any other failure, including one from a single segment surfacing through
                    // WhenAll, fails the generation, is logged with its full exception text and is
                    // shown to the user.
                    project.FailGeneration("分段提交失败：" + ex.Message);
                    Services.Logger.Write("长视频生成提交失败：" + ex);
                    await ShowLongVideoMessageAsync("长视频生成失败", ex.Message);
                }
                finally
                {
                    // Ends the submitting state so that IsSubmittingSegments no longer blocks the
                    // next call.
                    project.EndSegmentSubmission();
                }
            }
        }
    }
}
