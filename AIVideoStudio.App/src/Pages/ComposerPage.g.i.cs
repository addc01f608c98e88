#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of ComposerPage that the XAML compiler generates from ComposerPage.xaml: the named
// elements (typed as the checked-in Connect in ComposerPage.Connect.cs casts them) and
// InitializeComponent, which loads the markup and hands each element to that Connect, which fills
// the field and hooks the handlers. Elements that only carry a handler are named ElementN after
// their connection id. The elements of the lists' item templates are handed to Connect (and to
// their template's x:Bind part, GetBindingConnector) as each item is realized.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Pages
{
    partial class ComposerPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ComposerRoot;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid VideoWorkspace;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ImageWorkspace;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer ImageBodyViewport;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ImageSettingsLayout;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ImageSettingsFields;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ImageFooterActions;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel ImageFooterCost;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ImageFooterSubmit;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox ImageSettingsTitle;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.NumberBox ImageSettingsCount;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox ImageSettingsResolution;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox ImageSettingsPhotoLineSet;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ImageSettingsSecondary;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel ImageSettingsAspect;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ImageColumns;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer ImageLeftScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer ImagePhotographyScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer ImageIdentityScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border ImageIdentityCard;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid IdentityPreviewFrame;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border PhotoReferenceBorder;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid PhotoPoseControls;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ImagePhotographyCard;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PhotoFixedAction3Empty;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PhotoFixedAction2Empty;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PhotoFixedAction1Empty;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid PhotoReferenceGallery;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid BuyerShowBatchGallery;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Image PhotoReferencePreview;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PhotoReferenceRemove;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PhotoReferenceAddButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.CheckBox UseStyleMakeupCheck;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock PhotoStylePickText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox PhotoAccessorySourceChoice;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ImageLeftColumn;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer ImageClothingScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border PhotoClothingBorder;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ImageClothingCard;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid PhotoBatchGallery;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid PhotoClothingGallery;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ImageDetailCard;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PhotoTextCompanionButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PhotoAccessoryCenterButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Image PhotoClothingPreview;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PhotoClothingRemove;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PhotoDetailsButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PhotoClothingAddButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RadioButton PhotoPersonChoice;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RadioButton PhotoProductChoice;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::AIVideoStudio.App.Controls.LongVideoWorkspace LongVideoWorkspaceControl;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid VideoSettingsLayout;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid VideoSettingsFields;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid VideoFooterActions;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ProductVideoSettings;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid LiveVideoSettings;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel VideoOriginalBadge;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel VideoFooterCost;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button VideoFooterSubmit;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox VideoSettingsTitle;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox VideoSettingsQuality;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel VideoSettingsDuration;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel VideoSettingsEdition;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel VideoSettingsReshoot;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel VideoSettingsAspect;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.CheckBox VideoReshootChoice;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox VideoEditionChoice;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox OriginalDurationChoice;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border ProductVideoRail;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer VideoBodyViewport;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid VideoColumns;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer VideoLeftScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer VideoPhotographyScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid VideoIdentityHost;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer VideoIdentityScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button MyVoicesButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border AppearanceCard;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock VideoIdentityHeading;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid VideoIdentityPreviewFrame;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock VideoIdentityNote;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border VideoCard;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid LiveReferencePanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid LiveReferenceGallery;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.MediaPlayerElement ProductVideoPlayer;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid VideoCaptureOptions;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock VideoReferenceErrors;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.MediaPlayerElement VideoReferencePlayer;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border VideoReferenceFallback;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Image VideoReferenceFallbackPoster;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock VideoReferenceFallbackText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button VideoReferenceAddButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button AccessoryRemovalButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock VideoReferenceActionText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RadioButton ReferenceEditModeChoice;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button TalkingWorkflowButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button OriginalWorkflowButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RadioButton SelfDirectedModeChoice;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel VideoSceneEditSummary;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock VideoReferenceNote;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid VideoLeftColumn;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer VideoClothingScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border VideoClothingBorder;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid VideoSourceGallery;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button VideoAccessoryCenterButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ProductCard;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock VideoDetailsHint;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border ProductVideoImagesDrop;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border ProductVideoMaterialsDrop;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox ProductVideoThemeBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button VideoDetailsButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button VideoSourceAddButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock VideoSourcesSubtitle;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ProductVideoRailLayout;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ListView ProductVideoRailList;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ProductVideoRailTitle;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ProductVideoRailToggle;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.CheckBox _noInventedAccessories;
        private bool _contentLoaded;
        private IComposerPage_Bindings Bindings;

        /// <summary>
        /// InitializeComponent()
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///src/Pages/ComposerPage.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);

            Connect(1, this);
            Connect(7, ((global::Microsoft.UI.Xaml.Controls.MenuFlyout)Resources["PhotoReferenceSourceMenu"]).Items[0]);
            Connect(8, ((global::Microsoft.UI.Xaml.Controls.MenuFlyout)Resources["PhotoReferenceSourceMenu"]).Items[1]);
            Connect(9, FindName("ComposerRoot"));
            Connect(10, FindName("VideoWorkspace"));
            Connect(11, FindName("ImageWorkspace"));
            Connect(18, FindName("Element18"));
            Connect(19, FindName("Element19"));
            Connect(20, FindName("ImageBodyViewport"));
            Connect(21, FindName("ImageSettingsLayout"));
            Connect(22, FindName("ImageSettingsFields"));
            Connect(23, FindName("ImageFooterActions"));
            Connect(24, FindName("ImageFooterCost"));
            Connect(25, FindName("ImageFooterSubmit"));
            Connect(28, FindName("ImageSettingsTitle"));
            Connect(29, FindName("ImageSettingsCount"));
            Connect(30, FindName("ImageSettingsResolution"));
            Connect(31, FindName("ImageSettingsPhotoLineSet"));
            Connect(32, FindName("ImageSettingsSecondary"));
            Connect(33, FindName("ImageSettingsAspect"));
            Connect(40, FindName("Element40"));
            Connect(42, FindName("Element42"));
            Connect(44, FindName("ImageColumns"));
            Connect(45, FindName("ImageLeftScroll"));
            Connect(46, FindName("ImagePhotographyScroll"));
            Connect(47, FindName("ImageIdentityScroll"));
            Connect(48, FindName("ImageIdentityCard"));
            Connect(49, FindName("Element49"));
            Connect(50, FindName("Element50"));
            Connect(51, FindName("Element51"));
            Connect(52, FindName("Element52"));
            Connect(56, FindName("Element56"));
            Connect(57, FindName("Element57"));
            Connect(58, FindName("Element58"));
            Connect(60, FindName("IdentityPreviewFrame"));
            Connect(61, FindName("Element61"));
            Connect(64, FindName("PhotoReferenceBorder"));
            Connect(65, FindName("PhotoPoseControls"));
            Connect(66, FindName("ImagePhotographyCard"));
            Connect(67, FindName("Element67"));
            Connect(83, FindName("Element83"));
            Connect(84, FindName("Element84"));
            Connect(94, FindName("PhotoFixedAction3Empty"));
            Connect(96, FindName("Element96"));
            Connect(97, FindName("Element97"));
            Connect(100, FindName("PhotoFixedAction2Empty"));
            Connect(102, FindName("Element102"));
            Connect(103, FindName("Element103"));
            Connect(106, FindName("PhotoFixedAction1Empty"));
            Connect(108, FindName("Element108"));
            Connect(109, FindName("Element109"));
            Connect(112, FindName("PhotoReferenceGallery"));
            Connect(113, FindName("BuyerShowBatchGallery"));
            Connect(115, FindName("Element115"));
            Connect(117, FindName("Element117"));
            Connect(118, FindName("Element118"));
            Connect(119, FindName("Element119"));
            Connect(129, FindName("Element129"));
            Connect(130, FindName("Element130"));
            Connect(131, FindName("Element131"));
            Connect(132, FindName("Element132"));
            Connect(142, FindName("Element142"));
            Connect(148, FindName("PhotoReferencePreview"));
            Connect(150, FindName("PhotoReferenceRemove"));
            Connect(151, FindName("Element151"));
            Connect(152, FindName("Element152"));
            Connect(153, FindName("PhotoReferenceAddButton"));
            Connect(154, FindName("Element154"));
            Connect(157, FindName("UseStyleMakeupCheck"));
            Connect(159, FindName("Element159"));
            Connect(160, FindName("Element160"));
            Connect(167, FindName("PhotoStylePickText"));
            Connect(168, FindName("PhotoAccessorySourceChoice"));
            Connect(173, FindName("ImageLeftColumn"));
            Connect(174, FindName("ImageClothingScroll"));
            Connect(175, FindName("PhotoClothingBorder"));
            Connect(176, FindName("ImageClothingCard"));
            Connect(177, FindName("PhotoBatchGallery"));
            Connect(178, FindName("PhotoClothingGallery"));
            Connect(191, FindName("ImageDetailCard"));
            Connect(192, FindName("Element192"));
            Connect(198, FindName("PhotoTextCompanionButton"));
            Connect(200, FindName("PhotoAccessoryCenterButton"));
            Connect(202, FindName("Element202"));
            Connect(208, FindName("PhotoClothingPreview"));
            Connect(210, FindName("PhotoClothingRemove"));
            Connect(218, FindName("Element218"));
            Connect(219, FindName("Element219"));
            Connect(220, FindName("Element220"));
            Connect(221, FindName("Element221"));
            Connect(222, FindName("PhotoDetailsButton"));
            Connect(223, FindName("PhotoClothingAddButton"));
            Connect(224, FindName("Element224"));
            Connect(225, FindName("Element225"));
            Connect(226, FindName("Element226"));
            Connect(228, FindName("PhotoPersonChoice"));
            Connect(229, FindName("PhotoProductChoice"));
            Connect(232, FindName("LongVideoWorkspaceControl"));
            Connect(233, FindName("VideoSettingsLayout"));
            Connect(234, FindName("VideoSettingsFields"));
            Connect(235, FindName("VideoFooterActions"));
            Connect(236, FindName("ProductVideoSettings"));
            Connect(237, FindName("LiveVideoSettings"));
            Connect(239, FindName("Element239"));
            Connect(242, FindName("Element242"));
            Connect(246, FindName("VideoOriginalBadge"));
            Connect(247, FindName("VideoFooterCost"));
            Connect(248, FindName("VideoFooterSubmit"));
            Connect(249, FindName("Element249"));
            Connect(252, FindName("VideoSettingsTitle"));
            Connect(253, FindName("VideoSettingsQuality"));
            Connect(254, FindName("VideoSettingsDuration"));
            Connect(255, FindName("VideoSettingsEdition"));
            Connect(256, FindName("VideoSettingsReshoot"));
            Connect(257, FindName("VideoSettingsAspect"));
            Connect(259, FindName("VideoReshootChoice"));
            Connect(260, FindName("VideoEditionChoice"));
            Connect(262, FindName("OriginalDurationChoice"));
            Connect(263, FindName("ProductVideoRail"));
            Connect(264, FindName("VideoBodyViewport"));
            Connect(267, FindName("VideoColumns"));
            Connect(268, FindName("VideoLeftScroll"));
            Connect(269, FindName("VideoPhotographyScroll"));
            Connect(270, FindName("VideoIdentityHost"));
            Connect(271, FindName("VideoIdentityScroll"));
            Connect(273, FindName("MyVoicesButton"));
            Connect(275, FindName("AppearanceCard"));
            Connect(282, FindName("Element282"));
            Connect(283, FindName("Element283"));
            Connect(284, FindName("Element284"));
            Connect(286, FindName("Element286"));
            Connect(287, FindName("Element287"));
            Connect(288, FindName("Element288"));
            Connect(289, FindName("Element289"));
            Connect(290, FindName("VideoIdentityHeading"));
            Connect(302, FindName("VideoIdentityPreviewFrame"));
            Connect(303, FindName("Element303"));
            Connect(304, FindName("Element304"));
            Connect(307, FindName("VideoIdentityNote"));
            Connect(308, FindName("Element308"));
            Connect(309, FindName("Element309"));
            Connect(310, FindName("Element310"));
            Connect(311, FindName("Element311"));
            Connect(312, FindName("Element312"));
            Connect(313, FindName("VideoCard"));
            Connect(316, FindName("LiveReferencePanel"));
            Connect(318, FindName("Element318"));
            Connect(319, FindName("LiveReferenceGallery"));
            Connect(322, FindName("Element322"));
            Connect(329, FindName("Element329"));
            Connect(330, FindName("Element330"));
            Connect(334, FindName("Element334"));
            Connect(361, FindName("Element361"));
            Connect(362, FindName("ProductVideoPlayer"));
            Connect(378, FindName("Element378"));
            Connect(379, FindName("Element379"));
            Connect(380, FindName("Element380"));
            Connect(382, FindName("Element382"));
            Connect(383, FindName("Element383"));
            Connect(385, FindName("Element385"));
            Connect(386, FindName("VideoCaptureOptions"));
            Connect(388, FindName("VideoReferenceErrors"));
            Connect(389, FindName("VideoReferencePlayer"));
            Connect(391, FindName("VideoReferenceFallback"));
            Connect(394, FindName("Element394"));
            Connect(407, FindName("VideoReferenceFallbackPoster"));
            Connect(408, FindName("VideoReferenceFallbackText"));
            Connect(409, FindName("Element409"));
            Connect(410, FindName("VideoReferenceAddButton"));
            Connect(411, FindName("Element411"));
            Connect(412, FindName("AccessoryRemovalButton"));
            Connect(413, FindName("VideoReferenceActionText"));
            Connect(414, FindName("ReferenceEditModeChoice"));
            Connect(415, FindName("TalkingWorkflowButton"));
            Connect(416, FindName("OriginalWorkflowButton"));
            Connect(417, FindName("SelfDirectedModeChoice"));
            Connect(418, FindName("VideoSceneEditSummary"));
            Connect(421, FindName("Element421"));
            Connect(422, FindName("VideoReferenceNote"));
            Connect(423, FindName("VideoLeftColumn"));
            Connect(424, FindName("VideoClothingScroll"));
            Connect(425, FindName("VideoClothingBorder"));
            Connect(429, FindName("VideoSourceGallery"));
            Connect(433, FindName("Element433"));
            Connect(436, FindName("VideoAccessoryCenterButton"));
            Connect(437, FindName("ProductCard"));
            Connect(438, FindName("Element438"));
            Connect(444, FindName("VideoDetailsHint"));
            Connect(446, FindName("Element446"));
            Connect(455, FindName("Element455"));
            Connect(456, FindName("Element456"));
            Connect(457, FindName("Element457"));
            Connect(462, FindName("Element462"));
            Connect(469, FindName("Element469"));
            Connect(470, FindName("Element470"));
            Connect(471, FindName("Element471"));
            Connect(475, FindName("ProductVideoImagesDrop"));
            Connect(480, FindName("ProductVideoMaterialsDrop"));
            Connect(483, FindName("ProductVideoThemeBox"));
            Connect(490, FindName("Element490"));
            Connect(491, FindName("Element491"));
            Connect(494, FindName("Element494"));
            Connect(495, FindName("Element495"));
            Connect(500, FindName("Element500"));
            Connect(501, FindName("Element501"));
            Connect(505, FindName("Element505"));
            Connect(506, FindName("VideoDetailsButton"));
            Connect(507, FindName("VideoSourceAddButton"));
            Connect(508, FindName("Element508"));
            Connect(509, FindName("Element509"));
            Connect(510, FindName("Element510"));
            Connect(511, FindName("VideoSourcesSubtitle"));
            Connect(512, FindName("ProductVideoRailLayout"));
            Connect(513, FindName("ProductVideoRailList"));
            Connect(514, FindName("Element514"));
            Connect(515, FindName("Element515"));
            Connect(521, FindName("ProductVideoRailTitle"));
            Connect(522, FindName("ProductVideoRailToggle"));
            Connect(523, FindName("Element523"));
            Connect(524, FindName("Element524"));
            Connect(525, FindName("Element525"));
            Connect(526, FindName("Element526"));
            Connect(527, FindName("Element527"));
            Connect(528, FindName("Element528"));
            Connect(531, FindName("Element531"));
            _noInventedAccessories = (global::Microsoft.UI.Xaml.Controls.CheckBox)FindName("_noInventedAccessories");
            ConnectItemTemplates();

            var bindings = GetBindingConnector(1, this);
            bindings.Connect(10, FindName("VideoWorkspace"));
            bindings.Connect(11, FindName("ImageWorkspace"));
            bindings.Connect(12, FindName("Element12"));
            bindings.Connect(13, FindName("Element13"));
            bindings.Connect(14, FindName("Element14"));
            bindings.Connect(15, FindName("Element15"));
            bindings.Connect(16, FindName("Element16"));
            bindings.Connect(17, FindName("Element17"));
            bindings.Connect(24, FindName("ImageFooterCost"));
            bindings.Connect(25, FindName("ImageFooterSubmit"));
            bindings.Connect(26, FindName("Element26"));
            bindings.Connect(27, FindName("Element27"));
            bindings.Connect(28, FindName("ImageSettingsTitle"));
            bindings.Connect(29, FindName("ImageSettingsCount"));
            bindings.Connect(30, FindName("ImageSettingsResolution"));
            bindings.Connect(31, FindName("ImageSettingsPhotoLineSet"));
            bindings.Connect(33, FindName("ImageSettingsAspect"));
            bindings.Connect(34, FindName("Element34"));
            bindings.Connect(35, FindName("Element35"));
            bindings.Connect(36, FindName("Element36"));
            bindings.Connect(37, FindName("Element37"));
            bindings.Connect(38, FindName("Element38"));
            bindings.Connect(39, FindName("Element39"));
            bindings.Connect(41, FindName("Element41"));
            bindings.Connect(43, FindName("Element43"));
            bindings.Connect(47, FindName("ImageIdentityScroll"));
            bindings.Connect(49, FindName("Element49"));
            bindings.Connect(50, FindName("Element50"));
            bindings.Connect(51, FindName("Element51"));
            bindings.Connect(52, FindName("Element52"));
            bindings.Connect(53, FindName("Element53"));
            bindings.Connect(54, FindName("Element54"));
            bindings.Connect(55, FindName("Element55"));
            bindings.Connect(58, FindName("Element58"));
            bindings.Connect(59, FindName("Element59"));
            bindings.Connect(60, FindName("IdentityPreviewFrame"));
            bindings.Connect(61, FindName("Element61"));
            bindings.Connect(62, FindName("Element62"));
            bindings.Connect(63, FindName("Element63"));
            bindings.Connect(65, FindName("PhotoPoseControls"));
            bindings.Connect(67, FindName("Element67"));
            bindings.Connect(68, FindName("Element68"));
            bindings.Connect(69, FindName("Element69"));
            bindings.Connect(70, FindName("Element70"));
            bindings.Connect(71, FindName("Element71"));
            bindings.Connect(78, FindName("Element78"));
            bindings.Connect(79, FindName("Element79"));
            bindings.Connect(84, FindName("Element84"));
            bindings.Connect(85, FindName("Element85"));
            bindings.Connect(86, FindName("Element86"));
            bindings.Connect(87, FindName("Element87"));
            bindings.Connect(88, FindName("Element88"));
            bindings.Connect(89, FindName("Element89"));
            bindings.Connect(90, FindName("Element90"));
            bindings.Connect(91, FindName("Element91"));
            bindings.Connect(92, FindName("Element92"));
            bindings.Connect(93, FindName("Element93"));
            bindings.Connect(94, FindName("PhotoFixedAction3Empty"));
            bindings.Connect(95, FindName("Element95"));
            bindings.Connect(98, FindName("Element98"));
            bindings.Connect(99, FindName("Element99"));
            bindings.Connect(100, FindName("PhotoFixedAction2Empty"));
            bindings.Connect(101, FindName("Element101"));
            bindings.Connect(104, FindName("Element104"));
            bindings.Connect(105, FindName("Element105"));
            bindings.Connect(106, FindName("PhotoFixedAction1Empty"));
            bindings.Connect(107, FindName("Element107"));
            bindings.Connect(110, FindName("Element110"));
            bindings.Connect(111, FindName("Element111"));
            bindings.Connect(112, FindName("PhotoReferenceGallery"));
            bindings.Connect(113, FindName("BuyerShowBatchGallery"));
            bindings.Connect(114, FindName("Element114"));
            bindings.Connect(115, FindName("Element115"));
            bindings.Connect(116, FindName("Element116"));
            bindings.Connect(120, FindName("Element120"));
            bindings.Connect(121, FindName("Element121"));
            bindings.Connect(122, FindName("Element122"));
            bindings.Connect(128, FindName("Element128"));
            bindings.Connect(132, FindName("Element132"));
            bindings.Connect(133, FindName("Element133"));
            bindings.Connect(134, FindName("Element134"));
            bindings.Connect(135, FindName("Element135"));
            bindings.Connect(141, FindName("Element141"));
            bindings.Connect(149, FindName("Element149"));
            bindings.Connect(151, FindName("Element151"));
            bindings.Connect(152, FindName("Element152"));
            bindings.Connect(153, FindName("PhotoReferenceAddButton"));
            bindings.Connect(154, FindName("Element154"));
            bindings.Connect(155, FindName("Element155"));
            bindings.Connect(156, FindName("Element156"));
            bindings.Connect(158, FindName("Element158"));
            bindings.Connect(161, FindName("Element161"));
            bindings.Connect(165, FindName("Element165"));
            bindings.Connect(166, FindName("Element166"));
            bindings.Connect(168, FindName("PhotoAccessorySourceChoice"));
            bindings.Connect(169, FindName("Element169"));
            bindings.Connect(170, FindName("Element170"));
            bindings.Connect(171, FindName("Element171"));
            bindings.Connect(172, FindName("Element172"));
            bindings.Connect(177, FindName("PhotoBatchGallery"));
            bindings.Connect(178, FindName("PhotoClothingGallery"));
            bindings.Connect(179, FindName("Element179"));
            bindings.Connect(180, FindName("Element180"));
            bindings.Connect(181, FindName("Element181"));
            bindings.Connect(182, FindName("Element182"));
            bindings.Connect(185, FindName("Element185"));
            bindings.Connect(186, FindName("Element186"));
            bindings.Connect(187, FindName("Element187"));
            bindings.Connect(188, FindName("Element188"));
            bindings.Connect(189, FindName("Element189"));
            bindings.Connect(190, FindName("Element190"));
            bindings.Connect(193, FindName("Element193"));
            bindings.Connect(199, FindName("Element199"));
            bindings.Connect(201, FindName("Element201"));
            bindings.Connect(209, FindName("Element209"));
            bindings.Connect(211, FindName("Element211"));
            bindings.Connect(217, FindName("Element217"));
            bindings.Connect(221, FindName("Element221"));
            bindings.Connect(227, FindName("Element227"));
            bindings.Connect(228, FindName("PhotoPersonChoice"));
            bindings.Connect(229, FindName("PhotoProductChoice"));
            bindings.Connect(230, FindName("Element230"));
            bindings.Connect(231, FindName("Element231"));
            bindings.Connect(232, FindName("LongVideoWorkspaceControl"));
            bindings.Connect(234, FindName("VideoSettingsFields"));
            bindings.Connect(235, FindName("VideoFooterActions"));
            bindings.Connect(236, FindName("ProductVideoSettings"));
            bindings.Connect(237, FindName("LiveVideoSettings"));
            bindings.Connect(238, FindName("Element238"));
            bindings.Connect(239, FindName("Element239"));
            bindings.Connect(240, FindName("Element240"));
            bindings.Connect(241, FindName("Element241"));
            bindings.Connect(242, FindName("Element242"));
            bindings.Connect(243, FindName("Element243"));
            bindings.Connect(244, FindName("Element244"));
            bindings.Connect(245, FindName("Element245"));
            bindings.Connect(246, FindName("VideoOriginalBadge"));
            bindings.Connect(247, FindName("VideoFooterCost"));
            bindings.Connect(248, FindName("VideoFooterSubmit"));
            bindings.Connect(249, FindName("Element249"));
            bindings.Connect(250, FindName("Element250"));
            bindings.Connect(251, FindName("Element251"));
            bindings.Connect(252, FindName("VideoSettingsTitle"));
            bindings.Connect(253, FindName("VideoSettingsQuality"));
            bindings.Connect(254, FindName("VideoSettingsDuration"));
            bindings.Connect(255, FindName("VideoSettingsEdition"));
            bindings.Connect(258, FindName("Element258"));
            bindings.Connect(259, FindName("VideoReshootChoice"));
            bindings.Connect(260, FindName("VideoEditionChoice"));
            bindings.Connect(261, FindName("Element261"));
            bindings.Connect(262, FindName("OriginalDurationChoice"));
            bindings.Connect(263, FindName("ProductVideoRail"));
            bindings.Connect(265, FindName("Element265"));
            bindings.Connect(266, FindName("Element266"));
            bindings.Connect(272, FindName("Element272"));
            bindings.Connect(274, FindName("Element274"));
            bindings.Connect(276, FindName("Element276"));
            bindings.Connect(277, FindName("Element277"));
            bindings.Connect(278, FindName("Element278"));
            bindings.Connect(279, FindName("Element279"));
            bindings.Connect(280, FindName("Element280"));
            bindings.Connect(281, FindName("Element281"));
            bindings.Connect(282, FindName("Element282"));
            bindings.Connect(283, FindName("Element283"));
            bindings.Connect(284, FindName("Element284"));
            bindings.Connect(285, FindName("Element285"));
            bindings.Connect(286, FindName("Element286"));
            bindings.Connect(287, FindName("Element287"));
            bindings.Connect(288, FindName("Element288"));
            bindings.Connect(289, FindName("Element289"));
            bindings.Connect(291, FindName("Element291"));
            bindings.Connect(292, FindName("Element292"));
            bindings.Connect(293, FindName("Element293"));
            bindings.Connect(294, FindName("Element294"));
            bindings.Connect(295, FindName("Element295"));
            bindings.Connect(296, FindName("Element296"));
            bindings.Connect(297, FindName("Element297"));
            bindings.Connect(303, FindName("Element303"));
            bindings.Connect(304, FindName("Element304"));
            bindings.Connect(305, FindName("Element305"));
            bindings.Connect(306, FindName("Element306"));
            bindings.Connect(310, FindName("Element310"));
            bindings.Connect(311, FindName("Element311"));
            bindings.Connect(312, FindName("Element312"));
            bindings.Connect(314, FindName("Element314"));
            bindings.Connect(315, FindName("Element315"));
            bindings.Connect(316, FindName("LiveReferencePanel"));
            bindings.Connect(317, FindName("Element317"));
            bindings.Connect(318, FindName("Element318"));
            bindings.Connect(319, FindName("LiveReferenceGallery"));
            bindings.Connect(320, FindName("Element320"));
            bindings.Connect(321, FindName("Element321"));
            bindings.Connect(322, FindName("Element322"));
            bindings.Connect(329, FindName("Element329"));
            bindings.Connect(330, FindName("Element330"));
            bindings.Connect(331, FindName("Element331"));
            bindings.Connect(332, FindName("Element332"));
            bindings.Connect(333, FindName("Element333"));
            bindings.Connect(334, FindName("Element334"));
            bindings.Connect(335, FindName("Element335"));
            bindings.Connect(336, FindName("Element336"));
            bindings.Connect(337, FindName("Element337"));
            bindings.Connect(338, FindName("Element338"));
            bindings.Connect(339, FindName("Element339"));
            bindings.Connect(340, FindName("Element340"));
            bindings.Connect(341, FindName("Element341"));
            bindings.Connect(342, FindName("Element342"));
            bindings.Connect(343, FindName("Element343"));
            bindings.Connect(344, FindName("Element344"));
            bindings.Connect(345, FindName("Element345"));
            bindings.Connect(346, FindName("Element346"));
            bindings.Connect(347, FindName("Element347"));
            bindings.Connect(348, FindName("Element348"));
            bindings.Connect(359, FindName("Element359"));
            bindings.Connect(360, FindName("Element360"));
            bindings.Connect(361, FindName("Element361"));
            bindings.Connect(363, FindName("Element363"));
            bindings.Connect(377, FindName("Element377"));
            bindings.Connect(378, FindName("Element378"));
            bindings.Connect(379, FindName("Element379"));
            bindings.Connect(380, FindName("Element380"));
            bindings.Connect(381, FindName("Element381"));
            bindings.Connect(382, FindName("Element382"));
            bindings.Connect(383, FindName("Element383"));
            bindings.Connect(384, FindName("Element384"));
            bindings.Connect(385, FindName("Element385"));
            bindings.Connect(387, FindName("Element387"));
            bindings.Connect(388, FindName("VideoReferenceErrors"));
            bindings.Connect(389, FindName("VideoReferencePlayer"));
            bindings.Connect(390, FindName("Element390"));
            bindings.Connect(392, FindName("Element392"));
            bindings.Connect(393, FindName("Element393"));
            bindings.Connect(394, FindName("Element394"));
            bindings.Connect(395, FindName("Element395"));
            bindings.Connect(409, FindName("Element409"));
            bindings.Connect(410, FindName("VideoReferenceAddButton"));
            bindings.Connect(412, FindName("AccessoryRemovalButton"));
            bindings.Connect(413, FindName("VideoReferenceActionText"));
            bindings.Connect(414, FindName("ReferenceEditModeChoice"));
            bindings.Connect(415, FindName("TalkingWorkflowButton"));
            bindings.Connect(416, FindName("OriginalWorkflowButton"));
            bindings.Connect(417, FindName("SelfDirectedModeChoice"));
            bindings.Connect(418, FindName("VideoSceneEditSummary"));
            bindings.Connect(419, FindName("Element419"));
            bindings.Connect(420, FindName("Element420"));
            bindings.Connect(426, FindName("Element426"));
            bindings.Connect(427, FindName("Element427"));
            bindings.Connect(428, FindName("Element428"));
            bindings.Connect(429, FindName("VideoSourceGallery"));
            bindings.Connect(430, FindName("Element430"));
            bindings.Connect(431, FindName("Element431"));
            bindings.Connect(432, FindName("Element432"));
            bindings.Connect(433, FindName("Element433"));
            bindings.Connect(439, FindName("Element439"));
            bindings.Connect(445, FindName("Element445"));
            bindings.Connect(455, FindName("Element455"));
            bindings.Connect(456, FindName("Element456"));
            bindings.Connect(457, FindName("Element457"));
            bindings.Connect(458, FindName("Element458"));
            bindings.Connect(459, FindName("Element459"));
            bindings.Connect(460, FindName("Element460"));
            bindings.Connect(461, FindName("Element461"));
            bindings.Connect(462, FindName("Element462"));
            bindings.Connect(471, FindName("Element471"));
            bindings.Connect(472, FindName("Element472"));
            bindings.Connect(473, FindName("Element473"));
            bindings.Connect(474, FindName("Element474"));
            bindings.Connect(476, FindName("Element476"));
            bindings.Connect(477, FindName("Element477"));
            bindings.Connect(478, FindName("Element478"));
            bindings.Connect(479, FindName("Element479"));
            bindings.Connect(480, FindName("ProductVideoMaterialsDrop"));
            bindings.Connect(481, FindName("Element481"));
            bindings.Connect(482, FindName("Element482"));
            bindings.Connect(483, FindName("ProductVideoThemeBox"));
            bindings.Connect(484, FindName("Element484"));
            bindings.Connect(485, FindName("Element485"));
            bindings.Connect(486, FindName("Element486"));
            bindings.Connect(489, FindName("Element489"));
            bindings.Connect(490, FindName("Element490"));
            bindings.Connect(491, FindName("Element491"));
            bindings.Connect(492, FindName("Element492"));
            bindings.Connect(493, FindName("Element493"));
            bindings.Connect(494, FindName("Element494"));
            bindings.Connect(495, FindName("Element495"));
            bindings.Connect(496, FindName("Element496"));
            bindings.Connect(497, FindName("Element497"));
            bindings.Connect(498, FindName("Element498"));
            bindings.Connect(499, FindName("Element499"));
            bindings.Connect(504, FindName("Element504"));
            bindings.Connect(505, FindName("Element505"));
            bindings.Connect(506, FindName("VideoDetailsButton"));
            bindings.Connect(510, FindName("Element510"));
            bindings.Connect(511, FindName("VideoSourcesSubtitle"));
            bindings.Connect(513, FindName("ProductVideoRailList"));
            bindings.Connect(514, FindName("Element514"));
            bindings.Connect(523, FindName("Element523"));
            bindings.Connect(524, FindName("Element524"));
            bindings.Connect(525, FindName("Element525"));
            bindings.Connect(526, FindName("Element526"));
            bindings.Connect(527, FindName("Element527"));
            bindings.Connect(528, FindName("Element528"));
            bindings.Connect(529, FindName("Element529"));
            bindings.Connect(530, FindName("Element530"));
            bindings.Connect(531, FindName("Element531"));
            bindings.Connect(532, FindName("Element532"));
            bindings.Connect(533, FindName("Element533"));
        }

        /// <summary>
        /// GetBindingConnector(int connectionId, object target)
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            switch(connectionId)
            {
            case 1:
                {
                    global::Microsoft.UI.Xaml.Controls.Page element1 = (global::Microsoft.UI.Xaml.Controls.Page)target;
                    ComposerPage_obj1_Bindings bindings = new ComposerPage_obj1_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(this);
                    bindings.SetConverterLookupRoot(this);
                    this.Bindings = bindings;
                    element1.Loading += bindings.Loading;
                }
                break;
            case 365: // the storyboard frame's template root
                {
                    global::Microsoft.UI.Xaml.Controls.StackPanel element365 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target;
                    ComposerPage_obj365_Bindings bindings = new ComposerPage_obj365_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(element365.DataContext);
                    bindings.SetConverterLookupRoot(this);
                    element365.DataContextChanged += bindings.DataContextChangedHandler;
                    global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element365, bindings);
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element365, bindings);
                }
                break;
            case 397: // the reference video's template root
                {
                    global::Microsoft.UI.Xaml.Controls.Grid element397 = (global::Microsoft.UI.Xaml.Controls.Grid)target;
                    ComposerPage_obj397_Bindings bindings = new ComposerPage_obj397_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(element397.DataContext);
                    bindings.SetConverterLookupRoot(this);
                    element397.DataContextChanged += bindings.DataContextChangedHandler;
                    global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element397, bindings);
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element397, bindings);
                }
                break;
            case 435: // the outfit image's problem line, the template root
                {
                    global::Microsoft.UI.Xaml.Controls.TextBlock element435 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                    ComposerPage_obj435_Bindings bindings = new ComposerPage_obj435_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(element435.DataContext);
                    bindings.SetConverterLookupRoot(this);
                    element435.DataContextChanged += bindings.DataContextChangedHandler;
                    global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element435, bindings);
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element435, bindings);
                }
                break;
            }
            return returnValue;
        }

        /// <summary>
        /// The lists' item templates, connected as the compiled templates were: each realized item hands
        /// its elements, by connection id (x:Name "Element" and the id), to its template's x:Bind part
        /// and to Connect. The video batch rows and shared videos, which Connect does not name, hook
        /// their handlers here.
        /// </summary>
        private void ConnectItemTemplates()
        {
            ConnectItems("Element321", CreateLiveVideoReferenceTemplate(), root => ConnectIds(root, 325, 327));
            ConnectItems("Element348", CreateProductVideoScriptTemplate(), root => ConnectIds(root, 357, 358));
            ConnectItems("Element363", CreateStoryboardSlotTemplate(), root => ConnectIds(root, 365, 366, 367, 368, 369, 370, 371, 372, 373, 374, 375));
            ConnectItems("Element393", CreateReferenceVideoTemplate(), root => ConnectIds(root, 397, 398, 399, 400, 401, 402, 403, 404, 405, 406));
            ConnectPanelItems("Element297", CreateVideoIdentitySourceTemplate(), root => null);
            ConnectPanelItems("Element339", CreateTextLineTemplate(), root => null);
            ConnectPanelItems("Element345", CreateTextLineTemplate(), root => null);
            ConnectItems("Element431", ExtraImageSlotTemplate, root => ConnectIds(root, 435));
            ConnectItems("Element439", CreateLocalImageItemTemplate(), root => ConnectIds(root, 441, 442));
            ConnectItems("Element445", CreateVideoSourceTileTemplate(), root => ConnectIds(root, 449, 451, 452, 453));
            ConnectItems("Element486", CreateProductVideoMaterialTemplate(), root => ConnectIds(root, 488));
            ConnectItems("Element498", CreateProductVideoImageTemplate(), root => ConnectIds(root, 502, 503));
            ConnectPanelItems("Element201", CreatePhotoClothingTileTemplate(), root => ConnectIds(root, 205, 206));
            ConnectPanelItems("Element71", CreatePhotoBackgroundTileTemplate(), root => ConnectIds(root, 74, 75, 76));
            ConnectPanelItems("Element79", CreateStyleBackgroundTileTemplate(), root => ConnectIds(root, 81));
            ConnectItems("Element122", CreatePhotoBatchSelectionTemplate(), root => null);
            ConnectItems("Element135", ReferenceBatchItemTemplate, root => ConnectIds(root, 139));
            ConnectPanelItems("Element141", LocalImageItemTemplate, root => ConnectIds(root, 145, 146));
            ConnectPanelItems("Element161", BuyerShowPreviewItemTemplate, root => ConnectIds(root, 163));
            ConnectPanelItems("Element182", ExtraImageSlotTemplate, root => null);
            ConnectPanelItems("Element193", CreatePhotoProductImageTemplate(), root => ConnectIds(root, 195, 196));
            ConnectItems("Element211", CreatePhotoBatchSelectionTemplate(), root => null);
            ConnectItems("Element460", CreateVideoBatchItemTemplate(), root =>
            {
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)root.FindName("PreviewReferenceButton")).Click += PreviewPhotoCatalogVideo_Click;
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)root.FindName("PickReferenceButton")).Click += OnPickVideoBatchItemReference;
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)root.FindName("ClearReferenceButton")).Click += OnClearVideoBatchItemReference;
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)root.FindName("MoveUpButton")).Click += OnVideoBatchUnitUp;
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)root.FindName("MoveDownButton")).Click += OnVideoBatchUnitDown;
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)root.FindName("PreviewButton")).Click += OnToggleBatchVideoPreview;
                var player = (global::Microsoft.UI.Xaml.Controls.MediaPlayerElement)root.FindName("ReferencePlayer");
                player.Loaded += OnBatchVideoPlayerLoaded;
                player.Unloaded += OnBatchVideoPlayerUnloaded;
                return null;
            });
            ConnectItems("VideoBatchVideoList", CreateVideoBatchVideoTemplate(), root =>
            {
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)root.FindName("MoveUpButton")).Click += OnVideoBatchVideoUp;
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)root.FindName("MoveDownButton")).Click += OnVideoBatchVideoDown;
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)root.FindName("RemoveButton")).Click += OnVideoBatchVideoRemove;
                return null;
            });
            ((global::Microsoft.UI.Xaml.Controls.ItemsControl)FindName("VideoBatchVideoList")).ItemsSource = ViewModel.VideoBatchVideos;
            ProductVideoRailList.ItemTemplate = CreateSessionCardTemplate();
            ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)FindName("VideoBatchCatalogItem")).Click += OnPickVideoBatchCatalog;
        }

        private void ConnectItems(string list, global::Microsoft.UI.Xaml.DataTemplate template, global::System.Func<global::Microsoft.UI.Xaml.FrameworkElement, object?> connect)
        {
            var view = (global::Microsoft.UI.Xaml.Controls.ListViewBase)FindName(list);
            view.ItemTemplate = template;
            view.ContainerContentChanging += (sender, args) =>
            {
                if (args.InRecycleQueue || args.ItemContainer.ContentTemplateRoot is not global::Microsoft.UI.Xaml.FrameworkElement root) return;
                // A recycled container keeps its elements, their handlers and its x:Bind part.
                args.ItemContainer.Tag ??= connect(root) ?? root;
                (args.ItemContainer.Tag as global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent)?.ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out _);
            };
        }

        // An ItemsControl reports no realized containers: after each layout pass, every item laid out in
        // its panel that is not yet connected is connected once, as a list's container is above.
        private void ConnectPanelItems(string list, global::Microsoft.UI.Xaml.DataTemplate template, global::System.Func<global::Microsoft.UI.Xaml.FrameworkElement, object?> connect)
        {
            var view = (global::Microsoft.UI.Xaml.Controls.ItemsControl)FindName(list);
            view.ItemTemplate = template;
            view.LayoutUpdated += (sender, args) =>
            {
                for (var index = 0; index < view.Items.Count; index++)
                    if (view.ContainerFromIndex(index) is global::Microsoft.UI.Xaml.FrameworkElement { Tag: null } container
                        && global::Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(container) > 0
                        && global::Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(container, 0) is global::Microsoft.UI.Xaml.FrameworkElement root)
                        container.Tag = connect(root) ?? root;
            };
        }

        // The first id is the template root's when the template has an x:Bind part; a root may carry no name.
        private object? ConnectIds(global::Microsoft.UI.Xaml.FrameworkElement root, params int[] ids)
        {
            var part = GetBindingConnector(ids[0], root);
            foreach (var id in ids)
            {
                var element = root.FindName("Element" + id) ?? root;
                part?.Connect(id, element);
                Connect(id, element);
            }
            return part;
        }
    }
}
