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

        /// <summary>A submission whose answer was lost is picked up again through the page's restore, which re-attaches to a pending job.</summary>
        private Task ResumeTrackingAsync() => page.RestorePortrait();

        /// <summary>Opens the six views large: the full original once loaded, else the preview.</summary>
        private async Task OpenPreviewAsync()
        {
            var path = resultPath ?? previewPath;
            if (panelLifetime.IsCancellationRequested || panelSession != Session || path is null || !File.Exists(path)) return;
            await ImageViewer.ShowAsync(page.XamlRoot, path, "六视图");
        }
    }
}
