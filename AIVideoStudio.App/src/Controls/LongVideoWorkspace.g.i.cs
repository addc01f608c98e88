#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of LongVideoWorkspace that the XAML compiler generates from LongVideoWorkspace.xaml: the
// named elements its code uses, InitializeComponent, which loads the markup, fills those fields and
// hooks the handlers, and the connector that hands the x:Bind elements to the checked-in binding
// classes (obj1 for the workspace, obj111 for each reference image tile).
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Controls
{
    partial class LongVideoWorkspace
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Canvas TimelineCanvas;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock FooterStatusText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer CenterScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel CenterColumn;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border ReferencePreviewBorder;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid PreviewPanels;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border PreviewSplitter;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.MediaPlayerElement ReferenceVideoPlayer;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.MediaPlayerElement FinalVideoPlayer;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border PreviewErrorBanner;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock PreviewErrorText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon PreviewPlayPauseIcon;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon PreviewMuteIcon;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon FinalPlayPauseIcon;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon FinalMuteIcon;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock PreviewTimeText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock FinalTimeText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button EditSegmentButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button RebuildFinalButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button NarrationButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.CheckBox SelectAllSegments;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox ResolutionComboBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private bool _contentLoaded;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private ILongVideoWorkspace_Bindings Bindings;

        /// <summary>
        /// InitializeComponent()
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///src/Controls/LongVideoWorkspace.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);

            TimelineCanvas = (global::Microsoft.UI.Xaml.Controls.Canvas)FindName("TimelineCanvas");
            FooterStatusText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("FooterStatusText");
            CenterScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)FindName("CenterScroll");
            CenterColumn = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("CenterColumn");
            ReferencePreviewBorder = (global::Microsoft.UI.Xaml.Controls.Border)FindName("ReferencePreviewBorder");
            PreviewPanels = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("PreviewPanels");
            PreviewSplitter = (global::Microsoft.UI.Xaml.Controls.Border)FindName("PreviewSplitter");
            ReferenceVideoPlayer = (global::Microsoft.UI.Xaml.Controls.MediaPlayerElement)FindName("ReferenceVideoPlayer");
            FinalVideoPlayer = (global::Microsoft.UI.Xaml.Controls.MediaPlayerElement)FindName("FinalVideoPlayer");
            PreviewErrorBanner = (global::Microsoft.UI.Xaml.Controls.Border)FindName("PreviewErrorBanner");
            PreviewErrorText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("PreviewErrorText");
            PreviewPlayPauseIcon = (global::Microsoft.UI.Xaml.Controls.FontIcon)FindName("PreviewPlayPauseIcon");
            PreviewMuteIcon = (global::Microsoft.UI.Xaml.Controls.FontIcon)FindName("PreviewMuteIcon");
            FinalPlayPauseIcon = (global::Microsoft.UI.Xaml.Controls.FontIcon)FindName("FinalPlayPauseIcon");
            FinalMuteIcon = (global::Microsoft.UI.Xaml.Controls.FontIcon)FindName("FinalMuteIcon");
            PreviewTimeText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("PreviewTimeText");
            FinalTimeText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("FinalTimeText");
            EditSegmentButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("EditSegmentButton");
            RebuildFinalButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("RebuildFinalButton");
            NarrationButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("NarrationButton");
            SelectAllSegments = (global::Microsoft.UI.Xaml.Controls.CheckBox)FindName("SelectAllSegments");
            ResolutionComboBox = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("ResolutionComboBox");
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("PickReferenceVideoButton")).Click += OnPickReferenceVideo;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("RemoveReferenceVideoButton")).Click += OnPickReferenceVideo;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("IdentityLibraryButton")).Click += OnPickIdentityFromLibrary;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("IdentityFileButton")).Click += OnPickIdentityFile;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("ClearIdentityLink")).Click += OnClearIdentity;
            ((global::Microsoft.UI.Xaml.UIElement)FindName("IdentityImage")).DoubleTapped += OnZoomIdentity;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("AddSubjectButton")).Click += OnAddSubject;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("BackgroundButton")).Click += OnPickBackground;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("RemoveBackgroundLink")).Click += OnClearBackground;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("ConfigureAccessoriesButton")).Click += OnConfigureAccessories;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("AccessoryCenterButton")).Click += OnPickAccessoryCenter;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("AddImagesButton")).Click += OnAddImages;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("CatalogImagesButton")).Click += OnPickCatalogImages;
            ((global::Microsoft.UI.Xaml.UIElement)FindName("SelectedImage")).DoubleTapped += OnZoomSelectedImage;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("ClearProjectButton")).Click += OnClearProject;
            CenterScroll.SizeChanged += OnCenterScrollSizeChanged;
            PreviewSplitter.PointerPressed += OnPreviewSplitterPressed;
            PreviewSplitter.PointerMoved += OnPreviewSplitterMoved;
            PreviewSplitter.PointerReleased += OnPreviewSplitterReleased;
            PreviewSplitter.PointerCaptureLost += OnPreviewSplitterCaptureLost;
            PreviewSplitter.DoubleTapped += OnPreviewSplitterDoubleTapped;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("FinalPlayPauseButton")).Click += OnFinalPlayPause;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("FinalMuteButton")).Click += OnFinalMute;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("PlayFinalOutputButton")).Click += OnPlayFinalOutput;
            RebuildFinalButton.Click += OnRebuildFinalOutput;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("PreviewPlayPauseButton")).Click += OnPreviewPlayPause;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("PreviewMuteButton")).Click += OnPreviewMute;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("PreviewFullscreenButton")).Click += OnPreviewFullscreen;
            EditSegmentButton.Click += OnEditActiveSegment;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("EditSegmentsButton")).Click += EditSegments_Click;
            TimelineCanvas.SizeChanged += OnTimelineSizeChanged;
            TimelineCanvas.PointerPressed += OnTimelinePointerPressed;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("AnalyzeButton")).Click += OnAnalyze;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("LoadLastAnalysisButton")).Click += OnLoadLastAnalysis;
            SelectAllSegments.Click += OnSelectAllSegments;
            NarrationButton.Click += OnEditNarration;
            ResolutionComboBox.SelectionChanged += OnResolutionChanged;
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)FindName("GenerateButton")).Click += OnGenerate;
            ((global::Microsoft.UI.Xaml.Controls.ListViewBase)FindName("SubjectsList")).ContainerContentChanging += OnSubjectContainerChanging;
            ((global::Microsoft.UI.Xaml.Controls.ListViewBase)FindName("SegmentsList")).ContainerContentChanging += OnSegmentContainerChanging;
            ((global::Microsoft.UI.Xaml.Controls.ListViewBase)FindName("ImagesList")).ContainerContentChanging += OnImageContainerChanging;

            var bindings = new LongVideoWorkspace_obj1_Bindings();
            bindings.SetDataRoot(this);
            bindings.SetConverterLookupRoot(this);
            bindings.Connect(5, FindName("PlanPanel"));
            bindings.Connect(6, FindName("NoPlanPanel"));
            bindings.Connect(7, FindName("AnalysisIdentityText"));
            bindings.Connect(8, FindName("IdentityWarningBorder"));
            bindings.Connect(9, FindName("MissingLookBorder"));
            bindings.Connect(10, FindName("GenerationStatusText"));
            bindings.Connect(11, FindName("SegmentsList"));
            bindings.Connect(23, FindName("LookWarningTextBlock"));
            bindings.Connect(24, FindName("IdentityWarningTextBlock"));
            bindings.Connect(26, FindName("PlanSummaryText"));
            bindings.Connect(27, FindName("ReferenceVideoDurationText"));
            bindings.Connect(28, FindName("ImageCountText"));
            bindings.Connect(29, FindName("ImagesReadyDot"));
            bindings.Connect(30, FindName("ImagesMissingDot"));
            bindings.Connect(31, FindName("ReferenceVideoReadyDot"));
            bindings.Connect(32, FindName("ReferenceVideoMissingDot"));
            bindings.Connect(33, FindName("AnalysisSummaryText"));
            bindings.Connect(34, FindName("AnalysisBadgeText"));
            bindings.Connect(35, FindName("NarrationButton"));
            bindings.Connect(36, FindName("NarrationSummaryText"));
            bindings.Connect(38, FindName("AccessoriesText"));
            bindings.Connect(42, FindName("FinalPreviewGrid"));
            bindings.Connect(69, FindName("SelectedImagePanel"));
            bindings.Connect(72, FindName("NoSelectionPanel"));
            bindings.Connect(73, FindName("PlayFinalOutputButton"));
            bindings.Connect(78, FindName("RemoveReferenceVideoButton"));
            bindings.Connect(84, FindName("BackgroundButton"));
            bindings.Connect(85, FindName("RemoveBackgroundLink"));
            bindings.Connect(86, FindName("BackgroundSummaryText"));
            bindings.Connect(87, FindName("BackgroundPlaceholderIcon"));
            bindings.Connect(88, FindName("BackgroundImage"));
            bindings.Connect(89, FindName("SubjectsSummaryText"));
            bindings.Connect(90, FindName("SubjectsList"));
            bindings.Connect(101, FindName("IdentityLibraryButton"));
            bindings.Connect(102, FindName("ClearIdentityLink"));
            bindings.Connect(105, FindName("IdentitySummaryText"));
            bindings.Connect(106, FindName("IdentityPlaceholderIcon"));
            bindings.Connect(107, FindName("IdentityImage"));
            bindings.Connect(108, FindName("ImagesList"));
            bindings.Connect(116, FindName("SelectedImageRoleText"));
            bindings.Connect(117, FindName("SelectedImage"));
            bindings.Connect(122, FindName("ReferenceVideoNameText"));
            bindings.Connect(123, FindName("ReferenceVideoInfoGrid"));
            bindings.Connect(124, FindName("ReferenceVideoDropGrid"));
            bindings.Connect(125, FindName("ReferenceVideoMetaText"));
            bindings.Connect(129, FindName("ResolutionComboBox"));
            bindings.Connect(130, FindName("BusyRing"));
            bindings.Connect(131, FindName("AnalyzeButton"));
            bindings.Connect(132, FindName("GenerateButton"));
            bindings.Connect(133, FindName("SegmentCountText"));
            bindings.Connect(134, FindName("FinalOutputText"));
            Bindings = bindings;
            Loading += bindings.Loading;
        }

        /// <summary>
        /// Connect()
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void Connect(int connectionId, object target)
        {
            _contentLoaded = true;
        }

        /// <summary>
        /// GetBindingConnector(int connectionId, object target)
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            return null;
        }

        // Template parts: the x:Bind of an image tile (obj111) and the handlers of the template buttons.
        private void OnImageContainerChanging(global::Microsoft.UI.Xaml.Controls.ListViewBase sender, global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
        {
            if (args.InRecycleQueue || args.ItemContainer.ContentTemplateRoot is not global::Microsoft.UI.Xaml.Controls.Grid root) return;
            if (root.Tag is not LongVideoWorkspace_obj111_Bindings tile)
            {
                tile = new LongVideoWorkspace_obj111_Bindings();
                tile.SetConverterLookupRoot(this);
                tile.Connect(111, root);
                tile.Connect(112, root.FindName("TileSelectButton"));
                tile.Connect(113, root.FindName("TileRemoveButton"));
                tile.Connect(114, root.FindName("TileImage"));
                tile.Connect(115, root.FindName("TileSelectedBorder"));
                ((global::Microsoft.UI.Xaml.Controls.Button)root.FindName("TileSelectButton")).Click += OnSelectImage;
                ((global::Microsoft.UI.Xaml.Controls.Button)root.FindName("TileRemoveButton")).Click += OnRemoveImage;
                root.DoubleTapped += OnZoomTileImage;
                root.Tag = tile;
            }
            tile.ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out _);
        }

        private void OnSubjectContainerChanging(global::Microsoft.UI.Xaml.Controls.ListViewBase sender, global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
        {
            if (args.InRecycleQueue || args.ItemContainer.ContentTemplateRoot is not global::Microsoft.UI.Xaml.FrameworkElement root) return;
            Hook(root, "EditSubjectButton", OnEditSubject);
            Hook(root, "RemoveSubjectLink", OnRemoveSubject);
        }

        private void OnSegmentContainerChanging(global::Microsoft.UI.Xaml.Controls.ListViewBase sender, global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
        {
            if (args.InRecycleQueue || args.ItemContainer.ContentTemplateRoot is not global::Microsoft.UI.Xaml.FrameworkElement root) return;
            Hook(root, "RetrySegmentLink", OnRetrySegment);
            Hook(root, "EditClipLink", OnEditSegment);
            Hook(root, "RegenerateSegmentLink", OnRegenerateSegment);
        }

        // A recycled container keeps its buttons, so the handler is removed before it is added.
        private static void Hook(global::Microsoft.UI.Xaml.FrameworkElement root, string name, global::Microsoft.UI.Xaml.RoutedEventHandler handler)
        {
            var button = (global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)root.FindName(name);
            button.Click -= handler;
            button.Click += handler;
        }
    }
}
#pragma warning restore 1591
