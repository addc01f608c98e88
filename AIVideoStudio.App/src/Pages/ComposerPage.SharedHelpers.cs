using AIVideoStudio.App.ViewModels;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Collections.Concurrent;
using System.Text.Json;
using AIVideoStudio.App.Platform;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
#if false // second copy: AwaitReferenceAnchorsAsync (.ReferenceBatchSubmit.cs) waits through ReferenceAnchorCollector (.ReferencePreparation.cs), whose anchors AnchorFor reads
    /// <summary>等待同批所有复刻任务的锚图变为可引用，返回展示名到锚图输入的映射；
    /// 超时（30 分钟）则按已得到的结果继续。</summary>
    private static async Task<Dictionary<string, string>> AwaitReplicationAnchorsAsync(
        IReadOnlyList<(ReferenceBatchJob Job, int Index)> entries,
        ConcurrentDictionary<string, JobRecord> records)
    {
        // Only replicate jobs produce anchor images, so only they are waited on; ToDictionary
        // throws if two replicate jobs share an Id.
        var jobsById = entries.Where(entry => entry.Job.Replicate).Select(entry => entry.Job)
            .ToDictionary(job => job.Id, StringComparer.Ordinal);
        // With no replicate jobs there is nothing to wait for and the caller gets an empty map.
        if (jobsById.Count == 0) return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var pending = jobsById.Keys.ToHashSet(StringComparer.Ordinal);
        var found = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Continuations run asynchronously so that completing from inside a JobUpdated handler
        // does not run the awaiting code on the runner's thread.
        var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // Records that are already finished are checked before subscribing; a job that completed
        // earlier would never raise JobUpdated again.
        foreach (var record in records.Values) Consider(record);
        if (pending.Count == 0) return found;
        // Subscribing after the initial scan leaves a gap where an update could arrive unseen, but
        // Consider is idempotent per job because pending.Remove succeeds only once.
        Services.Runner.JobUpdated += Consider;
        try
        {
            // After 30 minutes the wait stops and whatever anchors were found so far are returned;
            // jobs still pending simply have no entry.
            await completion.Task.WaitAsync(TimeSpan.FromMinutes(30));
        }
        catch (TimeoutException)
        {
            // A timeout is logged rather than rethrown, so callers always continue with a possibly
            // partial map.
            Services.Logger.Write("参考图批量：等待复刻锚图超时，裂变任务按旧合同继续。");
        }
        finally { Services.Runner.JobUpdated -= Consider; }
        return found;

        // Removes a pending Id once its input resolves or, without an anchor, once the job has
        // finished; a record of a job still running leaves it pending for a later update.
        void Consider(JobRecord record)
        {
            if (!pending.Contains(record.JobId)) return;
            // Only the last attempt's input counts, and it must resolve as an asset reference to
            // be usable as an anchor.
            if (record.Attempts.LastOrDefault() is not { Input: { } input } || !AssetReferenceResolver.TryResolve(input))
            {
                if (record.Status is (JobStatus.Succeeded or JobStatus.Failed or JobStatus.Cancelled)
                    && pending.Remove(record.JobId) && pending.Count == 0) completion.TrySetResult();
                return;
            }
            if (!pending.Remove(record.JobId)) return;
            var displayName = AIVideoStudio.Shared.TaskDisplayName.Compose(
                jobsById[record.JobId].Unit.Name, ComposerPage.ReplicationDisplayName);
            // Keys are qualified by job Id so two replicate jobs with the same profile name still
            // get distinct entries; lookups ignore case.
            found[AIVideoStudio.Shared.TaskDisplayName.QualifyResolvedReference(displayName, record.JobId)] = input;
            // Completes only when every replicate job has been considered; TrySetResult tolerates
            // a repeated call.
            if (pending.Count == 0) completion.TrySetResult();
        }
    }
