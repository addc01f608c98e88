#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of PhotoBatchPage that the XAML compiler generates from PhotoBatchPage.xaml: the named elements and
// InitializeComponent, which loads the markup and hooks the handlers it names.
// Elements that have a handler but no name are reached from their nearest named parent.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Pages
{
    partial class PhotoBatchPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.GridView BatchGrid;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock EmptyText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock StatusText;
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

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///src/Pages/PhotoBatchPage.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);

            BatchGrid = (global::Microsoft.UI.Xaml.Controls.GridView)FindName("BatchGrid");
            EmptyText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("EmptyText");
            StatusText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("StatusText");
            BatchGrid.ItemClick += OnBatchClick;
            var element1 = (global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.Grid)((global::Microsoft.UI.Xaml.Controls.Grid)this.Content).Children[3]).Children[1];
            element1.Click += OnCreateBatch;
        }
    }
}
#pragma warning restore 1591
