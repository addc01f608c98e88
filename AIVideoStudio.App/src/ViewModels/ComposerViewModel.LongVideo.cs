using AIVideoStudio.Core.Models;

namespace AIVideoStudio.App.ViewModels;

// The long video: each segment the page cut and laid out is finished with the composer's video
// settings and queued as its own job.
public partial class ComposerViewModel
{
    /// <summary>
    /// Finishes a segment's job and queues it: the user's own prompt for the segment when there is
    /// one (else the cloud writes it from the segment), the shot inventory it goes with, and the
    /// accessories to take off. <paramref name="ensureCurrent"/> throws when the account changed.
    /// </summary>
    public async Task PrepareLongVideoSegmentRecordAsync(JobRecord record, CancellationToken cancellationToken, Action ensureCurrent,
        string? authoredPrompt, string inventoryJson)
    {
        ensureCurrent();
        if (!string.IsNullOrWhiteSpace(authoredPrompt)) record.AuthoredPrompt = authoredPrompt;
        if (!string.IsNullOrWhiteSpace(inventoryJson)) record.ShotContextJson = inventoryJson;
        record.RemovedVideoAccessories = CaptureVideoAccessoryRemoval().ToList();
        record.RemovedVideoAccessoriesCustom = CaptureVideoAccessoryRemovalCustom().ToList();
        record.ServiceId ??= Settings.ActiveProviderId;
        record.AspectRatioOverride ??= SelectedAspectRatio;
        if (string.IsNullOrWhiteSpace(record.WorkDirectory)) record.WorkDirectory = Services.JobStore.GetWorkDirectory(record.Id);
        await Task.Run(() => Directory.CreateDirectory(record.WorkDirectory), cancellationToken);
        cancellationToken.ThrowIfCancellationRequested();
        ensureCurrent();
        _enqueue(record);
    }
}
