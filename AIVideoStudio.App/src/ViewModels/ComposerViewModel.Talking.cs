using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

// The inputs a talking (replicated narration) video reads from the composer: the person who speaks,
// the product images, the creative theme and how the replacement is executed.
public partial class ComposerViewModel
{
    /// <summary>The person photos: the picked model's image, when there is one.</summary>
    public IReadOnlyList<string> Persons => AppearanceImage.HasFile ? [AppearanceImage.Path!] : [];

    /// <summary>The product images: the outfit images, then the separate product photos.</summary>
    public IReadOnlyList<string> Images => [.. AllImagePaths, .. ProductImagePaths];

    /// <summary>The creative theme typed in the workflow dialog; empty lets the cloud recommend one.</summary>
    [ObservableProperty] private string _workflowThemeInput = "";

    /// <summary>The image that drives the speaking person of the video.</summary>
    public MediaAssetViewModel Driver => AppearanceImage;

    public bool IsVerticalVideo => Video.Info is { Width: > 0, Height: > 0 } info && info.Height > info.Width;

    /// <summary>The replacement plan is made by hand (priced with its operation fee) rather than by the system.</summary>
    [ObservableProperty] private bool _manualMaterialOptimization;

    /// <summary>The talking replica's confirmed quote, and the configuration it was confirmed for.</summary>
    [ObservableProperty] private WorkflowQuote? _quote;
    [ObservableProperty] private WorkflowTemplateSnapshot? _snapshot;
}
