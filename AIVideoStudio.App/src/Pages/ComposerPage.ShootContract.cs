using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    /// <summary>
    /// The client-shoot contract takes a photo shoot unless library actions are matched (those stay
    /// on the image-action route); the fixed actions of slots 1-3, or a buyer-show set's photos, go
    /// along as the poses of the first shots.
    /// </summary>
    private bool CanUseNormalShootContract(out IReadOnlyList<PhotoFixedActionSource> fixedActions)
    {
        fixedActions = Array.Empty<PhotoFixedActionSource>();
        if (ViewModel.CaptureLibraryActionMatchCount() > 0) return false;
        // A buyer-show set keeps the pose of each of its photos for one shot, as a batch's set does.
        if (ViewModel.PendingBuyerShow is not null)
        {
            fixedActions = ViewModel.CaptureBuyerShowFixedActions();
            return true;
        }
        // Otherwise the contract is planned from the photography references; without one the photo goes the normal way.
        if (!ViewModel.StyleReferenceImagePaths.Any(File.Exists)) return false;
        var actions = new List<PhotoFixedActionSource>();
        var slots = ViewModel.CaptureFixedActions();
        for (var slot = 0; slot < slots.Count; slot++)
            if (PhotoFixedActionCatalog.TryResolve(slots[slot], out var name, out var path))
                actions.Add(new PhotoFixedActionSource(slot + 1, slots[slot], name, path, "", false));
        fixedActions = actions;
        return true;
    }
}
