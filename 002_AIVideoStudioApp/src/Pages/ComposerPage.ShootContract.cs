using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    /// <summary>
    /// The client-shoot contract takes a photo shoot unless library actions are matched (those stay
    /// on the image-action route); the fixed actions of slots 1-3 go along as the poses of shots 1-3.
    /// </summary>
    private bool CanUseNormalShootContract(out IReadOnlyList<PhotoFixedActionSource> fixedActions)
    {
        fixedActions = Array.Empty<PhotoFixedActionSource>();
        if (ViewModel.CaptureLibraryActionMatchCount() > 0) return false;
        var library = PhotoWhiteModelStore.ListLibrary(null);
        fixedActions = ViewModel.CaptureFixedActions()
            .Select((id, slot) => (Shot: slot + 1, Entry: library.FirstOrDefault(entry => entry.Id == id)))
            .Where(action => action.Entry is not null)
            .Select(action => new PhotoFixedActionSource(action.Shot, action.Entry!.Id, action.Entry.Name, action.Entry.Path!, "", false))
            .ToArray();
        return true;
    }
}
