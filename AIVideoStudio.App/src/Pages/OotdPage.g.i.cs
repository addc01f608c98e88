#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of OotdPage that the XAML compiler generates from OotdPage.xaml: the named elements and
// InitializeComponent, which loads the markup, hooks the handlers it names and makes the bindings
// OotdPage.PageBindings.cs holds for the markup's one-way x:Bind uses. Elements inside item templates
// are hooked as each container is filled, as the generated connector does per template instance.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Pages
{
    partial class OotdPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer OotdBodyViewport;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid OotdColumns;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer OotdLeftScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border OotdLeftCard;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock AssetCountLabel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button EmptyPreviewButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button FilledPreviewButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Image PreviewImage;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.GridView AssetList;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox TaskNameBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RadioButton ModeModelRadio;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RadioButton ModeFlatRadio;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RadioButton ModeStyledFlatRadio;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RadioButton ModeSceneRadio;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox LookCountBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox DurationBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox ResolutionBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.CheckBox MusicEnabledBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox MusicTrackBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock MusicHint;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ReferenceVideoButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ClearReferenceVideoButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ReferenceVideoHint;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer OotdIdentityScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RadioButton SpecifiedIdentityRadio;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RadioButton OriginalModelRadio;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Image IdentityPhoto;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock IdentityLabelText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock IdentityPlaceholder;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ClearIdentityButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer OotdResultScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock OotdResultPlaceholder;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel OotdResultBusy;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock OotdBusyText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock OotdBusyDetail;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock OotdResultError;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel OotdRecipePanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock OotdNoveltyText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock OotdSkuText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ItemsControl OotdRecipeList;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button SceneGenerateButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel OotdScenePanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock SceneConfigBanner;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock OotdSceneSummary;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ProgressBar OotdSceneProgress;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.GridView OotdSceneList;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button AppendImagesButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ResumeVideosButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel QuotePanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock QuoteTextBlock;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PrimaryActionButton;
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

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///src/Pages/OotdPage.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);

            OotdBodyViewport = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)FindName("OotdBodyViewport");
            OotdColumns = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("OotdColumns");
            OotdLeftScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)FindName("OotdLeftScroll");
            OotdLeftCard = (global::Microsoft.UI.Xaml.Controls.Border)FindName("OotdLeftCard");
            AssetCountLabel = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("AssetCountLabel");
            EmptyPreviewButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("EmptyPreviewButton");
            FilledPreviewButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("FilledPreviewButton");
            PreviewImage = (global::Microsoft.UI.Xaml.Controls.Image)FindName("PreviewImage");
            AssetList = (global::Microsoft.UI.Xaml.Controls.GridView)FindName("AssetList");
            TaskNameBox = (global::Microsoft.UI.Xaml.Controls.TextBox)FindName("TaskNameBox");
            ModeModelRadio = (global::Microsoft.UI.Xaml.Controls.RadioButton)FindName("ModeModelRadio");
            ModeFlatRadio = (global::Microsoft.UI.Xaml.Controls.RadioButton)FindName("ModeFlatRadio");
            ModeStyledFlatRadio = (global::Microsoft.UI.Xaml.Controls.RadioButton)FindName("ModeStyledFlatRadio");
            ModeSceneRadio = (global::Microsoft.UI.Xaml.Controls.RadioButton)FindName("ModeSceneRadio");
            LookCountBox = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("LookCountBox");
            DurationBox = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("DurationBox");
            ResolutionBox = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("ResolutionBox");
            MusicEnabledBox = (global::Microsoft.UI.Xaml.Controls.CheckBox)FindName("MusicEnabledBox");
            MusicTrackBox = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("MusicTrackBox");
            MusicHint = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("MusicHint");
            ReferenceVideoButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ReferenceVideoButton");
            ClearReferenceVideoButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ClearReferenceVideoButton");
            ReferenceVideoHint = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("ReferenceVideoHint");
            OotdIdentityScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)FindName("OotdIdentityScroll");
            SpecifiedIdentityRadio = (global::Microsoft.UI.Xaml.Controls.RadioButton)FindName("SpecifiedIdentityRadio");
            OriginalModelRadio = (global::Microsoft.UI.Xaml.Controls.RadioButton)FindName("OriginalModelRadio");
            IdentityPhoto = (global::Microsoft.UI.Xaml.Controls.Image)FindName("IdentityPhoto");
            IdentityLabelText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("IdentityLabelText");
            IdentityPlaceholder = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("IdentityPlaceholder");
            ClearIdentityButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ClearIdentityButton");
            OotdResultScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)FindName("OotdResultScroll");
            OotdResultPlaceholder = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("OotdResultPlaceholder");
            OotdResultBusy = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("OotdResultBusy");
            OotdBusyText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("OotdBusyText");
            OotdBusyDetail = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("OotdBusyDetail");
            OotdResultError = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("OotdResultError");
            OotdRecipePanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("OotdRecipePanel");
            OotdNoveltyText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("OotdNoveltyText");
            OotdSkuText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("OotdSkuText");
            OotdRecipeList = (global::Microsoft.UI.Xaml.Controls.ItemsControl)FindName("OotdRecipeList");
            SceneGenerateButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("SceneGenerateButton");
            OotdScenePanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("OotdScenePanel");
            SceneConfigBanner = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("SceneConfigBanner");
            OotdSceneSummary = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("OotdSceneSummary");
            OotdSceneProgress = (global::Microsoft.UI.Xaml.Controls.ProgressBar)FindName("OotdSceneProgress");
            OotdSceneList = (global::Microsoft.UI.Xaml.Controls.GridView)FindName("OotdSceneList");
            AppendImagesButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("AppendImagesButton");
            ResumeVideosButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ResumeVideosButton");
            QuotePanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("QuotePanel");
            QuoteTextBlock = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("QuoteTextBlock");
            PrimaryActionButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("PrimaryActionButton");
            OotdBodyViewport.SizeChanged += OnOotdBodySizeChanged;
            OotdLeftCard.DragOver += OnAssetDragOver;
            OotdLeftCard.Drop += OnAssetDrop;
            EmptyPreviewButton.Click += OnPickAssets;
            FilledPreviewButton.DoubleTapped += OnPreviewSelectedAsset;
            TaskNameBox.TextChanged += OnTaskNameChanged;
            ModeModelRadio.Checked += OnInputModeChanged;
            ModeFlatRadio.Checked += OnInputModeChanged;
            ModeStyledFlatRadio.Checked += OnInputModeChanged;
            ModeSceneRadio.Checked += OnInputModeChanged;
            LookCountBox.SelectionChanged += OnSettingChanged;
            DurationBox.SelectionChanged += OnSettingChanged;
            ResolutionBox.SelectionChanged += OnSettingChanged;
            MusicEnabledBox.Click += OnMusicSettingChanged;
            MusicTrackBox.SelectionChanged += OnMusicTrackChanged;
            ReferenceVideoButton.Click += OnPickReferenceVideo;
            ClearReferenceVideoButton.Click += OnClearReferenceVideo;
            SpecifiedIdentityRadio.Checked += OnIdentitySourceChanged;
            OriginalModelRadio.Checked += OnIdentitySourceChanged;
            IdentityPhoto.DoubleTapped += OnPreviewIdentity;
            ClearIdentityButton.Click += OnClearIdentity;
            SceneGenerateButton.Click += OnGenerateScenes;
            AppendImagesButton.Click += OnRegenerateImages;
            ResumeVideosButton.Click += OnResumeVideos;
            PrimaryActionButton.Click += OnPrimaryAction;
            var element1 = (global::Microsoft.UI.Xaml.Controls.StackPanel)OotdLeftCard.Child;
            var element2 = (global::Microsoft.UI.Xaml.Controls.StackPanel)element1.Children[0];
            ((global::Microsoft.UI.Xaml.Controls.Button)element2.Children[2]).Click += OnPickAssets;
            ((global::Microsoft.UI.Xaml.Controls.Button)element2.Children[3]).Click += OnClearAssets;
            ((global::Microsoft.UI.Xaml.Controls.Button)element2.Children[4]).Click += OnPickLibraryAssets;
            ((global::Microsoft.UI.Xaml.Controls.Button)element1.Children[3]).Click += OnRemoveSelectedAsset;
            ((global::Microsoft.UI.Xaml.Controls.Button)element1.Children[13]).Click += OnOpenMusicFolder;
            var element3 = (global::Microsoft.UI.Xaml.Controls.StackPanel)OotdIdentityScroll.Content;
            ((global::Microsoft.UI.Xaml.Controls.Button)element3.Children[6]).Click += OnPickIdentityUpload;
            ((global::Microsoft.UI.Xaml.Controls.Button)element3.Children[7]).Click += OnPickIdentityLibrary;
            ((global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.StackPanel)OotdRecipePanel.Children[3]).Children[0]).Click += OnGenerateRecipes;
            ((global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.StackPanel)OotdScenePanel.Children[4]).Children[0]).Click += OnBackToRecipes;
            var element4 = (global::Microsoft.UI.Xaml.Controls.Grid)QuotePanel.Parent;
            ((global::Microsoft.UI.Xaml.Controls.Button)element4.Children[1]).Click += OnShowSceneConfig;
            ((global::Microsoft.UI.Xaml.Controls.Button)element4.Children[2]).Click += OnClearOotd;

            BindQuote(QuotePanel, QuoteTextBlock);
            BindIdentity(IdentityLabelText, IdentityPhoto, IdentityPlaceholder, ClearIdentityButton, OriginalModelRadio);
            BindPreview(PreviewImage, EmptyPreviewButton, FilledPreviewButton);
            BindAssets(AssetCountLabel, AssetList);
            // An asset tile's button carries its item, as Tag="{Binding}" would.
            AssetList.ContainerContentChanging += (_, args) =>
            {
                if (args.ItemContainer.ContentTemplateRoot is not global::Microsoft.UI.Xaml.Controls.Grid { Children: [global::Microsoft.UI.Xaml.Controls.Button tile, ..] }) return;
                tile.Tag = args.Item;
                tile.Click -= OnSelectAsset;
                tile.Click += OnSelectAsset;
                tile.DoubleTapped -= OnPreviewAsset;
                tile.DoubleTapped += OnPreviewAsset;
            };
            OotdSceneList.ContainerContentChanging += (_, args) =>
            {
                if (args.ItemContainer.ContentTemplateRoot is not global::Microsoft.UI.Xaml.Controls.StackPanel card) return;
                var select = (global::Microsoft.UI.Xaml.Controls.CheckBox)card.Children[0];
                select.Click -= OnSceneSelectionChanged;
                select.Click += OnSceneSelectionChanged;
                var image = (global::Microsoft.UI.Xaml.Controls.Image)card.Children[1];
                image.DoubleTapped -= OnPreviewSceneImage;
                image.DoubleTapped += OnPreviewSceneImage;
                var play = (global::Microsoft.UI.Xaml.Controls.Button)card.Children[4];
                play.Click -= OnPlayVideo;
                play.Click += OnPlayVideo;
                var folder = (global::Microsoft.UI.Xaml.Controls.Button)card.Children[5];
                folder.Click -= OnOpenVideoFolder;
                folder.Click += OnOpenVideoFolder;
                var config = (global::Microsoft.UI.Xaml.Controls.Button)card.Children[6];
                config.Click -= SceneConfigButton_Click;
                config.Click += SceneConfigButton_Click;
            };
        }
    }
}
