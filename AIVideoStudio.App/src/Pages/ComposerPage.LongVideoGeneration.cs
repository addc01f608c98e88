using System.Globalization;
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The long video's generation round: each selected segment is cut and queued as its own job, and the
// watch follows those jobs and assembles the film.
public sealed partial class ComposerPage
{
    private async Task ConfirmAndGenerateLongVideoAsync(bool skipConfirmation, bool regenerate)
    {
        var project = LongVideoWorkspaceControl.Project;
        // A round already in flight blocks a second one, so two rounds never race on one session.
        if (project.IsSubmittingSegments)
        {
            await ShowLongVideoMessageAsync("开始生成", "正在准备/提交选中分段，请等这一轮结束再操作。");
            return;
        }
        if (!project.CanGenerate) return;
        // Submitted segments are skipped, so confirming twice neither resubmits nor re-bills them.
        var selected = project.Segments.Where(segment => segment.IsSelected && !segment.IsSubmitted).ToList();
        if (selected.Count == 0)
        {
            await ShowLongVideoMessageAsync("开始生成", "没有勾选任何分段。");
            return;
        }
        if (string.IsNullOrWhiteSpace(project.ReferenceVideoPath) || !File.Exists(project.ReferenceVideoPath))
        {
            await ShowLongVideoMessageAsync("开始生成", "参考视频不在本机，请重新选择后再生成。");
            return;
        }
        // The billed length is the sum of the selected segments' GenerateSeconds.
        double seconds = selected.Sum(segment => segment.GenerateSeconds);
        if (!skipConfirmation)
        {
            // A segment reuses the whole-video prompt only if its plan is unedited and a prompt exists.
            int reuse = selected.Count(segment => !segment.IsPlanEdited && !string.IsNullOrWhiteSpace(segment.PlanPrompt));
            int replan = selected.Count - reuse;
            string body = regenerate
                ? "这一段已经生成过。再次生成会重新分析、重新生成并重新计费（合计 " + seconds.ToString("0.#") + " 秒）。继续？"
                : "将按 " + selected.Count + " 段提交生成（合计 " + seconds.ToString("0.#") + " 秒）。\n"
                  + (reuse > 0 ? "· " + reuse + " 段直接使用整片分析给出的提示词，不再分析\n" : "")
                  + (replan > 0 ? "· " + replan + " 段改过分段或缺少整片提示词，提交时会重新分析本段（平台承担，不向客户单独计费）\n" : "")
                  + "视频生成按秒计费；全部成功后自动拼接，并保留参考片音轨。是否开始？";
            if (await new ContentDialog
            {
                Title = regenerate ? "再次生成这一段" : "开始生成长视频",
                Content = new TextBlock { Text = body, TextWrapping = TextWrapping.Wrap },
                PrimaryButtonText = regenerate ? "再次生成" : "开始生成",
                CloseButtonText = "取消",
                DefaultButton = ContentDialogButton.Primary,
                XamlRoot = XamlRoot,
                RequestedTheme = ElementTheme.Dark
            }.ShowAsync() != ContentDialogResult.Primary)
                return;
        }
        // A session is reused only while it is open and built from the same reference video, analysis
        // and plan; otherwise a fresh render directory keeps outputs of other inputs apart.
        var session = _longVideoGeneration;
        if (session == null || session.Completed || session.Assembling
            || !string.Equals(session.ReferenceVideoPath, project.ReferenceVideoPath, StringComparison.OrdinalIgnoreCase)
            || !string.Equals(session.AnalysisDirectory, project.AnalysisDirectory ?? "", StringComparison.OrdinalIgnoreCase)
            || !SessionPlanMatchesProject(session, project))
        {
            var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
            session = new LongVideoGenerationSession
            {
                Id = stamp,
                Directory = Path.Combine(AppPaths.RootDirectory, "long-video-render", stamp),
                AnalysisDirectory = project.AnalysisDirectory ?? "",
                ReferenceVideoPath = project.ReferenceVideoPath
            };
            Directory.CreateDirectory(session.Directory);
            FillSessionPlan(session, project);
            _longVideoGeneration = session;
        }
        project.BeginGeneration();
        try
        {
            string ffmpeg = BundledFfmpeg.Locate(null, "ffmpeg.exe") ?? throw new InvalidOperationException("客户端缺少随包 ffmpeg，无法裁切参考视频。");
            using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(40));
            // At most three segments are prepared at once; every one is queued under the account read here.
            var gate = new SemaphoreSlim(3);
            string account = Services.Settings.CloudAccountToken;
            // Each segment adds its job to the session, queues its record and is marked submitted;
            // WhenAll lets every segment finish or fail, then rethrows one failure.
            await Task.WhenAll(selected.Select(segment => PrepareLongVideoSegmentAsync(ffmpeg, project, session, segment, account, timeout, gate)).ToList());
            project.SetGenerationStatus($"已提交 {session.Jobs.Count} 段，等待生成…");
            // A reused session's watch is already running.
            if (session.Timer == null) StartLongVideoGenerationWatch(session, project);
        }
        catch (OperationCanceledException)
        {
            project.FailGeneration("分段准备超时或已取消。");
        }
        catch (Exception ex)
        {
            project.FailGeneration("分段提交失败：" + ex.Message);
            Services.Logger.Write("长视频生成提交失败：" + ex);
            await ShowLongVideoMessageAsync("长视频生成失败", ex.Message);
        }
        finally
        {
            project.EndSegmentSubmission();
        }
    }
}
