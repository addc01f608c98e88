/*
 * Wires the composer page's controls to data in code, right after the XAML loads. Every binding
 * uses the page itself as its source, so each path starts at a page property (`ViewModel` or
 * `LiveVideo`) and walks down from there. `Bind` builds each binding with a default one-way mode
 * and looks up a converter only when a key is given. `FindConverter` searches the page's own
 * resources first and then the application's resources. Many controls come in a regular and a
 * compact pair bound to the same path, so both layouts show the same state.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    public ComposerPage()
    {
        InitializeComponent();
        // This call must come after `InitializeComponent`, because that call assigns the named
        // control fields and loads the page `Resources`; earlier, every target passed to `Bind`
        // would still be null and no local converter could be found.
        ApplyComposerBindings();
    }

    /// <summary>Binds the composer's controls to the view model and the live-video state.</summary>
    private void ApplyComposerBindings()
    {
        // With `OneTime`, the items source is read once when the binding is set. Swapping
        // `PhotoBatchItems` for a new collection object later is not picked up, so only changes
        // inside the same collection reach the grid.
        Bind(PhotoBatchGrid, ItemsControl.ItemsSourceProperty, "ViewModel.PhotoBatchItems", mode: BindingMode.OneTime);
        Bind(PhotoBatchCompactGrid, ItemsControl.ItemsSourceProperty, "ViewModel.PhotoBatchItems", mode: BindingMode.OneTime);

        // Both summary texts share one path, so one property change on the view model updates the
        // regular and compact layouts together.
        Bind(PhotoBatchSummaryText, TextBlock.TextProperty, "ViewModel.PhotoBatchSummary");
        Bind(PhotoBatchCompactSummaryText, TextBlock.TextProperty, "ViewModel.PhotoBatchSummary");

        Bind(RestartPhotoBatchButton, Control.IsEnabledProperty, "ViewModel.CanRestartPhotoBatch");
        Bind(RestartPhotoBatchCompactButton, Control.IsEnabledProperty, "ViewModel.CanRestartPhotoBatch");

        Bind(ReferenceBatchGrid, ItemsControl.ItemsSourceProperty, "ViewModel.ReferenceBatchItems");
        Bind(StyleReferenceList, ItemsControl.ItemsSourceProperty, "ViewModel.StyleReferenceTiles");
        // The string "Invert" becomes the `ConverterParameter`; what it does is up to the
        // converter registered as "BoolToVisibility". Without a converter key, `Bind` drops the
        // parameter.
        Bind(StyleReferenceEmptyText, UIElement.VisibilityProperty, "ViewModel.HasStyleReferenceImages", "BoolToVisibility", "Invert");

        Bind(AddPhotoStyleButton, Control.IsEnabledProperty, "ViewModel.HasPhotoStyleReference", "InverseBool");
        Bind(ClearPhotoStyleButton, UIElement.VisibilityProperty, "ViewModel.HasPhotoStyleReference", "BoolToVisibility");
        Bind(PhotoStyleBadge, UIElement.VisibilityProperty, "ViewModel.HasPhotoStyleReference", "BoolToVisibility");

        Bind(BuyerShowPhotoBatchPanel, UIElement.VisibilityProperty, "ViewModel.HasBuyerShowPhotoBatch", "BoolToVisibility");
        Bind(PhotoStyleNameText, TextBlock.TextProperty, "ViewModel.PhotoStyleName");
        Bind(BuyerShowPreviewList, ItemsControl.ItemsSourceProperty, "ViewModel.BuyerShowPhotoBatchPreviewItems");
        Bind(BuyerShowSummaryText, TextBlock.TextProperty, "ViewModel.BuyerShowPhotoBatchSummary");
        Bind(BuyerShowStyleLabelText, TextBlock.TextProperty, "ViewModel.BuyerShowPhotoBatchStyleLabel");

        // The combo's items are fixed after the first read, while `SelectedIndex` stays live. The
        // index therefore always counts into that first list of choices.
        Bind(AccessorySourceCombo, ItemsControl.ItemsSourceProperty, "ViewModel.ImageAccessorySourceChoices", mode: BindingMode.OneTime);
        // The mode is the default one-way, so a pick made in the combo is not written back to
        // `ImageAccessorySourceIndex` through this binding.
        Bind(AccessorySourceCombo, Selector.SelectedIndexProperty, "ViewModel.ImageAccessorySourceIndex");
        Bind(AccessorySourceCombo, ToolTipService.ToolTipProperty, "ViewModel.AccessorySourceLabel");
        Bind(AccessorySourceCombo, UIElement.VisibilityProperty, "ViewModel.ImageReplicatePose", "BoolToVisibility");
        // Both radios follow one flag, one directly and one through "InverseBool". Because the
        // bindings are one-way, clicking a radio does not set `ImageReplicatePose` through them.
        Bind(ReplicatePoseRadio, ToggleButton.IsCheckedProperty, "ViewModel.ImageReplicatePose");
        Bind(FreePoseRadio, ToggleButton.IsCheckedProperty, "ViewModel.ImageReplicatePose", "InverseBool");

        Bind(PhotoReferenceHeadingText, TextBlock.TextProperty, "ViewModel.PhotoReferenceHeading");
        Bind(PhotoReferenceHelpText, TextBlock.TextProperty, "ViewModel.PhotoReferenceHelp");

        // The gallery and the reference panel read the same flag, one through "Invert", so the
        // converter's output for a given value decides which of the two shows.
        Bind(ProductPhotoBatchGallery, UIElement.VisibilityProperty, "ViewModel.ShowProductPhotoBatchGallery", "BoolToVisibility");
        Bind(PhotoReferencePanel, UIElement.VisibilityProperty, "ViewModel.ShowProductPhotoBatchGallery", "BoolToVisibility", "Invert");

        // Turning off hit testing while submitting keeps pointer input away from the gallery, yet
        // it stays visible.
        Bind(ProductPhotoBatchGallery, UIElement.IsHitTestVisibleProperty, "ViewModel.IsSubmitting", "InverseBool");
        Bind(CancelSubmissionButton, UIElement.VisibilityProperty, "ViewModel.IsSubmitting", "BoolToVisibility");
        Bind(SubmitButton, Control.IsEnabledProperty, "ViewModel.IsSubmitting", "InverseBool");

        // In a nested path like `Image.Errors`, each step must raise change notification for
        // updates to arrive. If `Image` is replaced without a notification, these texts keep
        // showing the old object's errors.
        Bind(ImageErrorsText, TextBlock.TextProperty, "ViewModel.Image.Errors");
        Bind(ProductImageErrorsText, TextBlock.TextProperty, "ViewModel.Image.Errors");
        Bind(ImageErrorsText, UIElement.VisibilityProperty, "ViewModel.Image.HasErrors", "BoolToVisibility");
        Bind(ProductImageErrorsText, UIElement.VisibilityProperty, "ViewModel.Image.HasErrors", "BoolToVisibility");

        Bind(CatalogProgressPanel, UIElement.VisibilityProperty, "ViewModel.HasPhotoBatchCatalogProgress", "BoolToVisibility");
        Bind(CatalogProgressCompactPanel, UIElement.VisibilityProperty, "ViewModel.HasPhotoBatchCatalogProgress", "BoolToVisibility");

        Bind(ExtraImagesList, ItemsControl.ItemsSourceProperty, "ViewModel.ExtraImages", mode: BindingMode.OneTime);
        Bind(ProductExtraImagesList, ItemsControl.ItemsSourceProperty, "ViewModel.ExtraImages", mode: BindingMode.OneTime);
        Bind(ExtraImagesList, UIElement.VisibilityProperty, "ViewModel.AllExtraImagesReady", "BoolToVisibility", "Invert");
        Bind(ProductExtraImagesList, UIElement.VisibilityProperty, "ViewModel.AllExtraImagesReady", "BoolToVisibility", "Invert");

        // The value and indeterminate flag are separate bindings, so a bar can be indeterminate
        // while still holding a stale value.
        Bind(CatalogProgressBar, RangeBase.ValueProperty, "ViewModel.PhotoBatchCatalogProgressValue");
        Bind(CatalogProgressCompactBar, RangeBase.ValueProperty, "ViewModel.PhotoBatchCatalogProgressValue");
        Bind(CatalogProgressBar, ProgressBar.IsIndeterminateProperty, "ViewModel.PhotoBatchCatalogProgressIndeterminate");
        Bind(CatalogProgressCompactBar, ProgressBar.IsIndeterminateProperty, "ViewModel.PhotoBatchCatalogProgressIndeterminate");
        Bind(CatalogProgressText, TextBlock.TextProperty, "ViewModel.PhotoBatchCatalogProgressText");
        Bind(CatalogProgressCompactText, TextBlock.TextProperty, "ViewModel.PhotoBatchCatalogProgressText");
        Bind(CatalogStageText, TextBlock.TextProperty, "ViewModel.PhotoBatchCatalogStage");
        Bind(CatalogStageCompactText, TextBlock.TextProperty, "ViewModel.PhotoBatchCatalogStage");

        Bind(SubmissionStageText, TextBlock.TextProperty, "ViewModel.SubmissionStage");

        Bind(ProductImagesList, ItemsControl.ItemsSourceProperty, "ViewModel.ProductImages", mode: BindingMode.OneTime);
        Bind(ProductImagesCompactList, ItemsControl.ItemsSourceProperty, "ViewModel.ProductImages", mode: BindingMode.OneTime);

        Bind(PhotoTextCompanionsText, TextBlock.TextProperty, "ViewModel.PhotoTextCompanionsSummary");
        Bind(ImageTilesList, ItemsControl.ItemsSourceProperty, "ViewModel.ImageTiles");

        Bind(VideoSourcePlaceholderText, UIElement.VisibilityProperty, "ViewModel.HasVideoSourcePreview", "BoolToVisibility", "Invert");
        Bind(PickVideoSourceButton, UIElement.VisibilityProperty, "ViewModel.HasVideoSourcePreview", "BoolToVisibility", "Invert");
        Bind(ReplaceVideoSourceButton, UIElement.VisibilityProperty, "ViewModel.HasVideoSourcePreview", "BoolToVisibility");

        Bind(PhotoInputHelpText, TextBlock.TextProperty, "ViewModel.PhotoInputHelp");
        Bind(PhotoInputHelpCompactText, TextBlock.TextProperty, "ViewModel.PhotoInputHelp");

        Bind(ProductPhotoRadio, ToggleButton.IsCheckedProperty, "ViewModel.IsProductPhoto");

        Bind(StandardVideoWorkspace, UIElement.VisibilityProperty, "ViewModel.ShowStandardVideoWorkspace", "BoolToVisibility");
        Bind(StandardVideoSidebar, UIElement.VisibilityProperty, "ViewModel.ShowStandardVideoWorkspace", "BoolToVisibility");

        Bind(LongVideoWorkspacePanel, UIElement.VisibilityProperty, "ViewModel.IsLongVideoWorkspace", "BoolToVisibility");
        Bind(LongVideoRadio, ToggleButton.IsCheckedProperty, "ViewModel.IsLongVideoWorkspace");

        Bind(StandardVideoStepHeader, UIElement.VisibilityProperty, "ViewModel.ShowStandardVideoStep", "BoolToVisibility");
        Bind(StandardVideoStepBody, UIElement.VisibilityProperty, "ViewModel.ShowStandardVideoStep", "BoolToVisibility");
        Bind(StandardVideoStepFooter, UIElement.VisibilityProperty, "ViewModel.ShowStandardVideoStep", "BoolToVisibility");
        Bind(StandardVideoStepActions, UIElement.VisibilityProperty, "ViewModel.ShowStandardVideoStep", "BoolToVisibility");

        Bind(ProductVideoPanel, UIElement.VisibilityProperty, "ViewModel.IsProductVideo", "BoolToVisibility");
        Bind(ProductVideoOptions, UIElement.VisibilityProperty, "ViewModel.IsProductVideo", "BoolToVisibility");
        Bind(ProductVideoSettings, UIElement.VisibilityProperty, "ViewModel.IsProductVideo", "BoolToVisibility");
        Bind(ProductVideoActions, UIElement.VisibilityProperty, "ViewModel.IsProductVideo", "BoolToVisibility");
        Bind(ProductVideoImages, UIElement.VisibilityProperty, "ViewModel.IsProductVideo", "BoolToVisibility");

        Bind(LiveVideoPanel, UIElement.VisibilityProperty, "ViewModel.IsLiveVideo", "BoolToVisibility");
        Bind(LiveVideoActions, UIElement.VisibilityProperty, "ViewModel.IsLiveVideo", "BoolToVisibility");

        Bind(AnalysisStatusText, TextBlock.TextProperty, "ViewModel.AnalysisStatus");
        Bind(AnalysisStatusText, UIElement.VisibilityProperty, "ViewModel.IsAnalyzing", "BoolToVisibility");

        // These paths start at the page's `LiveVideo` property rather than `ViewModel`, so the
        // live-video controls follow that object's notifications.
        Bind(LiveVideoGenerateButton, Control.IsEnabledProperty, "LiveVideo.HasReferences");
        Bind(LiveVideoReferencesGrid, UIElement.VisibilityProperty, "LiveVideo.HasReferences", "BoolToVisibility");
        Bind(LiveVideoEmptyPanel, UIElement.VisibilityProperty, "LiveVideo.HasReferences", "BoolToVisibility", "Invert");

        Bind(LiveVideoPriceText, TextBlock.TextProperty, "LiveVideo.PriceText");
        // One property feeds both the price text and its visibility, the latter through the
        // "StringToVisibility" converter.
        Bind(LiveVideoPriceText, UIElement.VisibilityProperty, "LiveVideo.PriceText", "StringToVisibility");
    }

    /// <summary>
    /// Setting `Source` to the page makes every path resolve against the page's own properties, and
    /// the `DataContext` plays no part. `converterParameter` is used only when `converterKey` is
    /// given, and `mode` defaults to `OneWay`.
    /// </summary>
    private void Bind(DependencyObject target, DependencyProperty property, string path, string converterKey = null, object converterParameter = null, BindingMode mode = BindingMode.OneWay)
    {
        var binding = new Binding
        {
            Source = this,
            Path = new PropertyPath(path),
            Mode = mode,
        };
        if (converterKey is not null)
        {
            // `FindConverter` can return null, and then the binding runs with no converter,
            // passing the raw value to the target.
            binding.Converter = FindConverter(converterKey);
            binding.ConverterParameter = converterParameter;
        }
        // Setting a new binding on the same target and property replaces the earlier one, so the
        // order of `Bind` calls matters if a pair ever repeats.
        BindingOperations.SetBinding(target, property, binding);
    }

    private IValueConverter FindConverter(string key)
    {
        // A converter in the page's resources wins over an application resource with the same key.
        if (Resources.TryGetValue(key, out var local))
        {
            // A key found locally that is not an `IValueConverter` gives null here, with no
            // fallback to the application resources.
            return local as IValueConverter;
        }
        // Only reached when the page has no entry for the key. The `as` cast gives null when the
        // application resource is not a converter.
        return Application.Current.Resources[key] as IValueConverter;
    }
}
