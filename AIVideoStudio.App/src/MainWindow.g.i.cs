#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of MainWindow that the XAML compiler generates from MainWindow.xaml: the named elements
// and InitializeComponent, which loads the markup and hooks the handler it names. A Window is no
// FrameworkElement, so the names are looked up in its content.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App
{
    partial class MainWindow : global::Microsoft.UI.Xaml.Window
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid AppTitleBar;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Frame RootFrame;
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

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///src/MainWindow.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);

            var content = (global::Microsoft.UI.Xaml.FrameworkElement)Content;
            AppTitleBar = (global::Microsoft.UI.Xaml.Controls.Grid)content.FindName("AppTitleBar");
            RootFrame = (global::Microsoft.UI.Xaml.Controls.Frame)content.FindName("RootFrame");
            Closed += OnClosed;
        }
    }
}
#pragma warning restore 1591
