using AIVideoStudio.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

/// <summary>
/// One card of the composer's submission layer: how a submitted job is getting on until the cloud
/// has taken it. A card whose job went through expires a few seconds later; a failed one stays until
/// the user dismisses it.
/// </summary>
public sealed partial class SubmissionFeedbackViewModel(string title) : ObservableObject
{
    private static readonly TimeSpan Linger = TimeSpan.FromSeconds(8);

    public string Title { get; } = title;
    [ObservableProperty] private string _statusTitle = "正在提交";
    [ObservableProperty] private string _message = "";
    [ObservableProperty] private bool _isBusy = true;
    [ObservableProperty] private bool _isFailed;
    /// <summary>When the card leaves the layer; null while the job is still being submitted, or failed.</summary>
    [ObservableProperty] private DateTimeOffset? _expiresAt;

    public void Update(JobRecord record, DateTimeOffset now)
    {
        switch (record.Status)
        {
            case JobStatus.Failed:
                Fail(record.ErrorMessage ?? record.StatusDetail ?? "提交失败。");
                return;
            case JobStatus.Cancelled:
                Finish("已取消", record.StatusDetail ?? "任务已取消。", now);
                return;
            // Running and everything after it means the cloud has the job.
            case >= JobStatus.Running and not JobStatus.Paused:
                Finish("已提交", record.StatusDetail ?? "已加入生成队列。", now);
                return;
            default:
                StatusTitle = "正在提交";
                Message = record.StatusDetail ?? record.PreparationProgress ?? "";
                IsBusy = true;
                return;
        }
    }

    public void Fail(string message)
    {
        StatusTitle = "提交失败";
        Message = message;
        IsBusy = false;
        IsFailed = true;
        ExpiresAt = null;
    }

    private void Finish(string title, string message, DateTimeOffset now)
    {
        StatusTitle = title;
        Message = message;
        IsBusy = false;
        ExpiresAt ??= now + Linger;
    }
}
