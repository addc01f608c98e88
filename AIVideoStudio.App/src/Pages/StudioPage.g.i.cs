#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of StudioPage that the XAML compiler generates from StudioPage.xaml: the named elements and
// InitializeComponent, which loads the markup, hooks the handlers it names and sets the lists' one-time
// sources and item templates (StudioPage.ItemTemplates.cs, StudioPage.axaml.cs) and places the style and material lists
// and shot settings that StudioPage.axaml.cs builds. Buttons inside item templates
// are hooked as each container is filled, as the generated connector does per template instance.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Pages
{
    partial class StudioPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border MaterialCard;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock MaterialCountText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock MaterialTipTitle;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock MaterialTipBody;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.GridView MaterialGrid;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button MaterialDropZone;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.GridView TaskStrip;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid StageHost;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border StageFrame;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid Canvas;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Image StageImage;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel EmptyState;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ProgressRing StageRing;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border ResultBadge;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ResultBadgeText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ChipLeft;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ChipRight;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ZoomHint;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PrevButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button NextButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel DotsPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ShootingOverlay;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ProgressBar ShootingProgress;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ShootingText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock StageFoot;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.InfoBar ErrorBar;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock StyleCountText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock StyleStatus;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.CheckBox UseStyleMakeupCheck;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.GridView StyleGrid;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock IdentityValue;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock IdentitySub;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem IdentityAutoItem;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem IdentityLibraryItem;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem IdentityOutfitItem;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem IdentityRandomItem;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CostLabel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CostValue;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CostCountText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CostResolutionText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CostAspectText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock HintText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ShootButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ShootText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button OpenFolderButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button MoreButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private bool _contentLoaded;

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

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///src/Pages/StudioPage.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);

            MaterialCard = (global::Microsoft.UI.Xaml.Controls.Border)FindName("MaterialCard");
            MaterialCountText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("MaterialCountText");
            MaterialTipTitle = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("MaterialTipTitle");
            MaterialTipBody = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("MaterialTipBody");
            // The style and material lists are the ones StudioPage.axaml.cs builds, put where the markup holds their place.
            MaterialGrid = Place((global::Microsoft.UI.Xaml.Controls.GridView)FindName("MaterialGrid"), CreateMaterialsGridView());
            MaterialDropZone = (global::Microsoft.UI.Xaml.Controls.Button)FindName("MaterialDropZone");
            TaskStrip = (global::Microsoft.UI.Xaml.Controls.GridView)FindName("TaskStrip");
            StageHost = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("StageHost");
            StageFrame = (global::Microsoft.UI.Xaml.Controls.Border)FindName("StageFrame");
            Canvas = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("Canvas");
            StageImage = (global::Microsoft.UI.Xaml.Controls.Image)FindName("StageImage");
            EmptyState = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("EmptyState");
            StageRing = (global::Microsoft.UI.Xaml.Controls.ProgressRing)FindName("StageRing");
            ResultBadge = (global::Microsoft.UI.Xaml.Controls.Border)FindName("ResultBadge");
            ResultBadgeText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("ResultBadgeText");
            ChipLeft = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("ChipLeft");
            ChipRight = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("ChipRight");
            ZoomHint = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("ZoomHint");
            PrevButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("PrevButton");
            NextButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("NextButton");
            DotsPanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("DotsPanel");
            ShootingOverlay = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("ShootingOverlay");
            ShootingProgress = (global::Microsoft.UI.Xaml.Controls.ProgressBar)FindName("ShootingProgress");
            ShootingText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("ShootingText");
            StageFoot = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("StageFoot");
            ErrorBar = (global::Microsoft.UI.Xaml.Controls.InfoBar)FindName("ErrorBar");
            StyleCountText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("StyleCountText");
            StyleStatus = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("StyleStatus");
            UseStyleMakeupCheck = (global::Microsoft.UI.Xaml.Controls.CheckBox)FindName("UseStyleMakeupCheck");
            StyleGrid = Place((global::Microsoft.UI.Xaml.Controls.GridView)FindName("StyleGrid"), CreateStylesGridView());
            IdentityValue = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("IdentityValue");
            IdentitySub = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("IdentitySub");
            IdentityAutoItem = (global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem)FindName("IdentityAutoItem");
            IdentityLibraryItem = (global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem)FindName("IdentityLibraryItem");
            IdentityOutfitItem = (global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem)FindName("IdentityOutfitItem");
            IdentityRandomItem = (global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem)FindName("IdentityRandomItem");
            CostLabel = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("CostLabel");
            CostValue = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("CostValue");
            CostCountText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("CostCountText");
            CostResolutionText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("CostResolutionText");
            CostAspectText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("CostAspectText");
            HintText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("HintText");
            ShootButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ShootButton");
            ShootText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("ShootText");
            OpenFolderButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("OpenFolderButton");
            MoreButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("MoreButton");
            Loaded += OnStudioLoaded;
            Unloaded += OnStudioUnloaded;
            var element1 = (global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)MaterialCard.Child).Children[0]).Children[2];
            element1.Click += OnClearMaterials;
            MaterialDropZone.Click += OnPickImages;
            StageHost.SizeChanged += OnStageHostSizeChanged;
            StageHost.DoubleTapped += OnStageDoubleTapped;
            Canvas.PointerPressed += OnStagePointerPressed;
            Canvas.PointerMoved += OnStagePointerMoved;
            Canvas.PointerReleased += OnStagePointerReleased;
            Canvas.PointerCanceled += OnStagePointerCanceled;
            Canvas.PointerCaptureLost += OnStagePointerCaptureLost;
            Canvas.PointerWheelChanged += OnStagePointerWheelChanged;
            PrevButton.Click += OnPreviousResult;
            NextButton.Click += OnNextResult;
            var element2 = (global::Microsoft.UI.Xaml.Controls.StackPanel)StyleCountText.Parent;
            ((global::Microsoft.UI.Xaml.Controls.Button)element2.Children[2]).Click += OnRefreshStyles;
            ((global::Microsoft.UI.Xaml.Controls.Button)element2.Children[3]).Click += OnOpenStyleLibrary;
            UseStyleMakeupCheck.Click += OnUseStyleMakeupChanged;
            IdentityAutoItem.Click += OnUseAutoIdentity;
            IdentityLibraryItem.Click += OnPickLibraryModel;
            IdentityOutfitItem.Click += OnUseOutfitIdentity;
            IdentityRandomItem.Click += OnUseRandomIdentity;
            var element3 = (global::Microsoft.UI.Xaml.Controls.MenuFlyout)((global::Microsoft.UI.Xaml.Controls.DropDownButton)((global::Microsoft.UI.Xaml.Controls.StackPanel)IdentityValue.Parent).Parent).Flyout;
            ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)element3.Items[4]).Click += OnPickLookIdentity;
            ShootButton.Click += OnShoot;
            OpenFolderButton.Click += OnOpenResultFolder;
            var element4 = (global::Microsoft.UI.Xaml.Controls.MenuFlyout)MoreButton.Flyout;
            ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)element4.Items[0]).Click += OnEditFramingMix;
            ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)element4.Items[1]).Click += ShotMixButton_Click;
            ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)element4.Items[2]).Click += OnOpenAdvanced;

            StyleGrid.ItemTemplate = StyleTileTemplate;
            MaterialGrid.ItemTemplate = MaterialTileTemplate;
            // The material template's first button is the tile (the add tile's only one); its second holds the photo
            // of an image tile: a click makes that photo the active one, a right tap removes it.
            MaterialGrid.ContainerContentChanging += (_, args) =>
            {
                if (args.ItemContainer.ContentTemplateRoot is not global::Microsoft.UI.Xaml.Controls.Grid tile) return;
                HookClick(tile.Children[0], OnMaterialTileClick);
                HookClick(tile.Children[1], OnMaterialTileClick);
                tile.Children[1].RightTapped -= OnRemoveMaterial;
                tile.Children[1].RightTapped += OnRemoveMaterial;
            };
            TaskStrip.ItemsSource = TaskChips;
            TaskStrip.ItemTemplate = (global::Microsoft.UI.Xaml.DataTemplate)global::Microsoft.UI.Xaml.Markup.XamlReader.Load(TaskChipTemplateXaml);
            TaskStrip.ContainerContentChanging += (_, args) => HookClick(args.ItemContainer.ContentTemplateRoot, OnTaskChipClick);
            // Under the cost row: the count, ratio and resolution (StudioPage.axaml.cs), then the framing and shot-mix summaries.
            var costColumn = (global::Microsoft.UI.Xaml.Controls.StackPanel)HintText.Parent;
            var settingsRow = new global::Microsoft.UI.Xaml.Controls.StackPanel { Orientation = global::Microsoft.UI.Xaml.Controls.Orientation.Horizontal, Spacing = 8 };
            foreach (var control in new global::Microsoft.UI.Xaml.UIElement[] { CreateImageGenerationCountBox(), CreateImageAspectRatioComboBox(), CreateImageResolutionComboBox() })
                settingsRow.Children.Add(control);
            costColumn.Children.Insert(1, settingsRow);
            costColumn.Children.Insert(2, CreateImageFramingPlanSummaryText());
            costColumn.Children.Insert(3, CreateImageFramingMixSummaryText());
            costColumn.Children.Insert(4, CreatePhotoShotMixSummaryText());
        }

        /// <summary>Puts <paramref name="list"/> in the panel where <paramref name="slot"/> stands, with its row and selection mode.</summary>
        private static global::Microsoft.UI.Xaml.Controls.GridView Place(global::Microsoft.UI.Xaml.Controls.GridView slot, global::Microsoft.UI.Xaml.Controls.GridView list)
        {
            var panel = (global::Microsoft.UI.Xaml.Controls.Panel)slot.Parent;
            list.SelectionMode = slot.SelectionMode;
            global::Microsoft.UI.Xaml.Controls.Grid.SetRow(list, global::Microsoft.UI.Xaml.Controls.Grid.GetRow(slot));
            panel.Children[panel.Children.IndexOf(slot)] = list;
            return list;
        }

        /// <summary>Recycled containers keep their template root, so a handler is removed before it is added.</summary>
        private static void HookClick(global::Microsoft.UI.Xaml.UIElement element, global::Microsoft.UI.Xaml.RoutedEventHandler handler)
        {
            if (element is not global::Microsoft.UI.Xaml.Controls.Button button) return;
            button.Click -= handler;
            button.Click += handler;
        }
    }
}
