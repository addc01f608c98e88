#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of ModelLibraryPage that the XAML compiler generates from ModelLibraryPage.xaml: the named elements and
// InitializeComponent, which loads the markup and hooks the handlers it names.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Pages
{
    partial class ModelLibraryPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock Heading;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button RefreshButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CreateButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PortraitButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button DigitalHumanButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox Search;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox IdentityKindFilter;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox LibrarySource;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox GenderFilter;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox StyleFilter;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox GroomingFilter;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ProgressRing ModelLoading;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock Status;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock PortraitStatus;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ProgressBar PortraitProgress;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PortraitWait;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.GridView Gallery;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock Empty;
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

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///src/Pages/ModelLibraryPage.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);

            Heading = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("Heading");
            RefreshButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("RefreshButton");
            CreateButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("CreateButton");
            PortraitButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("PortraitButton");
            DigitalHumanButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("DigitalHumanButton");
            Search = (global::Microsoft.UI.Xaml.Controls.TextBox)FindName("Search");
            IdentityKindFilter = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("IdentityKindFilter");
            LibrarySource = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("LibrarySource");
            GenderFilter = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("GenderFilter");
            StyleFilter = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("StyleFilter");
            GroomingFilter = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("GroomingFilter");
            ModelLoading = (global::Microsoft.UI.Xaml.Controls.ProgressRing)FindName("ModelLoading");
            Status = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("Status");
            PortraitStatus = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("PortraitStatus");
            PortraitProgress = (global::Microsoft.UI.Xaml.Controls.ProgressBar)FindName("PortraitProgress");
            PortraitWait = (global::Microsoft.UI.Xaml.Controls.Button)FindName("PortraitWait");
            Gallery = (global::Microsoft.UI.Xaml.Controls.GridView)FindName("Gallery");
            Empty = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("Empty");
            Unloaded += OnUnloaded;
            Loaded += OnLoaded;
            RefreshButton.Click += OnRefresh;
            CreateButton.Click += OnCreate;
            PortraitButton.Click += OnPortrait;
            DigitalHumanButton.Click += OnDigitalHuman;
            // Shown after ten minutes of waiting on an AI portrait (ShowPortraitState).
            PortraitWait.Click += (_, _) => StopPortraitWaitAsync();
            Search.TextChanged += OnSearch;
            IdentityKindFilter.SelectionChanged += OnIdentityKindChanged;
            LibrarySource.SelectionChanged += OnSourceChanged;
            GenderFilter.SelectionChanged += OnGenderChanged;
            StyleFilter.SelectionChanged += OnStyleChanged;
            GroomingFilter.SelectionChanged += OnGroomingChanged;
            Gallery.SelectionChanged += OnSelectionChanged;
            // The binding the markup's x:Bind would compile.
            Gallery.ItemsSource = VisibleModels;
            // A card's "⋯" button opens its menu, as the template's Click="OnMenu" would.
            Gallery.ContainerContentChanging += (_, args) =>
            {
                if ((args.ItemContainer.ContentTemplateRoot as global::Microsoft.UI.Xaml.FrameworkElement)?.FindName("ModelActionsButton") is not global::Microsoft.UI.Xaml.Controls.Button menu) return;
                menu.Click -= OnMenu;
                menu.Click += OnMenu;
            };
        }

        // The handlers are hooked in InitializeComponent, so the markup has no connection ids to connect.
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        public void Connect(int connectionId, object target) { }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target) => null;
    }
}
#pragma warning restore 1591
