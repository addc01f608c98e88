#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of SettingsPage that the XAML compiler generates from SettingsPage.xaml: the named elements and
// InitializeComponent, which loads the markup and hooks the handlers it names.
// Elements that have a handler but no name are reached from their nearest named parent.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Pages
{
    partial class SettingsPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid SettingsColumns;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ColumnDefinition SettingsSecondaryColumn;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel SettingsSecondaryPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border DialogPreviewCard;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GuideStatusText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock DataLocationStatus;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CancelDataLocationButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ChangeDataLocationButton;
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

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///src/Pages/SettingsPage.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);

            SettingsColumns = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("SettingsColumns");
            SettingsSecondaryColumn = (global::Microsoft.UI.Xaml.Controls.ColumnDefinition)FindName("SettingsSecondaryColumn");
            SettingsSecondaryPanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("SettingsSecondaryPanel");
            DialogPreviewCard = (global::Microsoft.UI.Xaml.Controls.Border)FindName("DialogPreviewCard");
            GuideStatusText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("GuideStatusText");
            DataLocationStatus = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("DataLocationStatus");
            CancelDataLocationButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("CancelDataLocationButton");
            ChangeDataLocationButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ChangeDataLocationButton");
            SettingsColumns.SizeChanged += OnSettingsColumnsSizeChanged;
            var element1 = (global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)DialogPreviewCard.Child).Children[1]).Children[0];
            element1.Click += OnPreviewDialogConfirm;
            var element2 = (global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)DialogPreviewCard.Child).Children[1]).Children[1];
            element2.Click += OnPreviewDialogDanger;
            var element3 = (global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)DialogPreviewCard.Child).Children[1]).Children[2];
            element3.Click += OnPreviewDialogMulti;
            var element4 = (global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)DialogPreviewCard.Child).Children[2]).Children[0];
            element4.Click += OnPreviewDialogError;
            var element5 = (global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)DialogPreviewCard.Child).Children[2]).Children[1];
            element5.Click += OnPreviewDialogWarning;
            var element6 = (global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)DialogPreviewCard.Child).Children[2]).Children[2];
            element6.Click += OnPreviewDialogSuccess;
            var element7 = (global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)DialogPreviewCard.Child).Children[2]).Children[3];
            element7.Click += OnPreviewDialogInfo;
            var element8 = (global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.Border)SettingsSecondaryPanel.Children[1]).Child).Children[1];
            element8.Click += OnOpenGuide;
            var element9 = (global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.Border)SettingsSecondaryPanel.Children[2]).Child).Children[2]).Children[1];
            element9.Click += OnShowReleaseIntro;
            CancelDataLocationButton.Click += OnCancelDataDirectory;
            ChangeDataLocationButton.Click += OnPickDataDirectory;
            var element10 = (global::Microsoft.UI.Xaml.Controls.TextBox)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.Border)((global::Microsoft.UI.Xaml.Controls.StackPanel)SettingsColumns.Children[1]).Children[0]).Child).Children[1];
            element10.LostFocus += OnOutputDirectoryLostFocus;
            var element11 = (global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.Border)((global::Microsoft.UI.Xaml.Controls.StackPanel)SettingsColumns.Children[1]).Children[0]).Child).Children[2]).Children[0];
            element11.Click += OnPickOutputDirectory;
            var element12 = (global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.Border)((global::Microsoft.UI.Xaml.Controls.StackPanel)SettingsColumns.Children[1]).Children[1]).Child).Children[4]).Children[1];
            element12.Click += OnPhotoFinish;
            var element13 = (global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.Border)((global::Microsoft.UI.Xaml.Controls.StackPanel)SettingsColumns.Children[1]).Children[1]).Child).Children[4]).Children[2];
            element13.Click += OnEditFramingMix;
            var element14 = (global::Microsoft.UI.Xaml.Controls.RadioButton)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.Border)((global::Microsoft.UI.Xaml.Controls.StackPanel)SettingsColumns.Children[1]).Children[2]).Child).Children[2]).Children[0];
            element14.Checked += OnDefaultOptionChecked;
            var element15 = (global::Microsoft.UI.Xaml.Controls.RadioButton)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.Border)((global::Microsoft.UI.Xaml.Controls.StackPanel)SettingsColumns.Children[1]).Children[2]).Child).Children[2]).Children[1];
            element15.Checked += OnDefaultOptionChecked;
            var element16 = (global::Microsoft.UI.Xaml.Controls.RadioButton)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.Border)((global::Microsoft.UI.Xaml.Controls.StackPanel)SettingsColumns.Children[1]).Children[2]).Child).Children[4]).Children[0];
            element16.Checked += OnDefaultOptionChecked;
            var element17 = (global::Microsoft.UI.Xaml.Controls.RadioButton)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.Border)((global::Microsoft.UI.Xaml.Controls.StackPanel)SettingsColumns.Children[1]).Children[2]).Child).Children[4]).Children[1];
            element17.Checked += OnDefaultOptionChecked;
            var element18 = (global::Microsoft.UI.Xaml.Controls.RadioButton)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.Border)((global::Microsoft.UI.Xaml.Controls.StackPanel)SettingsColumns.Children[1]).Children[2]).Child).Children[6]).Children[0];
            element18.Checked += OnDefaultOptionChecked;
            var element19 = (global::Microsoft.UI.Xaml.Controls.RadioButton)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.Border)((global::Microsoft.UI.Xaml.Controls.StackPanel)SettingsColumns.Children[1]).Children[2]).Child).Children[6]).Children[1];
            element19.Checked += OnDefaultOptionChecked;
            var element20 = (global::Microsoft.UI.Xaml.Controls.RadioButton)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.Border)((global::Microsoft.UI.Xaml.Controls.StackPanel)SettingsColumns.Children[1]).Children[2]).Child).Children[8]).Children[0];
            element20.Checked += OnDefaultOptionChecked;
            var element21 = (global::Microsoft.UI.Xaml.Controls.RadioButton)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.Border)((global::Microsoft.UI.Xaml.Controls.StackPanel)SettingsColumns.Children[1]).Children[2]).Child).Children[8]).Children[1];
            element21.Checked += OnDefaultOptionChecked;
            // The bindings the markup's x:Bind would compile: its {Binding} paths start at the page.
            DataContext = this;
        }
    }
}
#pragma warning restore 1591
