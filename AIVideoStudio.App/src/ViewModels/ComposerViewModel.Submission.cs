using System.Collections.ObjectModel;
using AIVideoStudio.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

// The submission state: errors and notices, the batch progress, the submission layer and the
// feedback cards that follow submitted jobs until the cloud has them.
public partial class ComposerViewModel
{
    private static readonly TimeSpan LayerLinger = TimeSpan.FromSeconds(4);
    private readonly Dictionary<string, SubmissionFeedbackViewModel> _feedbackByJob = new(StringComparer.Ordinal);
    private int _progressTotal;
    private DateTimeOffset? _layerExpiresAt;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanRun), nameof(SubmitButtonText))] private bool _isSubmitting;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasSubmitError), nameof(SubmitErrorTitle))] private string? _submitError;
    [ObservableProperty] private string? _submitNotice;
    [ObservableProperty] private string? _submissionStage;

    public bool HasSubmitError => !string.IsNullOrWhiteSpace(SubmitError);
    public string SubmitErrorTitle => IsImageMode ? "拍摄没有提交" : "视频没有提交";

    /// <summary>Whether submissions show feedback cards; pages that have the layer switch it on.</summary>
    public bool EnableSubmissionFeedback { get; set; }

    public ObservableCollection<SubmissionFeedbackViewModel> SubmissionFeedbacks { get; } = [];

    partial void OnIsSubmittingChanged(bool value)
    {
        if (!value) EndSubmissionProgress();
    }

    partial void OnSubmissionStageChanged(string? value)
    {
        if (HasSubmissionLayer && value is { Length: > 0 }) SubmissionLayerMessage = value;
    }

    // ---- Batch progress ----

    [ObservableProperty] private bool _hasSubmissionProgress;
    [ObservableProperty] private double _submissionProgressValue;
    [ObservableProperty] private string _submissionProgressText = "";

    public void BeginSubmissionProgress(int total)
    {
        _progressTotal = Math.Max(0, total);
        HasSubmissionProgress = _progressTotal > 0;
        SetProgress(0);
    }

    public void AdvanceSubmissionProgress(int done) => OnUi(() => SetProgress(done));

    /// <summary>The preparation loop's report after each unit: <paramref name="done"/> of <paramref name="total"/>.</summary>
    public void ReportSubmissionProgress(int done, int total) => OnUi(() =>
    {
        _progressTotal = total;
        SetProgress(done);
    });

    /// <summary>The preparation loop's report that a unit was queued, <paramref name="queued"/> so far.</summary>
    public void ReportSubmissionCompleted(int index, int queued) => OnUi(() => SubmissionStage = $"已入队 {queued} 个任务…");

    private void SetProgress(int done)
    {
        if (_progressTotal <= 0) return;
        done = Math.Clamp(done, 0, _progressTotal);
        SubmissionProgressValue = 100.0 * done / _progressTotal;
        SubmissionProgressText = $"{done} / {_progressTotal}";
    }

    private void EndSubmissionProgress()
    {
        _progressTotal = 0;
        HasSubmissionProgress = false;
        SubmissionProgressValue = 0;
        SubmissionProgressText = "";
    }

    // ---- The submission layer ----

    [ObservableProperty] private bool _hasSubmissionLayer;
    [ObservableProperty] private bool _hasSubmissionLayerProgress;
    [ObservableProperty] private string _submissionLayerTitle = "";
    [ObservableProperty] private string _submissionLayerMessage = "";

    /// <summary>A single shoot starts: the layer covers the page until it is queued or fails.</summary>
    public void BeginClientShootSubmission(string message, int shots)
    {
        IsSubmitting = true;
        SubmitError = "";
        SubmissionStage = message;
        ShowLayer($"正在准备 {shots} 张", message, true, null);
    }

    public void UpdateClientShootStage(string message) => SubmissionStage = message;

    public void CompleteClientShootSubmission(string notice, SubmissionFeedbackViewModel? feedback)
    {
        IsSubmitting = false;
        SubmitNotice = notice;
        SubmissionStage = "";
        if (feedback is { IsBusy: true }) feedback.Message = notice;
        ShowLayer("已提交", notice, false, DateTimeOffset.UtcNow + LayerLinger);
    }

    public void FailClientShootSubmission(string message, SubmissionFeedbackViewModel? feedback)
    {
        IsSubmitting = false;
        SubmissionStage = "";
        SubmitError = message;
        feedback?.Fail(message);
        DismissSubmissionLayer();
    }

    public void DismissSubmissionLayer()
    {
        HasSubmissionLayer = false;
        HasSubmissionLayerProgress = false;
        _layerExpiresAt = null;
    }

    /// <summary>Hides a finished submission's layer once it has been shown long enough.</summary>
    public void ExpireSubmissionLayer(DateTimeOffset now)
    {
        if (_layerExpiresAt is { } expires && now >= expires) DismissSubmissionLayer();
    }

    private void ShowLayer(string title, string message, bool busy, DateTimeOffset? expiresAt)
    {
        SubmissionLayerTitle = title;
        SubmissionLayerMessage = message;
        HasSubmissionLayerProgress = busy;
        HasSubmissionLayer = true;
        _layerExpiresAt = expiresAt;
    }

    // ---- Feedback cards ----

    /// <summary>A new card for a submission titled <paramref name="title"/>; null where the page shows no cards.</summary>
    public SubmissionFeedbackViewModel? BeginClientShootFeedback(string title)
    {
        if (!EnableSubmissionFeedback) return null;
        var feedback = new SubmissionFeedbackViewModel(title);
        SubmissionFeedbacks.Add(feedback);
        return feedback;
    }

    /// <summary>Lets the card follow the job <paramref name="jobId"/> as the queue reports it.</summary>
    public void RegisterClientShootFeedback(string jobId, SubmissionFeedbackViewModel feedback) => _feedbackByJob[jobId] = feedback;

    /// <summary>A job changed in the queue: its card, if it has one, shows how it is getting on.</summary>
    public void TrackJobUpdate(JobRecord job) => OnUi(() =>
    {
        if (!_feedbackByJob.TryGetValue(job.Id, out var feedback)) return;
        feedback.Update(job, DateTimeOffset.UtcNow);
        if (!feedback.IsBusy) _feedbackByJob.Remove(job.Id);
    });

    public void DismissSubmissionFeedback(SubmissionFeedbackViewModel feedback)
    {
        SubmissionFeedbacks.Remove(feedback);
        foreach (var pair in _feedbackByJob.Where(pair => pair.Value == feedback).ToList()) _feedbackByJob.Remove(pair.Key);
    }

    public void RemoveExpiredSubmissionFeedbacks(DateTimeOffset now)
    {
        foreach (var feedback in SubmissionFeedbacks.Where(feedback => feedback.ExpiresAt <= now).ToList())
            DismissSubmissionFeedback(feedback);
    }

    // ---- Jobs the page prepares itself ----

    /// <summary>Shows the card of a job the page is still preparing, before it is queued.</summary>
    public void RegisterClientShootPreparing(JobRecord job) => OnUi(() => _showJob?.Invoke(job));

    /// <summary>Refreshes that card after the page changed the job's state.</summary>
    public void UpdateClientShootPreparing(JobRecord job) => OnUi(() =>
    {
        _showJob?.Invoke(job);
        TrackJobUpdate(job);
    });
}
