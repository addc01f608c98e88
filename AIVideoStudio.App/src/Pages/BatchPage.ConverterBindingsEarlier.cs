/*
 * Binds the page's controls to view-model properties in code instead of markup. The constructor
 * runs InitializeComponent and then BindViewModel, which makes one Bind call per control,
 * dependency property and property path. Bind builds a Binding whose source is the page itself and
 * whose path starts with "ViewModel.", so every path resolves through the page's ViewModel
 * property. When a converter key is given, LookupConverter looks for it in the page's resources
 * first and then in the application's resources.
 */
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;

namespace AIVideoStudio.App.Pages;

public sealed partial class BatchPage : Page
{
    /// <summary>
    /// Resource keys that LookupConverter searches for; Bind looks up a converter only when one of
    /// these keys is passed.
    /// </summary>
    private const string BoolToVisibility = "BoolToVisibility";
    private const string StringToVisibility = "StringToVisibility";
    /// <summary>
    /// Passed unchanged as the ConverterParameter; the converter decides what it means, and no
    /// converter is looked up for it by key.
    /// </summary>
    private const string Invert = "Invert";

    // Plan and progress
    private readonly TextBlock planErrorText = new();
    /// <summary>
    /// Each control field is created here and is only a binding target in BindViewModel; its values
    /// come from the view-model properties named there.
    /// </summary>
    private readonly TextBlock previewText = new();
    private readonly TextBlock progressText = new();
    private readonly ProgressBar progressBar = new();
    private readonly TextBlock progressPercentText = new();
    private readonly TextBlock countersText = new();
    private readonly TextBlock summaryText = new();
    private readonly Button startButton = new();
    private readonly Button stopButton = new();

    // Cost
    private readonly TextBlock costCaptionText = new();
    private readonly TextBlock costStatusText = new();
    private readonly TextBlock costPriceLineText = new();
    private readonly TextBlock costBalanceLineText = new();
    private readonly TextBlock costNotesText = new();
    private readonly Button refreshEstimateButton = new();
    private readonly TextBlock costGuardText = new();

    // Pair preview and batch kind
    private readonly StackPanel pairPreviewPanel = new();
    private readonly StackPanel videoBatchPanel = new();
    private readonly StackPanel imageBatchRulesPanel = new();
    private readonly TextBlock imageBatchRulesText = new();
    private readonly ItemsControl pairPreviewList = new();
    private readonly TextBlock pairPreviewSummaryText = new();
    private readonly StackPanel singleImagePanel = new();
    private readonly StackPanel groupPickPanel = new();
    private readonly StackPanel imageDirectoryPanel = new();
    private readonly StackPanel imageBatchPanel = new();
    private readonly StackPanel videoSettingsPanel = new();
    private readonly StackPanel videoSlotsPanel = new();
    private readonly StackPanel imageShotsPerModelPanel = new();
    private readonly TextBlock identityCheckText = new();
    private readonly NumberBox imageShotsPerModelBox = new();
    private readonly TextBlock imageShotsPerModelText = new();

    // Video input
    private readonly StackPanel singleVideoPanel = new();
    private readonly StackPanel videoDirectoryPanel = new();
    private readonly TextBlock videoDirectoryText = new();
    private readonly ItemsControl directoryVideosList = new();
    private readonly TextBlock directoryVideosNoteText = new();
    private readonly Border singleVideoTile = new();
    private readonly AsyncImage singleVideoImage = new();
    private readonly Border singleVideoFrame = new();
    private readonly Border singleVideoPlaceholderIcon = new();
    private readonly Border singleVideoPlaceholderText = new();
    private readonly Border singleVideoBadge = new();
    private readonly Border singleVideoClearButton = new();
    private readonly TextBlock singleVideoNameText = new();
    private readonly ComboBox videoIdentityCombo = new();
    private readonly StackPanel videoLibraryPickPanel = new();
    private readonly CheckBox preserveOutfitCheck = new();
    private readonly TextBlock videoIdentityHintText = new();
    private readonly AsyncImage videoLibraryImage = new();
    private readonly Button videoLibraryButton = new();

