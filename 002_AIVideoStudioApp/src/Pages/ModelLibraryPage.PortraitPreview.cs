namespace AIVideoStudio.App.Pages;

public sealed partial class ModelLibraryPage
{
    // The six-view-and-avatar version of the portrait panel: its fields name the page page, its body sir.
    private sealed partial class bez
    {
        private ModelLibraryPage sir => page;

        private void sis() => UpdateProgress();
    }
}