#endif

    internal static Microsoft.UI.Xaml.Controls.Button ActionButton(string label)
    {
        return new Microsoft.UI.Xaml.Controls.Button
        {
            Content = label,
            FontSize = 11,
            Padding = new Microsoft.UI.Xaml.Thickness(10, 3, 10, 3),
            MinHeight = 0,
            Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(90, 8, 10, 14)),
            BorderThickness = new Microsoft.UI.Xaml.Thickness(0),
            Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.White)
        };
    }

    private sealed record StyleBatchIdentityPlan(
        string FallbackModelPath,
        string FallbackModelName,
        string FallbackModelId,
        int MissingUnitCount);

    private sealed partial record ReferenceBatchJob(
        string Id,
        AIVideoStudio.Core.Batch.PhotoBatchUnit Unit,
        int UnitIndex,
        IReadOnlyList<string> References,
        int ChunkIndex,
        bool Replicate,
        int Count);

    internal static TextBlock HintBlock(string text)
    {
        return new TextBlock { Text = text, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, FontSize = 12.5, Opacity = 0.88 };
    }

    internal static TextBlock EyebrowLabel(string text)
    {
        return new TextBlock { Text = text, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, FontSize = 13.5, Margin = new Microsoft.UI.Xaml.Thickness(0, 8, 0, 0) };
    }

    private sealed record BuyerShowBatchWork(
        AIVideoStudio.Core.Batch.PhotoBatchUnit Unit,
        IReadOnlyList<string> Photos,
        IReadOnlyList<string> Targets,
        bool DesignAction,
        bool AutoStyle,
        int SelectionIndex);

    internal static TextBox AuditTextField(string header, string value, int maxLength, bool multiline = false)
    {
        var box = new TextBox { Header = header, Text = value, MaxLength = maxLength, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch };
        if (multiline) { box.AcceptsReturn = true; box.MinHeight = 64; }
        return box;
    }

#if false // second copy: PlainText (below) makes the same block
    internal static TextBlock WorkflowDetail(string value)
    {
        return new TextBlock { Text = value, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap };
    }
#endif

#if false // second copy: WorkflowText (below) makes the same block
    internal static TextBlock WorkflowTitle(string s, int size = 14)
    {
        return new TextBlock { Text = s, FontSize = size, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap };
    }
