#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of DouyinPage that the XAML compiler generates from DouyinPage.xaml: the named elements and
// InitializeComponent, which loads the markup and hooks the handlers it names.
// Elements that have a handler but no name are reached from their nearest named parent.
// The handlers inside the DownloadedAssetTemplate data template are hooked as each container is filled,
// as the generated connector does per template instance.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Pages
{
    partial class DouyinPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox LinkBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PasteButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button DownloadButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ProgressBar Progress;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock Status;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border ResultCard;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ResultText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button UseAsReferenceButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button OpenResultFolderButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock EmptyHint;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ListView FileList;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.WebView2 SnifferView;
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

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///src/Pages/DouyinPage.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);

            LinkBox = (global::Microsoft.UI.Xaml.Controls.TextBox)FindName("LinkBox");
            PasteButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("PasteButton");
            DownloadButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("DownloadButton");
            Progress = (global::Microsoft.UI.Xaml.Controls.ProgressBar)FindName("Progress");
            Status = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("Status");
            ResultCard = (global::Microsoft.UI.Xaml.Controls.Border)FindName("ResultCard");
            ResultText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("ResultText");
            UseAsReferenceButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("UseAsReferenceButton");
            OpenResultFolderButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("OpenResultFolderButton");
            EmptyHint = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("EmptyHint");
            FileList = (global::Microsoft.UI.Xaml.Controls.ListView)FindName("FileList");
            SnifferView = (global::Microsoft.UI.Xaml.Controls.WebView2)FindName("SnifferView");
            PasteButton.Click += OnPasteFromClipboard;
            DownloadButton.Click += OnDownload;
            UseAsReferenceButton.Click += OnUseAsReference;
            OpenResultFolderButton.Click += OnOpenResultFolder;
            var element1 = (global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.Grid)((global::Microsoft.UI.Xaml.Controls.Grid)this.Content).Children[6]).Children[0];
            element1.Click += OnRefreshList;
            FileList.ContainerContentChanging += (_, args) =>
            {
                if (args.ItemContainer.ContentTemplateRoot is not global::Microsoft.UI.Xaml.Controls.Border { Child: global::Microsoft.UI.Xaml.Controls.Grid card }) return;
                // Recycled containers keep their template root, so each handler is removed before it is added.
                card.DoubleTapped -= OnPlayExisting;
                card.DoubleTapped += OnPlayExisting;
                var actions = ((global::Microsoft.UI.Xaml.Controls.StackPanel)card.Children[2]).Children;
                ((global::Microsoft.UI.Xaml.Controls.Button)actions[0]).Click -= OnUseExistingAsReference;
                ((global::Microsoft.UI.Xaml.Controls.Button)actions[0]).Click += OnUseExistingAsReference;
                ((global::Microsoft.UI.Xaml.Controls.Button)actions[1]).Click -= OnOpenExistingFolder;
                ((global::Microsoft.UI.Xaml.Controls.Button)actions[1]).Click += OnOpenExistingFolder;
            };
        }
    }
}
#pragma warning restore 1591
