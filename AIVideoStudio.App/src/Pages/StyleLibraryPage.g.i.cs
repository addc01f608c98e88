#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of StyleLibraryPage that the XAML compiler generates from StyleLibraryPage.xaml: the named elements,
// InitializeComponent, which loads the markup, and Connect, which hooks the handlers of the x:ConnectionId elements
// (those in the card template included, as the parser calls Connect for each card it builds).
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Pages
{
    partial class StyleLibraryPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel LibraryHeading;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock LibraryTitle;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock LibrarySubtitle;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock LibraryCounts;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel LibraryTabs;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ListView Tabs;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button StylesTab;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button AccessoriesTab;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button BoardsTab;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button TrashTab;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button BackToStylesButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CreateButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CreateBoardButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button UploadAccessoryButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel LibraryToolbar;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel Filters;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox Search;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox FilterBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox VisibilityBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel StatusLine;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ProgressRing LibraryLoading;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock Status;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border LegacyStyleNotice;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock LegacyStyleNoticeText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock Progress;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ProgressBar BatchOperationProgress;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.GridView Gallery;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock Empty;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel ErrorPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer DetailScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel DetailContent;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel CoverPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CoverTitle;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CoverMeta;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CoverStatus;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CoverImagePath;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel StylePanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border CoverResultFrame;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CoverGenerate;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CoverCancel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CoverPublish;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel Pager;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PrevPageButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock PageText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button NextPageButton;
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

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///src/Pages/StyleLibraryPage.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);

            LibraryHeading = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("LibraryHeading");
            LibraryTitle = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("LibraryTitle");
            LibrarySubtitle = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("LibrarySubtitle");
            LibraryCounts = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("LibraryCounts");
            LibraryTabs = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("LibraryTabs");
            Tabs = (global::Microsoft.UI.Xaml.Controls.ListView)FindName("Tabs");
            StylesTab = (global::Microsoft.UI.Xaml.Controls.Button)FindName("StylesTab");
            AccessoriesTab = (global::Microsoft.UI.Xaml.Controls.Button)FindName("AccessoriesTab");
            BoardsTab = (global::Microsoft.UI.Xaml.Controls.Button)FindName("BoardsTab");
            TrashTab = (global::Microsoft.UI.Xaml.Controls.Button)FindName("TrashTab");
            BackToStylesButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("BackToStylesButton");
            CreateButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("CreateButton");
            CreateBoardButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("CreateBoardButton");
            UploadAccessoryButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("UploadAccessoryButton");
            LibraryToolbar = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("LibraryToolbar");
            Filters = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("Filters");
            Search = (global::Microsoft.UI.Xaml.Controls.TextBox)FindName("Search");
            FilterBox = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("FilterBox");
            VisibilityBox = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("VisibilityBox");
            StatusLine = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("StatusLine");
            LibraryLoading = (global::Microsoft.UI.Xaml.Controls.ProgressRing)FindName("LibraryLoading");
            Status = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("Status");
            LegacyStyleNotice = (global::Microsoft.UI.Xaml.Controls.Border)FindName("LegacyStyleNotice");
            LegacyStyleNoticeText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("LegacyStyleNoticeText");
            Progress = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("Progress");
            BatchOperationProgress = (global::Microsoft.UI.Xaml.Controls.ProgressBar)FindName("BatchOperationProgress");
            Gallery = (global::Microsoft.UI.Xaml.Controls.GridView)FindName("Gallery");
            Empty = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("Empty");
            ErrorPanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("ErrorPanel");
            DetailScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)FindName("DetailScroll");
            DetailContent = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("DetailContent");
            CoverPanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("CoverPanel");
            CoverTitle = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("CoverTitle");
            CoverMeta = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("CoverMeta");
            CoverStatus = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("CoverStatus");
            CoverImagePath = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("CoverImagePath");
            StylePanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("StylePanel");
            CoverResultFrame = (global::Microsoft.UI.Xaml.Controls.Border)FindName("CoverResultFrame");
            CoverGenerate = (global::Microsoft.UI.Xaml.Controls.Button)FindName("CoverGenerate");
            CoverCancel = (global::Microsoft.UI.Xaml.Controls.Button)FindName("CoverCancel");
            CoverPublish = (global::Microsoft.UI.Xaml.Controls.Button)FindName("CoverPublish");
            Pager = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("Pager");
            PrevPageButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("PrevPageButton");
            PageText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("PageText");
            NextPageButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("NextPageButton");
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            SizeChanged += OnPageSizeChanged;
            Gallery.ContainerContentChanging += OnCardContainerChanging;
        }

        /// <summary>
        /// Connect()
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += OnStylesTab;
                break;
            case 2:
                ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += OnAccessoriesTab;
                break;
            case 3:
                ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += OnBoardsTab;
                break;
            case 4:
                ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += OnTrashTab;
                break;
            case 5:
                ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += OnStylesTab;
                break;
            case 6:
                ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += OnCreate;
                break;
            case 7:
                ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += OnCreateBoard;
                break;
            case 8:
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target).Click += OnUploadAccessory;
                break;
            case 9:
                ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += OnRefresh;
                break;
            case 10:
                ((global::Microsoft.UI.Xaml.Controls.TextBox)target).TextChanged += OnSearch;
                break;
            case 11:
                ((global::Microsoft.UI.Xaml.Controls.ComboBox)target).SelectionChanged += OnFilterChanged;
                break;
            case 12:
                ((global::Microsoft.UI.Xaml.Controls.ComboBox)target).SelectionChanged += OnVisibilityChanged;
                break;
            case 13:
                ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += ShowLegacyStylesClick;
                break;
            case 14:
                ((global::Microsoft.UI.Xaml.Controls.GridView)target).ItemClick += OnCardClick;
                break;
            case 15:
                ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += OnStyleAction;
                break;
            case 16:
                ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += OnBoardAction;
                break;
            case 17:
                ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += OnItemAction;
                break;
            case 18:
                ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += OnPrevPage;
                break;
            case 19:
                ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += OnNextPage;
                break;
            case 20:
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target).Click += OnUploadOwnAccessory;
                break;
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target) => null;
    }
}
