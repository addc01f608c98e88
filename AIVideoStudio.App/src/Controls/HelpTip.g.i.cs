#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of HelpTip that the XAML compiler generates from HelpTip.xaml: the named element and
// InitializeComponent, which loads the markup and hooks the handler it names.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Controls
{
    partial class HelpTip : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button HelpButton;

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

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///src/Controls/HelpTip.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);

            HelpButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("HelpButton");
            HelpButton.Click += OnHelpClick;
        }
    }
}
#pragma warning restore 1591