    // Image input
    private readonly ComboBox imageIdentityCombo = new();
    private readonly ComboBox randomIdentityGenderCombo = new();
    private readonly StackPanel appearancePickPanel = new();
    private readonly TextBlock appearanceImageText = new();
    private readonly Border appearanceTile = new();
    private readonly AsyncImage appearanceImage = new();
    private readonly Border appearanceFrame = new();
    private readonly Border appearancePlaceholderIcon = new();
    private readonly Border appearancePlaceholderText = new();
    private readonly AsyncImage appearanceLargeImage = new();
    private readonly Border appearanceClearButton = new();
    private readonly TextBlock imageDirectoryText = new();
    private readonly ItemsControl directoryImagesList = new();
    private readonly ItemsControl lookPreviewsList = new();
    private readonly TextBlock directoryImagesNoteText = new();
    private readonly TextBlock imageDirectoryHintText = new();
    private readonly StackPanel styleImagePickPanel = new();

    /// <summary>
    /// InitializeComponent runs first so that any resources declared in the page markup are already
    /// in Resources when LookupConverter searches them during BindViewModel.
    /// </summary>
    public BatchPage()
    {
        this.InitializeComponent();
        BindViewModel();
    }

    /// <summary>
    /// Each call names a view-model property without the "ViewModel." prefix, which Bind adds. For
    /// example, the first call below binds planErrorText.Text to "ViewModel.PlanError" in OneWay
    /// mode with no converter.
    /// </summary>
    private void BindViewModel()
    {
        // Plan and progress
        Bind(planErrorText, TextBlock.TextProperty, "PlanError");
        // Becomes "ViewModel.HasPlanError" with the BoolToVisibility converter and a null
        // parameter.
        Bind(planErrorText, UIElement.VisibilityProperty, "HasPlanError", converterKey: BoolToVisibility);
        Bind(previewText, TextBlock.TextProperty, "PreviewText");
        // Same flag as planErrorText but with Invert as the parameter, so one view-model value
        // drives both the error text and the preview text.
        Bind(previewText, UIElement.VisibilityProperty, "HasPlanError", converterKey: BoolToVisibility, converterParameter: Invert);
        Bind(progressText, TextBlock.TextProperty, "ProgressText");
        Bind(progressBar, RangeBase.ValueProperty, "ProgressValue");
        // The bar and the percent text below share the IsRunning flag, so both follow the same
        // running state.
        Bind(progressBar, UIElement.VisibilityProperty, "IsRunning", converterKey: BoolToVisibility);
        Bind(progressPercentText, TextBlock.TextProperty, "ProgressPercentText");
        Bind(progressPercentText, UIElement.VisibilityProperty, "IsRunning", converterKey: BoolToVisibility);
        Bind(countersText, TextBlock.TextProperty, "CountersText");
        Bind(summaryText, TextBlock.TextProperty, "SummaryText");
        // OneTime reads the command once, when the binding is set, so a command object replaced
        // later on the view model is not picked up by the button.
        Bind(startButton, ButtonBase.CommandProperty, "StartCommand", BindingMode.OneTime);
        Bind(stopButton, ButtonBase.CommandProperty, "StopCommand", BindingMode.OneTime);

        // Cost
        Bind(costCaptionText, TextBlock.TextProperty, "CostCaption");
        Bind(costStatusText, TextBlock.TextProperty, "CostStatusText");
        Bind(costPriceLineText, TextBlock.TextProperty, "CostPriceLine");
        Bind(costBalanceLineText, TextBlock.TextProperty, "CostBalanceLine");
        Bind(costNotesText, TextBlock.TextProperty, "CostNotesText");
        Bind(costNotesText, UIElement.VisibilityProperty, "HasCostNotes", converterKey: BoolToVisibility);
        // OneTime for the same reason as the start and stop commands: the command is read once,
        // when the binding is set.
        Bind(refreshEstimateButton, ButtonBase.CommandProperty, "RefreshEstimateCommand", BindingMode.OneTime);
        Bind(costGuardText, TextBlock.TextProperty, "CostGuardReason");
        Bind(costGuardText, UIElement.VisibilityProperty, "HasCostGuard", converterKey: BoolToVisibility);

        // Pair preview and batch kind
        Bind(pairPreviewPanel, UIElement.VisibilityProperty, "HasPairPreview", converterKey: BoolToVisibility);
        // IsVideoBatch also drives videoSettingsPanel further down, so both panels follow one
        // flag.
        Bind(videoBatchPanel, UIElement.VisibilityProperty, "IsVideoBatch", converterKey: BoolToVisibility);
        Bind(imageBatchRulesPanel, UIElement.VisibilityProperty, "ShowImageBatchRules", converterKey: BoolToVisibility);
        Bind(imageBatchRulesText, TextBlock.TextProperty, "ImageBatchRulesText");
        Bind(pairPreviewList, ItemsControl.ItemsSourceProperty, "PairPreview");
        Bind(pairPreviewSummaryText, TextBlock.TextProperty, "PairPreviewSummary");
        Bind(singleImagePanel, UIElement.VisibilityProperty, "ShowSingleImage", converterKey: BoolToVisibility);
        Bind(groupPickPanel, UIElement.VisibilityProperty, "ShowGroupPick", converterKey: BoolToVisibility);
        Bind(imageDirectoryPanel, UIElement.VisibilityProperty, "ShowImageDirectory", converterKey: BoolToVisibility);
        // IsImageBatch also drives imageDirectoryHintText at the end of this method.
        Bind(imageBatchPanel, UIElement.VisibilityProperty, "IsImageBatch", converterKey: BoolToVisibility);
        Bind(videoSettingsPanel, UIElement.VisibilityProperty, "IsVideoBatch", converterKey: BoolToVisibility);
        Bind(videoSlotsPanel, UIElement.VisibilityProperty, "ShowVideoSlots", converterKey: BoolToVisibility);
        Bind(imageShotsPerModelPanel, UIElement.VisibilityProperty, "ShowImageShotsPerModel", converterKey: BoolToVisibility);
        Bind(identityCheckText, TextBlock.TextProperty, "IdentityCheckText");
        Bind(identityCheckText, UIElement.VisibilityProperty, "ShowIdentityCheck", converterKey: BoolToVisibility);
        // Mode defaults to OneWay, so a number typed into the box is not written back to the view
        // model by this binding.
        Bind(imageShotsPerModelBox, NumberBox.ValueProperty, "ImageShotsPerModelValue");
        Bind(imageShotsPerModelText, TextBlock.TextProperty, "ImageShotsPerModelText");

        // Video input
        Bind(singleVideoPanel, UIElement.VisibilityProperty, "ShowSingleVideo", converterKey: BoolToVisibility);
        Bind(videoDirectoryPanel, UIElement.VisibilityProperty, "ShowVideoDirectory", converterKey: BoolToVisibility);
        Bind(videoDirectoryText, TextBlock.TextProperty, "VideoDirectoryDisplay");
        Bind(directoryVideosList, ItemsControl.ItemsSourceProperty, "DirectoryVideos");
        Bind(directoryVideosList, UIElement.VisibilityProperty, "HasDirectoryVideos", converterKey: BoolToVisibility);
        Bind(directoryVideosNoteText, TextBlock.TextProperty, "DirectoryVideosNote");
        Bind(directoryVideosNoteText, UIElement.VisibilityProperty, "HasDirectoryVideosNote", converterKey: BoolToVisibility);
        // Tag holds the selected video path on the tile itself, and the tooltip on the next line
        // shows the display form.
        Bind(singleVideoTile, FrameworkElement.TagProperty, "SingleVideoPath");
        Bind(singleVideoTile, ToolTipService.ToolTipProperty, "SingleVideoDisplay");
        Bind(singleVideoImage, AsyncImage.PathProperty, "SingleVideoPath");
        // All five bindings from here on key on SingleVideoPath. The placeholder icon and text
        // pass Invert while the frame, badge and clear button do not, so each group gets its own
        // converter result for the same path.
        Bind(singleVideoFrame, UIElement.VisibilityProperty, "SingleVideoPath", converterKey: StringToVisibility);
        Bind(singleVideoPlaceholderIcon, UIElement.VisibilityProperty, "SingleVideoPath", converterKey: StringToVisibility, converterParameter: Invert);
        Bind(singleVideoPlaceholderText, UIElement.VisibilityProperty, "SingleVideoPath", converterKey: StringToVisibility, converterParameter: Invert);
        Bind(singleVideoBadge, UIElement.VisibilityProperty, "SingleVideoPath", converterKey: StringToVisibility);
        Bind(singleVideoClearButton, UIElement.VisibilityProperty, "SingleVideoPath", converterKey: StringToVisibility);
        Bind(singleVideoNameText, TextBlock.TextProperty, "SingleVideoDisplay");
        // The choices list is read once, while the selected index stays OneWay.
        Bind(videoIdentityCombo, ItemsControl.ItemsSourceProperty, "VideoIdentityChoices", BindingMode.OneTime);
        Bind(videoIdentityCombo, Selector.SelectedIndexProperty, "VideoIdentityIndex");
        Bind(videoIdentityCombo, UIElement.VisibilityProperty, "ShowVideoIdentityChoice", converterKey: BoolToVisibility);
        Bind(videoLibraryPickPanel, UIElement.VisibilityProperty, "ShowVideoLibraryPick", converterKey: BoolToVisibility);
        // OneWay by default, so toggling the check box is not written back to the view model by
        // this binding.
        Bind(preserveOutfitCheck, ToggleButton.IsCheckedProperty, "PreserveReferenceOutfit");
        Bind(preserveOutfitCheck, UIElement.VisibilityProperty, "ShowPreserveReferenceOutfit", converterKey: BoolToVisibility);
        Bind(videoIdentityHintText, TextBlock.TextProperty, "VideoIdentityHint");
        Bind(videoLibraryImage, AsyncImage.PathProperty, "VideoLibraryPath");
        Bind(videoLibraryImage, UIElement.VisibilityProperty, "VideoLibraryPath", converterKey: StringToVisibility);
        // The button's content is the name text itself, not a separate element.
        Bind(videoLibraryButton, ContentControl.ContentProperty, "VideoLibraryName");

        // Image input
        Bind(imageIdentityCombo, ItemsControl.ItemsSourceProperty, "ImageIdentityChoices", BindingMode.OneTime);
        Bind(imageIdentityCombo, Selector.SelectedIndexProperty, "ImageIdentityModeIndex");
        Bind(randomIdentityGenderCombo, ItemsControl.ItemsSourceProperty, "ImageRandomIdentityGenderChoices", BindingMode.OneTime);
        Bind(randomIdentityGenderCombo, Selector.SelectedIndexProperty, "ImageRandomIdentityGenderIndex");
        Bind(randomIdentityGenderCombo, UIElement.VisibilityProperty, "ShowRandomIdentityGender", converterKey: BoolToVisibility);
        Bind(appearancePickPanel, UIElement.VisibilityProperty, "ShowImageAppearancePick", converterKey: BoolToVisibility);
        Bind(appearanceImageText, TextBlock.TextProperty, "AppearanceImageDisplay");
        // As with the video tile, Tag carries the image path, and the next six bindings key on
        // that same path.
        Bind(appearanceTile, FrameworkElement.TagProperty, "AppearanceImagePath");
        Bind(appearanceImage, AsyncImage.PathProperty, "AppearanceImagePath");
        Bind(appearanceFrame, UIElement.VisibilityProperty, "AppearanceImagePath", converterKey: StringToVisibility);
        Bind(appearancePlaceholderIcon, UIElement.VisibilityProperty, "AppearanceImagePath", converterKey: StringToVisibility, converterParameter: Invert);
        Bind(appearancePlaceholderText, UIElement.VisibilityProperty, "AppearanceImagePath", converterKey: StringToVisibility, converterParameter: Invert);
        // The large image and the small tile image both load from AppearanceImagePath.
        Bind(appearanceLargeImage, AsyncImage.PathProperty, "AppearanceImagePath");
        Bind(appearanceClearButton, UIElement.VisibilityProperty, "AppearanceImagePath", converterKey: StringToVisibility);
        Bind(imageDirectoryText, TextBlock.TextProperty, "ImageDirectoryDisplay");
        Bind(directoryImagesList, ItemsControl.ItemsSourceProperty, "DirectoryImages");
        // The strip's visibility comes from ShowFlatDirectoryStrip, not from whether
        // DirectoryImages has items.
        Bind(directoryImagesList, UIElement.VisibilityProperty, "ShowFlatDirectoryStrip", converterKey: BoolToVisibility);
        Bind(lookPreviewsList, ItemsControl.ItemsSourceProperty, "LookPreviews");
        Bind(lookPreviewsList, UIElement.VisibilityProperty, "HasLookPreviews", converterKey: BoolToVisibility);
        Bind(directoryImagesNoteText, TextBlock.TextProperty, "DirectoryImagesNote");
        Bind(directoryImagesNoteText, UIElement.VisibilityProperty, "HasDirectoryImagesNote", converterKey: BoolToVisibility);
        Bind(imageDirectoryHintText, TextBlock.TextProperty, "ImageDirectoryHint");
        Bind(imageDirectoryHintText, UIElement.VisibilityProperty, "IsImageBatch", converterKey: BoolToVisibility);
        Bind(styleImagePickPanel, UIElement.VisibilityProperty, "ShowStyleImagePick", converterKey: BoolToVisibility);
    }

