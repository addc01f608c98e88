using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The long-video workspace's "load last analysis": the newest saved analysis, shown as its row,
// replaces the workspace's project once the user confirms.
public sealed partial class ComposerPage
{
    private async Task LoadLongVideoLastAnalysisAsync()
    {
        var snapshot = LongVideoAnalysisStore.TryRestoreAnalysis(AppPaths.LongVideoAnalysesDirectory(), null);
        if (snapshot is null)
        {
            await ShowLongVideoMessageAsync("载入上次分析", "还没有保存过长视频分析。");
            return;
        }
        var rows = new ListView { SelectionMode = ListViewSelectionMode.None };
        rows.Items.Add(BuildAnalysisRow(snapshot));
        var dialog = new ContentDialog
        {
            Title = "载入上次分析", Content = rows, XamlRoot = XamlRoot, RequestedTheme = ElementTheme.Dark,
            PrimaryButtonText = "载入", CloseButtonText = "取消", DefaultButton = ContentDialogButton.Primary
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
        // The loaded analysis replaces the current one: its running analysis and generation watch stop first.
        OnLongVideoReferenceVideoReplacing(this, EventArgs.Empty);
        LongVideoWorkspaceControl.LoadAnalysisSnapshot(snapshot, snapshot.Project.ReferenceVideoPath ?? "");
        ResumeLongVideoGenerationWatch();
    }
}
