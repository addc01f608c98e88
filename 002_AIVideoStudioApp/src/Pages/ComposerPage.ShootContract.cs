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
        var actions = new List<PhotoFixedActionSource>();
        var slots = ViewModel.CaptureFixedActions();
        for (var slot = 0; slot < slots.Count; slot++)
            if (PhotoFixedActionCatalog.TryResolve(slots[slot], out var name, out var path))
                actions.Add(new PhotoFixedActionSource(slot + 1, slots[slot], name, path, "", false));
        fixedActions = actions;
        return true;
    }
}
