using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The talking-replica settings dialog (TalkingReplicaDialog): the steps its Workflow part calls.
public sealed partial class ComposerPage
{
    private sealed partial class TalkingReplicaDialog
    {
        // Loading connects, prices and lists the voices, then analyses the source video.
        private Task LoadAsync() => RunAsync(LoadCapabilitiesAsync);

        // Runs inside the load's own RunAsync, so it shows the analysis progress without a second lock.
        private Task AnalyzeWithProgressAsync() => analysisProgress.RunAsync(AnalyzeSourceAsync);
    }
}
