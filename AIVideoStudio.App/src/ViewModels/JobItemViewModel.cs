using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

/// <summary>
/// One job as the history and the studio show it. It reads the record the runner changes in
/// place, so <see cref="Refresh"/> only tells the bindings to read again.
/// </summary>
public sealed partial class JobItemViewModel : ObservableObject
{
    // The properties that follow the record, raised by name: the studio listens for some of them.
    private static readonly string[] Followed =
    [
        nameof(Title), nameof(Status), nameof(StatusDisplay), nameof(StatusTone), nameof(DetailDisplay), nameof(ErrorMessage),
        nameof(IsActive), nameof(IsComplete), nameof(HasOutput), nameof(Progress), nameof(IsIndeterminate), nameof(ImageShotsDone),
        nameof(MissingShotCount), nameof(CanCancelLocally), nameof(CanResumeRemote), nameof(CanRecoverImageShots),
        nameof(CanRecoverClientShoot), nameof(CanContinueShots), nameof(HasKnownImageTaskIds), nameof(HasLookCard)
    ];

    private readonly bool _isAdmin;

    /// <summary><paramref name="isAdmin"/> also shows the pictures a shoot sent that its style keeps private.</summary>
    public JobItemViewModel(JobRecord record, bool isAdmin)
    {
        Record = record;
        _isAdmin = isAdmin;
    }

    public JobRecord Record { get; }
    public string Id => Record.Id;
    public string Title => Record.Title;
    public JobStatus Status => Record.Status;
    public string? ErrorMessage => Record.ErrorMessage;

    /// <summary>What the job is doing now, in the runner's words.</summary>
    public string DetailDisplay => Record.PreparationProgress ?? Record.StatusDetail ?? "";

    public string StatusDisplay => Record.Status switch
    {
        JobStatus.Pending or JobStatus.Queued => "等待执行",
        JobStatus.Preparing or JobStatus.Planning or JobStatus.Analyzing => "准备中",
        JobStatus.Uploading => "上传素材",
        JobStatus.Submitting => "云端排队",
        JobStatus.Checking => "查询中",
        JobStatus.WaitingForApproval => "等待确认",
        JobStatus.Blocked or JobStatus.Paused => "已暂停",
        JobStatus.Completed => "已完成",
        JobStatus.Failed => "失败",
        JobStatus.Cancelled => "已取消",
        JobStatus.Cancelling or JobStatus.Stopping => "正在取消",
        _ => "生成中"
    };

    public JobStatusTone StatusTone => Record.Status switch
    {
        JobStatus.Completed => JobStatusTone.Ok,
        JobStatus.Failed => JobStatusTone.Danger,
        JobStatus.Pending or JobStatus.Cancelled => JobStatusTone.Neutral,
        JobStatus.WaitingForApproval or JobStatus.Blocked or JobStatus.Paused or JobStatus.Cancelling or JobStatus.Stopping => JobStatusTone.Warn,
        _ => JobStatusTone.Busy
    };

    /// <summary>Started and not finished: drafts (Pending) have not started.</summary>
    public bool IsActive => Record.Status is > JobStatus.Pending and < JobStatus.WaitingForApproval or JobStatus.Cancelling or JobStatus.Stopping;

    public bool IsImageTask => Record.TaskKind is JobTaskKind.Image or JobTaskKind.ClientShoot or JobTaskKind.StyleImage or JobTaskKind.Prompt;

    /// <summary>The photos the job makes: a prepared shoot's shots, else its image count.</summary>
    public int ImageShotTarget => Record.ClientShoot is { Shots.Count: > 0 } shoot ? shoot.Shots.Count : Math.Max(1, Record.ImageGenerationCount);

    public int ImageShotsDone => Record.ImageOutputPaths.Distinct(StringComparer.OrdinalIgnoreCase).Count(File.Exists);

    public int MissingShotCount => IsImageTask ? Math.Max(0, ImageShotTarget - ImageShotsDone) : 0;

    public bool HasOutput => ImageShotsDone > 0 || File.Exists(Record.OutputVideoPath) || Record.OotdVideoPaths.Any(File.Exists);

