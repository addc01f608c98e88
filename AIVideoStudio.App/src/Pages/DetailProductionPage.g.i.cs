#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of DetailProductionPage that the XAML compiler generates from DetailProductionPage.xaml: the named elements and
// InitializeComponent, which loads the markup and hooks the handlers it names.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Pages
{
    partial class DetailProductionPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock AccountHint;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button AddFoldersButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox BatchTemplatePicker;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ApplyTemplateButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button TemplateEditorButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button BrandSettingsButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button MainImageSettingsButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button MediaSettingsButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button MainImageLogoButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CompactButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ClearButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.CheckBox SelectAllCheckBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button IdentifyBatchButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button TrimBatchButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button RunButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ResumeButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock PriceNoteText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock FeeCapText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock PageStatus;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel ProgressArea;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ProgressBar BatchProgress;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock BatchProgressText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ItemsRepeater ProductList;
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

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///src/Pages/DetailProductionPage.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);

            AccountHint = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("AccountHint");
            AddFoldersButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("AddFoldersButton");
            BatchTemplatePicker = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("BatchTemplatePicker");
            ApplyTemplateButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ApplyTemplateButton");
            TemplateEditorButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("TemplateEditorButton");
            BrandSettingsButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("BrandSettingsButton");
            MainImageSettingsButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("MainImageSettingsButton");
            MediaSettingsButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("MediaSettingsButton");
            MainImageLogoButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("MainImageLogoButton");
            CompactButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("CompactButton");
            ClearButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ClearButton");
            SelectAllCheckBox = (global::Microsoft.UI.Xaml.Controls.CheckBox)FindName("SelectAllCheckBox");
            IdentifyBatchButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("IdentifyBatchButton");
            TrimBatchButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("TrimBatchButton");
            RunButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("RunButton");
            ResumeButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ResumeButton");
            PriceNoteText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("PriceNoteText");
            FeeCapText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("FeeCapText");
            PageStatus = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("PageStatus");
            ProgressArea = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("ProgressArea");
            BatchProgress = (global::Microsoft.UI.Xaml.Controls.ProgressBar)FindName("BatchProgress");
            BatchProgressText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("BatchProgressText");
            ProductList = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)FindName("ProductList");

            AddFoldersButton.Click += OnAddFoldersClick;
            BatchTemplatePicker.SelectionChanged += OnBatchTemplateChanged;
            ApplyTemplateButton.Click += OnApplyTemplate;
            TemplateEditorButton.Click += OnTemplateEditorClick;
            BrandSettingsButton.Click += BrandSettingsClick;
            MainImageSettingsButton.Click += MainImageSettingsClick;
            MediaSettingsButton.Click += OnMediaSettingsClick;
            MainImageLogoButton.Click += OnMainImageLogoClick;
            CompactButton.Click += OnToggleCompact;
            ClearButton.Click += OnClear;
            SelectAllCheckBox.Click += OnSelectAllClick;
            IdentifyBatchButton.Click += OnIdentifySelected;
            TrimBatchButton.Click += OnTrimBatchClick;
            RunButton.Click += OnRunSelected;
            ResumeButton.Click += OnResumePending;
        }

        /// <summary>
        /// Connect(): the markup's handlers are hooked in InitializeComponent, so there is nothing to connect here.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void Connect(int connectionId, object target)
        {
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target) => null;
    }
}
