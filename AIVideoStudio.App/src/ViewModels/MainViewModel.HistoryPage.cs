using AIVideoStudio.App.Platform;

namespace AIVideoStudio.App.ViewModels;

public sealed partial class MainViewModel
{
    /// <summary>
    /// Looks a look board up without generating it again: a board whose image is on this machine is
    /// matched with (or archived to) the garment's records, at no charge.
    /// </summary>
    public async Task RecoverClientBoardAsync(JobItemViewModel job)
    {
        if (job.Record.ClientBoard is null) return;
        try
        {
            await ClientBoardArchiveRecovery.ResumeAsync(job.Record, CancellationToken.None);
            RefreshClientBoardJob(job.Record);
            StatusBar = $"「{job.Title}」的搭配图已找回并归档。";
        }
        catch (Exception error) when (error is InvalidOperationException or HttpRequestException)
        {
            StatusBar = "搭配图没有找回：" + error.Message;
        }
    }
}
