using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>Reads a V2 shoot's settings off the photo page's view model.</summary>
public static class StyleShootV2UiAdapter
{
    public static StyleShootV2UiInput From(ComposerViewModel viewModel, StyleShootV2BackgroundSource backgroundSource, string targetRole)
    {
        var count = viewModel.ImageGenerationCount;
        return new StyleShootV2UiInput(
            count,
            viewModel.BuildFramingPlan(count),
            viewModel.ImageAspectRatioValue,
            viewModel.ImageResolutionValue,
            viewModel.PhotoLineSetFor(PhotoCaptureMode.ModelWorn),
            // Identity mode 3 is the random model, which has no identity picture.
            viewModel.ImageIdentityModeIndex == 3,
            viewModel.ImageReplicatePose,
            viewModel.SelectedImageCaptureLook,
            backgroundSource,
            targetRole);
    }
}
