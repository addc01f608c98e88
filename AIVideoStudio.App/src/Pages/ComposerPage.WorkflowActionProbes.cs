/*
 * Handles the click on a workflow action button on the composer page. Several diagnostic probes,
 * each switched on by an environment variable set to exactly "1", can take over the click. They
 * are checked in a fixed order, and the first match runs and returns. When none is set, the click
 * opens either the voice list or the normal video workflow. Most probe branches catch and log
 * their exceptions rather than letting them escape.
 */
using Microsoft.UI;
using UiWindow = Microsoft.UI.Xaml.Window;
using Windows.Storage;
using Windows.Storage.Pickers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using AIVideoStudio.App.Controls;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// Probe precedence follows the order of the checks. For example, with both the replica and
    /// analysis variables set to "1", only the replica probe runs. A value such as "true" does not
    /// count as set.
    /// </summary>
    private async void Block2Action_Click(object sender, RoutedEventArgs e)
    {
        if (Environment.GetEnvironmentVariable("AIVIDEO_TALKING_REPLICA_PROBE") == "1")
        {
            try
            {
                // Video mode and presentation index 0 are set before generation, so the replica
                // always starts from that state.
                ViewModel.IsImageMode = false;
                ViewModel.VideoPresentationIndex = 0;
                await GenerateTalkingReplica();
            }
            catch (Exception exception)
            {
                // The exception is logged and not rethrown, because the caller of an async void
                // handler cannot await it.
                Services.Logger.Write("复刻讲解探针失败：" + exception);
            }
            return;
        }
        if (Environment.GetEnvironmentVariable("AIVIDEO_ANALYSIS_PROGRESS_PROBE") == "1")
        {
            // This branch has no try/catch, unlike the other probes.
            await ShowAnalysisProgressProbeAsync();
            return;
        }
        if (Environment.GetEnvironmentVariable("AIVIDEO_ORIGINAL_THEME_EDITOR_PROBE") == "1")
        {
            try { await ShowVideoSceneOptionsAsync("extend"); }
            catch (Exception exception) { Services.Logger.Write("原创主题编辑探针失败：" + exception); }
            return;
        }
        if (Environment.GetEnvironmentVariable("AIVIDEO_TALKING_EDITOR_PROBE") == "1")
        {
            try
            {
                // The entry probe wins over the shared-dialog and default editor branches. It then
                // opens the talking workflow from its button.
                if (Environment.GetEnvironmentVariable("AIVIDEO_TALKING_ENTRY_PROBE") == "1")
                {
                    await RunTalkingEntryProbeAsync();
                    OnTalkingWorkflow(TalkingWorkflowButton, new RoutedEventArgs());
                }
                else if (Environment.GetEnvironmentVariable("AIVIDEO_TALKING_EDITOR_PROBE_SHARED") == "1")
                {
                    // The window is resized only when both values parse. For example, a width of
                    // 1280 with a height of "abc" skips the resize and the 150 ms wait.
                    if (int.TryParse(Environment.GetEnvironmentVariable("AIVIDEO_TALKING_EDITOR_PROBE_WIDTH"), out var width)
                        && int.TryParse(Environment.GetEnvironmentVariable("AIVIDEO_TALKING_EDITOR_PROBE_HEIGHT"), out var height))
                    {
                        App.Window.AppWindow.Resize(new Windows.Graphics.SizeInt32(width, height));
                        await Task.Delay(150);
                    }
                    var shared = new ContentDialog
                    {
                        Title = "原创内容设置",
                        XamlRoot = XamlRoot,
                        CloseButtonText = "关闭",
                        RequestedTheme = ElementTheme.Dark,
                        Content = new TextBlock { Text = "共享原创窗口" }
                    };
                    // This raises the dialog's maximum width to 1000 through the resource
                    // override.
                    shared.Resources["ContentDialogMaxWidth"] = 1000d;
                    shared.Opened += (_, _) => DetailProductionPage.WindowHelpers.HideMatchingOwnerWindowIfNoPopups(
                        shared.XamlRoot, nameof(ComposerPage));
                    await shared.ShowAsync();
                }
                else
                    await ShowVideoSceneOptionsAsync("remake");
            }
            catch (Exception exception) { Services.Logger.Write("口播界面探针失败：" + exception); }
            return;
        }
        // This is the fallback when no probe variable above is "1".
        if (Environment.GetEnvironmentVariable("AIVIDEO_OWN_VOICE_PROBE") == "1")
            OnMyVoices(this, new RoutedEventArgs());
        else OnVideoWorkflow(this, new RoutedEventArgs());
    }
}
