using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The offline check of the analysis progress display (ShowAnalysisProgressProbeAsync).
public sealed partial class ComposerPage
{
    private sealed partial class AnalysisProgressCheck
    {
        public string directory = "";
        public VideoAnalysisProgress progress = null!;
        public StackPanel surface = null!;
        public ContentDialog dialog = null!;
        public TaskCompletionSource closed = null!;
        public List<object> checks = null!;

        internal void kxo(ContentDialog sender, ContentDialogClosedEventArgs args) => closed.TrySetResult();

        // The progress display shows only while a run is going on.
        private bool IsProgressShown() => progress.Visibility == Visibility.Visible;
        private bool IsProgressIdle() => progress.Visibility == Visibility.Collapsed;
    }
}
