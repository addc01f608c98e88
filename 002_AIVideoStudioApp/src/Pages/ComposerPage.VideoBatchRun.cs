using Microsoft.UI.Dispatching;

namespace AIVideoStudio.App.Pages;

// State of a running video batch (.ReferencePreview.cs SubmitVideoBatchAsync).
public sealed partial class ComposerPage
{
    /// <summary>The batch's texts and picks are locked while it runs.</summary>
    private bool _batchEditorFrozen;

    private readonly TaskViewLookup _taskViewLookup = new();

    /// <summary>Status-bar lines from the batch's background work are queued onto the page's thread.</summary>
    private DispatcherQueue StatusBar => DispatcherQueue;

    /// <summary>The screen the batch's results are cast to, while one is linked.</summary>
    private ICastSurface? ActiveOtherSurface => Services.TvLinkService.Surface;
}
