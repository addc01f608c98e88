using AIVideoStudio.Core.Batch;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// One unit of a photo or video batch as the composer lists it: whether it is picked, whether its
/// jobs were queued, the reference video it is shot after, and why it failed when it did.
/// </summary>
public sealed partial class PhotoBatchSelection(PhotoBatchUnit unit) : ObservableObject
{
    public PhotoBatchUnit Unit { get; } = unit;
    public string Name => Unit.Name;
    public string? ThumbnailPath => Unit.Paths.FirstOrDefault();

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanSelect), nameof(Detail))] private bool _submitted;
    [ObservableProperty] private bool _isSelected = true;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Detail))] private string? _error;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Detail))] private string? _referenceVideoPath;
    /// <summary>A video batch shoots each unit after a reference video unless it is self-directed.</summary>
    [ObservableProperty] private bool _videoReferenceRequired;
    [ObservableProperty] private bool _isReferencePreviewPlaying;

    /// <summary>A queued unit cannot be picked again until the batch is restarted.</summary>
    public bool CanSelect => !Submitted;

    public string Detail => Error is { Length: > 0 } error ? "失败：" + error
        : Submitted ? "已提交"
        : ReferenceVideoPath is { Length: > 0 } video ? $"{Unit.Paths.Count} 张 · {Path.GetFileName(video)}"
        : $"{Unit.Paths.Count} 张";

    public void SetError(string message)
    {
        Error = message;
        Submitted = false;
    }

    public void MarkSubmitted()
    {
        Error = null;
        Submitted = true;
        IsSelected = false;
    }

    /// <summary>Clears an earlier run's outcome so the unit can be sent again; true when there was one.</summary>
    public bool ResetForResubmission()
    {
        var had = Submitted || Error is not null;
        Submitted = false;
        Error = null;
        return had;
    }

    public void SetReferencePreviewPlaying(bool playing) => IsReferencePreviewPlaying = playing;
}