    public bool IsComplete => Record.Status == JobStatus.Completed && MissingShotCount == 0;

    public bool HasLookCard => File.Exists(Record.LookCardPath);

    /// <summary>Photos made out of the target, in percent; nothing is known of a video until it is done.</summary>
    public double Progress => IsComplete ? 100 : IsImageTask ? 100.0 * Math.Min(ImageShotsDone, ImageShotTarget) / ImageShotTarget : 0;

    public bool IsIndeterminate => IsActive && Progress <= 0;

    public bool CanCancelLocally => Record.Status < JobStatus.Completed;

    /// <summary>Some shot was sent to the cloud and has a task there to look up.</summary>
    public bool HasKnownImageTaskIds => Record.ImageShotTaskIds.Count > 0 || !string.IsNullOrWhiteSpace(Record.ImageSubmissionTaskId)
                                        || Record.ClientShoot?.Shots.Any(shot => !string.IsNullOrWhiteSpace(shot.TaskId)) == true;

    /// <summary>A shot holds a billing authorization but was never sent.</summary>
    public bool HasPendingImageAuthorization =>
        Record.ClientShoot?.Shots.Any(shot => !string.IsNullOrWhiteSpace(shot.UsageId) && string.IsNullOrWhiteSpace(shot.TaskId)) == true;

    /// <summary>Looking the job up only waits for tasks the cloud already has: a video's task, or every missing photo's.</summary>
    public bool CanResumeRemote => !IsActive && !IsComplete && (IsImageTask
        ? MissingShotCount > 0 && Record.ImageShotTaskIds.Count >= ImageShotTarget
        : !string.IsNullOrWhiteSpace(Record.RemoteTaskId) && !HasOutput);

    public bool CanRecoverImageShots => IsImageTask && !IsActive && MissingShotCount > 0 && HasKnownImageTaskIds;

    public bool CanRecoverClientShoot => Record.ClientShoot is { Shots.Count: > 0 } && !IsActive && MissingShotCount > 0;

    public bool CanContinueShots => IsImageTask && !IsActive && Record.Status != JobStatus.Pending && MissingShotCount > 0;

    /// <summary>The job's inputs under their labels; a shoot lists the groups it recorded.</summary>
    public IReadOnlyList<JobMaterialGroup> MaterialGroups
    {
        get
        {
            var groups = new List<JobMaterialGroup>();
            if (Record.ClientShoot is { InputGroups.Count: > 0 } shoot)
            {
                foreach (var group in shoot.InputGroups) Add(groups, group.Label, group.Paths);
                // The shots may send pictures a style keeps private; only an admin sees them.
                if (_isAdmin) Add(groups, "发送的参考图", shoot.Shots.SelectMany(shot => shot.ReferencePaths)
                    .Except(shoot.InputGroups.SelectMany(group => group.Paths), StringComparer.OrdinalIgnoreCase));
                return groups;
            }
            Add(groups, "商品图", Record.ProductImagePaths);
            Add(groups, "参考图", [Record.ImagePath, .. Record.ExtraImagePaths]);
            Add(groups, "模特形象", [Record.AppearanceImagePath]);
            Add(groups, "背景", Record.PhotoBackgroundPaths);
            foreach (var subject in Record.Subjects) Add(groups, subject.Label, subject.ImagePaths);
            Add(groups, "参考视频", [Record.VideoPath]);
            return groups;
        }
    }

    /// <summary>Tells the bindings that the record changed.</summary>
    public void Refresh()
    {
        foreach (var name in Followed) OnPropertyChanged(name);
    }

    private static void Add(List<JobMaterialGroup> groups, string label, IEnumerable<string?> paths)
    {
        var tiles = paths.Where(path => !string.IsNullOrWhiteSpace(path)).Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(path => new JobMaterialTile(path!, IsVideo(path!))).ToList();
        if (tiles.Count > 0) groups.Add(new JobMaterialGroup(label, tiles));
    }

    private static bool IsVideo(string path) => Path.GetExtension(path).ToLowerInvariant() is ".mp4" or ".mov" or ".webm" or ".mkv" or ".avi";
}
