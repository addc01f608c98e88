#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of HistoryPage that the XAML compiler generates from HistoryPage.xaml: the named elements and
// InitializeComponent, which loads the markup and hooks the handlers it names.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Pages
{
    partial class HistoryPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock SyncText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RowDefinition ToolSecondRow;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ColumnDefinition ToolSearchColumn;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ColumnDefinition ToolKindColumn;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ColumnDefinition ToolStateColumn;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ColumnDefinition ToolDateColumn;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ColumnDefinition ToolRefreshColumn;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox SearchBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox KindFilter;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox StateFilter;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox DateFilter;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button RefreshButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock SelectionText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ContinueSelectedButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button DeleteSelectedButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button RunDraftsButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ColumnDefinition DetailColumn;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RowDefinition ListRow;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.RowDefinition DetailRow;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ListView HistoryList;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PreviousHistoryPage;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock HistoryPageText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button NextHistoryPage;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button MoreButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border DetailCard;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel DetailPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel DetailActions;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button SelectPageButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ClearSelectionButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button GenerateMissingButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ExportDiagnosticsButton;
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

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///src/Pages/HistoryPage.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);

            SyncText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("SyncText");
            ToolSecondRow = (global::Microsoft.UI.Xaml.Controls.RowDefinition)FindName("ToolSecondRow");
            ToolSearchColumn = (global::Microsoft.UI.Xaml.Controls.ColumnDefinition)FindName("ToolSearchColumn");
            ToolKindColumn = (global::Microsoft.UI.Xaml.Controls.ColumnDefinition)FindName("ToolKindColumn");
            ToolStateColumn = (global::Microsoft.UI.Xaml.Controls.ColumnDefinition)FindName("ToolStateColumn");
            ToolDateColumn = (global::Microsoft.UI.Xaml.Controls.ColumnDefinition)FindName("ToolDateColumn");
            ToolRefreshColumn = (global::Microsoft.UI.Xaml.Controls.ColumnDefinition)FindName("ToolRefreshColumn");
            SearchBox = (global::Microsoft.UI.Xaml.Controls.TextBox)FindName("SearchBox");
            KindFilter = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("KindFilter");
            StateFilter = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("StateFilter");
            DateFilter = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("DateFilter");
            RefreshButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("RefreshButton");
            SelectionText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("SelectionText");
            ContinueSelectedButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ContinueSelectedButton");
            DeleteSelectedButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("DeleteSelectedButton");
            RunDraftsButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("RunDraftsButton");
            DetailColumn = (global::Microsoft.UI.Xaml.Controls.ColumnDefinition)FindName("DetailColumn");
            ListRow = (global::Microsoft.UI.Xaml.Controls.RowDefinition)FindName("ListRow");
            DetailRow = (global::Microsoft.UI.Xaml.Controls.RowDefinition)FindName("DetailRow");
            HistoryList = (global::Microsoft.UI.Xaml.Controls.ListView)FindName("HistoryList");
            PreviousHistoryPage = (global::Microsoft.UI.Xaml.Controls.Button)FindName("PreviousHistoryPage");
            HistoryPageText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("HistoryPageText");
            NextHistoryPage = (global::Microsoft.UI.Xaml.Controls.Button)FindName("NextHistoryPage");
            MoreButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("MoreButton");
            DetailCard = (global::Microsoft.UI.Xaml.Controls.Border)FindName("DetailCard");
            DetailPanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("DetailPanel");
            DetailActions = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("DetailActions");
            SelectPageButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("SelectPageButton");
            ClearSelectionButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ClearSelectionButton");
            GenerateMissingButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("GenerateMissingButton");
            ExportDiagnosticsButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ExportDiagnosticsButton");
            SizeChanged += OnLayoutChanged;
            SearchBox.TextChanged += OnFilterChanged;
            KindFilter.SelectionChanged += OnFilterSelection;
            StateFilter.SelectionChanged += OnFilterSelection;
            DateFilter.SelectionChanged += OnFilterSelection;
            RefreshButton.Click += OnRefresh;
            SelectPageButton.Click += OnSelectPage;
            ClearSelectionButton.Click += OnClearSelection;
            ContinueSelectedButton.Click += OnContinueAll;
            DeleteSelectedButton.Click += OnDeleteSelected;
            GenerateMissingButton.Click += OnGenerateMissingAll;
            RunDraftsButton.Click += OnRunDrafts;
            ExportDiagnosticsButton.Click += ExportDiagnostics_Click;
            HistoryList.ItemClick += OnTaskClick;
            PreviousHistoryPage.Click += OnPreviousHistoryPage;
            NextHistoryPage.Click += OnNextHistoryPage;
            MoreButton.Click += OnLoadMore;
            // The rows use the runtime template (CreateHistoryEntryTemplate); the markup names none.
            HistoryList.ItemTemplate = CreateHistoryEntryTemplate();
            // That template names no handlers: each new row's right-tap menu, check box and thumbnail are hooked once.
            HistoryList.ContainerContentChanging += (_, args) =>
            {
                if (args.ItemContainer.ContentTemplateRoot is not global::Microsoft.UI.Xaml.Controls.Grid row || row.Tag is not null) return;
                row.Tag = HistoryList;
                row.RightTapped += (_, args) => ShowTaskContextMenu(row, args);
                foreach (var node in PrintCenterPage.Descendants(row))
                {
                    if (node is global::Microsoft.UI.Xaml.Controls.CheckBox box) box.Click += OnTaskCheckClick;
                    else if (node is global::Microsoft.UI.Xaml.Controls.Image image) image.DoubleTapped += OnListThumbnailDoubleTapped;
                }
            };
        }
    }
}
#pragma warning restore 1591
