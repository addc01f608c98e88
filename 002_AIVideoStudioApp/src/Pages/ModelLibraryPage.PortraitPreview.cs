using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class ModelLibraryPage
{
    // The six-view-and-avatar version of the portrait panel: its fields name the page page, its body sir.
    private sealed partial class bez
    {
        private ModelLibraryPage sir => page;

        private void sis() => UpdateProgress();

        /// <summary>A submission whose answer was lost is picked up again when the cloud still has it pending.</summary>
        private async Task ResumeTrackingAsync()
        {
            if (page._portraitLifetime.IsCancellationRequested || panelSession != Session) return;
            try
            {
                var job = await client.ReadAsync(page._portraitLifetime.Token);
                if (job?.IsPending != true || panelSession != Session) return;
                page.ShowPortraitState(job);
                if (page._portraitTracking == null || page._portraitTracking.IsCompleted)
                    page._portraitTracking = page.TrackPortrait(client, panelSession, page._portraitLifetime.Token);
            }
            catch (Exception ex) { Services.Logger.Write("模特制作提交记录恢复：" + ex.Message); }
        }

        /// <summary>Opens the six views large: the full original once loaded, else the preview.</summary>
        private async Task OpenPreviewAsync()
        {
            var path = resultPath ?? previewPath;
            if (panelLifetime.IsCancellationRequested || panelSession != Session || path is null || !File.Exists(path)) return;
            await ImageViewer.ShowAsync(page.XamlRoot, path, "六视图");
        }
    }
}