#endif

    internal static TextBlock WorkflowText(string s, int size = 14)
    {
        return new TextBlock { Text = s, FontSize = size, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap };
    }

    internal static string ResolveCloudBaseUrl()
    {
        // The environment variable overrides the saved setting, which overrides the built-in
        // default.
        return Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL")
            ?? Services.Settings.CloudBaseUrl
            ?? "https://cloud.example:18444/cloud";
    }

    internal static TextBlock PlainText(string text)
    {
        return new TextBlock { Text = text, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap };
    }

    internal static string WorkflowOutputPath(string id, string stage)
    {
        return System.IO.Path.Combine(
            AIVideoStudio.Core.Services.AppPaths.JobsDirectory,
            "workflow-results",
            AIVideoStudio.Core.Services.JobStore.SanitizeFileName(id),
            stage + (stage == "audio" ? ".mp3" : ".mp4"));
    }

    private sealed class LongVideoGenerationSession
    {
        public string Id { get; init; } = "";
        public string Directory { get; init; } = "";
        public string AnalysisDirectory { get; init; } = "";
        public string ReferenceVideoPath { get; init; } = "";
        public List<LongVideoGenerationJob> Jobs { get; } = new();
        public List<LongVideoPlanSegment> Plan { get; } = new();
        public string NarrationAudioPath { get; set; } = "";
        public string NarrationSignature { get; set; } = "";
        public string BgmPath { get; set; } = "";
        /// <summary>
        /// Background music defaults to 0.18 of full volume.
        /// </summary>
        public double BgmVolume { get; set; } = 0.18;
        public DispatcherTimer? Timer { get; set; }
        public DateTimeOffset StartedAt { get; init; } = DateTimeOffset.Now;
        public bool Assembling { get; set; }
        public bool Completed { get; set; }
    }

    private sealed class LongVideoGenerationJob
    {
        public int Index { get; init; }
        public double Start { get; init; }
        public double End { get; init; }
        public string Look { get; init; } = "";
        public string JobId { get; set; } = "";
        public string ClipPath { get; init; } = "";
    }

    private sealed class LongVideoPlanSegment
    {
        public int Index { get; init; }
        public double Start { get; init; }
        public double End { get; init; }
        public double EditStartSeconds { get; set; }
        public double EditEndSeconds { get; set; }
        public string Look { get; init; } = "";
        public string JobId { get; set; } = "";
        public string OutputPath { get; set; } = "";
    }

    /// <summary>
    /// 选取参考视频或参考图片。
    /// </summary>
    internal static async Task<PickedFiles> PickReferenceAssetAsync(bool video)
    {
        var picked = video
            ? await FilePickerHelpers.PickVideoCheckedAsync(App.MainWindowHandle)
            : await FilePickerHelpers.PickImagesCheckedAsync(App.MainWindowHandle, true);

        return picked;
    }

        /// <summary>
        /// 由角色、来源任务、URL 和资产 ID 组成的工作流素材身份。
        /// </summary>
        private static object WorkflowMaterialIdentity(WorkflowMaterial material)
        {
            return new
            {
                role = material.Role,
                sourceJobId = material.SourceJobId ?? "",
                url = material.Url,
                assetId = material.AssetId ?? ""
            };
        }

    private async Task ApplySelectedVideoReferenceAsync(string? value)
    {
        ViewModel.SetVideoPath(value);
        // An empty or whitespace path clears the selection without the timestamp check; a failed
        // check throws with the view model's submit error.
        if (!string.IsNullOrWhiteSpace(value) && !await ViewModel.CheckSelectedVideoTimestampAsync())
            throw new InvalidOperationException("Reference preparation failed: " + ViewModel.SubmitError);
        // Waits 300 ms before refreshing the player after the path changes.
        await Task.Delay(300);
        UpdateVideoReferencePlayer();
    }

    private Windows.Foundation.Rect CaptureTypeRect(FrameworkElement entry)
    {
        // The bounds are in VideoCaptureOptions coordinates, so they can be compared directly with
        // its ActualWidth and ActualHeight.
        return entry.TransformToVisual(VideoCaptureOptions).TransformBounds(
            new Windows.Foundation.Rect(0, 0, entry.ActualWidth, entry.ActualHeight));
    }

    private bool CaptureTypeRectInsideWindow(Windows.Foundation.Rect rect)
    {
        // One pixel of tolerance on each edge absorbs rounding in the transform; zero-size rects
        // count as outside.
        return rect.Width > 0 && rect.Height > 0
            && rect.X >= -1 && rect.Y >= -1
            && rect.Right <= VideoCaptureOptions.ActualWidth + 1 && rect.Bottom <= VideoCaptureOptions.ActualHeight + 1;
    }

#if false // only the white-model dialog's UpdateRunningStatus copy (.ProbeClosures) used it; the built status is the lambda in .WhiteModelDialog.cs
    private static string StepElapsedText(WhiteModelJobState job)
    {
        // Clamped at zero so a StartedAt later than now never shows negative seconds.
        var seconds = Math.Max(0, (int)(DateTimeOffset.Now - job.StartedAt).TotalSeconds);
        return "已用 " + seconds + " 秒";
    }
#endif

    private sealed class VideoAnalysisProgress : StackPanel
    {
        private readonly ProgressBar _bar = new() { Height = 4, HorizontalAlignment = HorizontalAlignment.Stretch };

        public VideoAnalysisProgress(string message = "正在分析视频并生成方案，请稍候…")
        {
            Name = "OriginalVideoAnalysisProgress";
            Spacing = 6; Visibility = Visibility.Collapsed;
            Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(_bar, "视频分析进行中");
            Children.Add(_bar);
        }

        public void Start() { Visibility = Visibility.Visible; _bar.IsIndeterminate = true; }
        public void Stop() { _bar.IsIndeterminate = false; Visibility = Visibility.Collapsed; }
        /// <summary>
        /// Stop runs in finally so the bar is hidden even when the operation throws; the exception
        /// still propagates.
        /// </summary>
        public async Task RunAsync(Func<Task> operation) { Start(); try { await operation(); } finally { Stop(); } }
    }
}