    /// <summary>
    /// Builds and attaches one binding. Source is set to the page, so the binding does not depend
    /// on DataContext, and the path always starts with "ViewModel.". Mode defaults to OneWay;
    /// converterParameter is used only when converterKey is not null.
    /// </summary>
    private void Bind(
        DependencyObject target,
        DependencyProperty property,
        string viewModelPath,
        BindingMode mode = BindingMode.OneWay,
        string converterKey = null,
        object converterParameter = null)
    {
        // The path is a plain string, so a misspelled property name is not caught at compile time.
        var binding = new Binding
        {
            Source = this,
            Path = new PropertyPath("ViewModel." + viewModelPath),
            Mode = mode,
        };

        // Without a key, any converterParameter passed in is dropped.
        if (converterKey != null)
        {
            // If the lookup returns null, the binding has no converter and passes the raw
            // view-model value to the property.
            binding.Converter = LookupConverter(converterKey);
            binding.ConverterParameter = converterParameter;
        }

        // Setting a binding replaces any binding already on that target property.
        BindingOperations.SetBinding(target, property, binding);
    }

    /// <summary>
    /// Resolves a converter by resource key. The page's own dictionary is searched first, so a page
    /// resource shadows an application resource with the same key. Returns null when neither
    /// dictionary has the key.
    /// </summary>
    private IValueConverter LookupConverter(string key)
    {
        if (Resources.TryGetValue(key, out var local))
        {
            // If the page entry exists but is not an IValueConverter, this returns null at once,
            // and application resources are never checked for that key.
            return local as IValueConverter;
        }

        // The null-conditional check means a missing current application or resource dictionary
        // yields null instead of an exception.
        if (Application.Current?.Resources != null
            && Application.Current.Resources.TryGetValue(key, out var shared))
        {
            // The same as-cast rule applies here: an application entry that is not a converter
            // gives null.
            return shared as IValueConverter;
        }

        return null;
    }
}
