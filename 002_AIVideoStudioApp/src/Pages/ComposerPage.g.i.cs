#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of ComposerPage that the XAML compiler generates from ComposerPage.xaml: the named
// elements (typed as the checked-in Connect in ComposerPage.5.cs casts them) and
// InitializeComponent, which loads the markup and hands each element to that Connect, which fills
// the field and hooks the handlers. Elements that only carry a handler are named ElementN after
// their connection id. Items inside data templates are left to their templates.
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
            Connect(145, FindName("Element145"));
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
            Connect(330, FindName("Element330"));
            Connect(334, FindName("Element334"));
            Connect(357, FindName("Element357"));
            Connect(358, FindName("Element358"));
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
            ((global::Microsoft.UI.Xaml.Markup.IComponentConnector)GetBindingConnector(1, this))?.Connect(1, this);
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
                    this.Bindings = bindings;
                    element1.Loading += bindings.Loading;
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element1, bindings);
                }
                break;
            }
            return returnValue;
        }
    }
}
