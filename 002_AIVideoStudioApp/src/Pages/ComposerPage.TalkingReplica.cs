using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The talking-replica settings dialog (zy): the steps its Workflow part calls.
public sealed partial class ComposerPage
{
    private sealed partial class zy
    {
        // Loading connects, prices and lists the voices, then analyses the source video.
        private Task kod() => RunAsync(koi);

        // Runs inside the load's own RunAsync, so it shows the analysis progress without a second lock.
        private Task knz() => analysisProgress.RunAsync(kns);
    }
}
