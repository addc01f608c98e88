#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of QianchuanMaterialPage that the XAML compiler generates from QianchuanMaterialPage.xaml: the named elements and
// InitializeComponent, which loads the markup and hooks the handlers it names.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Pages
{
    partial class QianchuanMaterialPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock AccessText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox SearchBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox SortBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button LoadProductsButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock StatusText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CountText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer ProductScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel ProductList;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PrevButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock PageText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button NextButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel DetailHeader;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel SourcePanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel ActionPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock OutputTitle;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button RefreshOutputsButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock OutputNote;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.GridView OutputGrid;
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

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///src/Pages/QianchuanMaterialPage.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);

            AccessText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("AccessText");
            SearchBox = (global::Microsoft.UI.Xaml.Controls.TextBox)FindName("SearchBox");
            SortBox = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("SortBox");
            LoadProductsButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("LoadProductsButton");
            StatusText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("StatusText");
            CountText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("CountText");
            ProductScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)FindName("ProductScroll");
            ProductList = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("ProductList");
            PrevButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("PrevButton");
            PageText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("PageText");
            NextButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("NextButton");
            DetailHeader = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("DetailHeader");
            SourcePanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("SourcePanel");
            ActionPanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("ActionPanel");
            OutputTitle = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("OutputTitle");
            RefreshOutputsButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("RefreshOutputsButton");
            OutputNote = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("OutputNote");
            OutputGrid = (global::Microsoft.UI.Xaml.Controls.GridView)FindName("OutputGrid");
            SearchBox.TextChanged += OnSearchChanged;
            SortBox.SelectionChanged += OnSortChanged;
            LoadProductsButton.Click += OnLoadProducts;
            PrevButton.Click += OnPrevPage;
            NextButton.Click += OnNextPage;
            RefreshOutputsButton.Click += OnRefreshOutputs;
            OutputGrid.ItemClick += OnOutputClick;
        }
    }
}
#pragma warning restore 1591
