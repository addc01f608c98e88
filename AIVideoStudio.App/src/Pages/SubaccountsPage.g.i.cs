#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of SubaccountsPage that the XAML compiler generates from SubaccountsPage.xaml: the named elements and
// InitializeComponent, which loads the markup and hooks the handlers it names.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Pages
{
    partial class SubaccountsPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ManagementGrid;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ColumnDefinition DrawerColumn;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid MainSurface;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button BackToListButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock PageTitle;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock SubtitleText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock SyncText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock BalanceHint;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock StatusText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ProgressBar LoadingIndicator;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel HeaderActions;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CreateButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel TableFilters;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel Segments;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ActiveViewButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button DeletedViewButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid SearchContainer;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox SearchBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button SearchButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox StateBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid TableHost;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid TableHeader;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel AccountsPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid TaskWorkspace;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock MembersTitle;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock MembersHeaderCount;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox MemberSearchBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel MembersPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel OwnerAccountPaging;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button OwnerAccountPrevious;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock OwnerAccountPageText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button OwnerAccountNext;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock TasksTitle;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock TasksCount;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ProgressRing TaskLoadingIndicator;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button TaskProfileButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button TaskQuotaButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button TaskAuditButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock TaskStatusText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox JobSearchBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button JobSearchButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ExtraFiltersButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel ExtraFiltersPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox KindBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox JobStateBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock DateFilterText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem AllDaysItem;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem SevenDaysItem;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem ThirtyDaysItem;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer JobsScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel JobsPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button JobPreviousButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock JobPagingText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button JobNextButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid JobDetailSurface;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer JobDetailScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel JobDetailPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ProgressRing DetailLoadingIndicator;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel FooterGrid;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PreviousButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock PagingText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button NextButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer Drawer;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock DrawerName;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock DrawerEmail;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock DrawerMeta;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border DrawerStateBadge;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock DrawerState;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock DrawerTaskCount;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem ToggleMenuItem;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem DeleteMenuItem;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CloseDrawerButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ProfileTab;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button QuotaTab;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button DrawerTasksTab;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel ProfilePane;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox NameBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox EmailBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel MigrationPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.PasswordBox MigrationPasswordBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button SaveProfileButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ResetPasswordButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ToggleSwitch GarmentManageSwitch;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GarmentManageHint;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button SaveGarmentPermissionButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ToggleSwitch BuyerShowManageSwitch;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock BuyerShowManageHint;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button SaveBuyerShowPermissionButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel QuotaPane;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock QuotaLimitText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock QuotaSpentText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock QuotaReservedText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock QuotaAvailableText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RadioButton LimitedRadio;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RadioButton UnlimitedRadio;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox QuotaBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock QuotaPreview;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock QuotaFormula;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button SaveQuotaButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel DrawerTasksPane;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel DrawerJobsPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button OpenAllTasksButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel DrawerAuditPane;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel AuditPanel;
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

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///src/Pages/SubaccountsPage.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);

            ManagementGrid = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("ManagementGrid");
            DrawerColumn = (global::Microsoft.UI.Xaml.Controls.ColumnDefinition)FindName("DrawerColumn");
            MainSurface = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("MainSurface");
            BackToListButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("BackToListButton");
            PageTitle = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("PageTitle");
            SubtitleText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("SubtitleText");
            SyncText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("SyncText");
            BalanceHint = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("BalanceHint");
            StatusText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("StatusText");
            LoadingIndicator = (global::Microsoft.UI.Xaml.Controls.ProgressBar)FindName("LoadingIndicator");
            HeaderActions = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("HeaderActions");
            CreateButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("CreateButton");
            TableFilters = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("TableFilters");
            Segments = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("Segments");
            ActiveViewButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ActiveViewButton");
            DeletedViewButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("DeletedViewButton");
            SearchContainer = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("SearchContainer");
            SearchBox = (global::Microsoft.UI.Xaml.Controls.TextBox)FindName("SearchBox");
            SearchButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("SearchButton");
            StateBox = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("StateBox");
            TableHost = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("TableHost");
            TableHeader = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("TableHeader");
            AccountsPanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("AccountsPanel");
            TaskWorkspace = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("TaskWorkspace");
            MembersTitle = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("MembersTitle");
            MembersHeaderCount = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("MembersHeaderCount");
            MemberSearchBox = (global::Microsoft.UI.Xaml.Controls.TextBox)FindName("MemberSearchBox");
            MembersPanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("MembersPanel");
            OwnerAccountPaging = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("OwnerAccountPaging");
            OwnerAccountPrevious = (global::Microsoft.UI.Xaml.Controls.Button)FindName("OwnerAccountPrevious");
            OwnerAccountPageText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("OwnerAccountPageText");
            OwnerAccountNext = (global::Microsoft.UI.Xaml.Controls.Button)FindName("OwnerAccountNext");
            TasksTitle = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("TasksTitle");
            TasksCount = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("TasksCount");
            TaskLoadingIndicator = (global::Microsoft.UI.Xaml.Controls.ProgressRing)FindName("TaskLoadingIndicator");
            TaskProfileButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("TaskProfileButton");
            TaskQuotaButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("TaskQuotaButton");
            TaskAuditButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("TaskAuditButton");
            TaskStatusText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("TaskStatusText");
            JobSearchBox = (global::Microsoft.UI.Xaml.Controls.TextBox)FindName("JobSearchBox");
            JobSearchButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("JobSearchButton");
            ExtraFiltersButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ExtraFiltersButton");
            ExtraFiltersPanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("ExtraFiltersPanel");
            KindBox = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("KindBox");
            JobStateBox = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("JobStateBox");
            DateFilterText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("DateFilterText");
            AllDaysItem = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)FindName("AllDaysItem");
            SevenDaysItem = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)FindName("SevenDaysItem");
            ThirtyDaysItem = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)FindName("ThirtyDaysItem");
            JobsScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)FindName("JobsScroll");
            JobsPanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("JobsPanel");
            JobPreviousButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("JobPreviousButton");
            JobPagingText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("JobPagingText");
            JobNextButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("JobNextButton");
            JobDetailSurface = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("JobDetailSurface");
            JobDetailScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)FindName("JobDetailScroll");
            JobDetailPanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("JobDetailPanel");
            DetailLoadingIndicator = (global::Microsoft.UI.Xaml.Controls.ProgressRing)FindName("DetailLoadingIndicator");
            FooterGrid = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("FooterGrid");
            PreviousButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("PreviousButton");
            PagingText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("PagingText");
            NextButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("NextButton");
            Drawer = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)FindName("Drawer");
            DrawerName = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("DrawerName");
            DrawerEmail = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("DrawerEmail");
            DrawerMeta = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("DrawerMeta");
            DrawerStateBadge = (global::Microsoft.UI.Xaml.Controls.Border)FindName("DrawerStateBadge");
            DrawerState = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("DrawerState");
            DrawerTaskCount = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("DrawerTaskCount");
            ToggleMenuItem = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)FindName("ToggleMenuItem");
            DeleteMenuItem = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)FindName("DeleteMenuItem");
            CloseDrawerButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("CloseDrawerButton");
            ProfileTab = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ProfileTab");
            QuotaTab = (global::Microsoft.UI.Xaml.Controls.Button)FindName("QuotaTab");
            DrawerTasksTab = (global::Microsoft.UI.Xaml.Controls.Button)FindName("DrawerTasksTab");
            ProfilePane = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("ProfilePane");
            NameBox = (global::Microsoft.UI.Xaml.Controls.TextBox)FindName("NameBox");
            EmailBox = (global::Microsoft.UI.Xaml.Controls.TextBox)FindName("EmailBox");
            MigrationPanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("MigrationPanel");
            MigrationPasswordBox = (global::Microsoft.UI.Xaml.Controls.PasswordBox)FindName("MigrationPasswordBox");
            SaveProfileButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("SaveProfileButton");
            ResetPasswordButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ResetPasswordButton");
            GarmentManageSwitch = (global::Microsoft.UI.Xaml.Controls.ToggleSwitch)FindName("GarmentManageSwitch");
            GarmentManageHint = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("GarmentManageHint");
            SaveGarmentPermissionButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("SaveGarmentPermissionButton");
            BuyerShowManageSwitch = (global::Microsoft.UI.Xaml.Controls.ToggleSwitch)FindName("BuyerShowManageSwitch");
            BuyerShowManageHint = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("BuyerShowManageHint");
            SaveBuyerShowPermissionButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("SaveBuyerShowPermissionButton");
            QuotaPane = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("QuotaPane");
            QuotaLimitText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("QuotaLimitText");
            QuotaSpentText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("QuotaSpentText");
            QuotaReservedText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("QuotaReservedText");
            QuotaAvailableText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("QuotaAvailableText");
            LimitedRadio = (global::Microsoft.UI.Xaml.Controls.RadioButton)FindName("LimitedRadio");
            UnlimitedRadio = (global::Microsoft.UI.Xaml.Controls.RadioButton)FindName("UnlimitedRadio");
            QuotaBox = (global::Microsoft.UI.Xaml.Controls.TextBox)FindName("QuotaBox");
            QuotaPreview = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("QuotaPreview");
            QuotaFormula = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("QuotaFormula");
            SaveQuotaButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("SaveQuotaButton");
            DrawerTasksPane = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("DrawerTasksPane");
            DrawerJobsPanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("DrawerJobsPanel");
            OpenAllTasksButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("OpenAllTasksButton");
            DrawerAuditPane = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("DrawerAuditPane");
            AuditPanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("AuditPanel");
            BackToListButton.Click += OnBackToList;
            CreateButton.Click += OnCreate;
            ActiveViewButton.Click += OnActiveView;
            DeletedViewButton.Click += OnDeletedView;
            SearchBox.KeyDown += OnSearchKey;
            SearchButton.Click += OnSearch;
            StateBox.SelectionChanged += OnStateChanged;
            MemberSearchBox.KeyDown += OnMemberSearchKey;
            OwnerAccountPrevious.Click += OnPrevious;
            OwnerAccountNext.Click += OnNext;
            TaskProfileButton.Click += OnTaskProfile;
            TaskQuotaButton.Click += OnTaskQuota;
            TaskAuditButton.Click += OnTaskAudit;
            JobSearchBox.KeyDown += OnJobSearchKey;
            JobSearchButton.Click += OnJobSearch;
            ExtraFiltersButton.Click += OnExtraFilters;
            KindBox.SelectionChanged += OnJobFilterChanged;
            JobStateBox.SelectionChanged += OnJobFilterChanged;
            AllDaysItem.Click += OnJobDays;
            SevenDaysItem.Click += OnJobDays;
            ThirtyDaysItem.Click += OnJobDays;
            JobPreviousButton.Click += OnJobPrevious;
            JobNextButton.Click += OnJobNext;
            PreviousButton.Click += OnPrevious;
            NextButton.Click += OnNext;
            ToggleMenuItem.Click += OnToggle;
            DeleteMenuItem.Click += OnDelete;
            CloseDrawerButton.Click += OnCloseDrawer;
            ProfileTab.Click += OnProfileTab;
            QuotaTab.Click += OnQuotaTab;
            DrawerTasksTab.Click += OnDrawerTasksTab;
            SaveProfileButton.Click += OnProfile;
            ResetPasswordButton.Click += OnPassword;
            SaveGarmentPermissionButton.Click += OnGarmentPermission;
            SaveBuyerShowPermissionButton.Click += OnBuyerShowPermission;
            LimitedRadio.Checked += OnQuotaModeChanged;
            UnlimitedRadio.Checked += OnQuotaModeChanged;
            QuotaBox.TextChanged += OnQuotaTextChanged;
            SaveQuotaButton.Click += OnQuota;
            OpenAllTasksButton.Click += OnOpenAllTasks;
        }
    }
}
#pragma warning restore 1591
