#pragma warning disable 1591
//------------------------------------------------------------------------------
// The update steps of LongVideoWorkspace's root binding (obj1): one method per bound path, each
// writing the value to the elements that LongVideoWorkspace.xaml binds to it; a visibility goes
// through the page's BoolToVisibility converter (LookupConverter), as compiled bindings look it up.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Controls
{
    partial class LongVideoWorkspace
    {
        partial class LongVideoWorkspace_obj1_Bindings
        {
            private void Update_Settings(global::AIVideoStudio.App.ViewModels.SettingsViewModel obj, int phase)
            {
                if (obj is not null && (phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj129.SelectedIndex = obj.VideoResolutionIndex;
                }
            }
            private void Update_Project_HasPlan(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj5, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj6, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", null));
                }
            }
            private void Update_Project_AnalysisIdentityLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj7.Text = obj ?? "";
                }
            }
            private void Update_Project_HasIdentityWarning(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj8, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Project_HasMissingLook(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj9, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Project_GenerationStatus(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj10.Text = obj ?? "";
                }
            }
            private void Update_Project_Segments(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.Controls.LongVideoSegmentItem> obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj11.ItemsSource = obj;
                }
            }
            private void Update_Project_LookWarningText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj23.Text = obj ?? "";
                }
            }
            private void Update_Project_IdentityWarningText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj24.Text = obj ?? "";
                }
            }
            private void Update_Project_PlanSummary(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj26.Text = obj ?? "";
                }
            }
            private void Update_Project_ReferenceVideoDurationLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj27.Text = obj ?? "";
                }
            }
            private void Update_Project_ImageCountLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj28.Text = obj ?? "";
                }
            }
            private void Update_Project_HasImages(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj29, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj30, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", null));
                }
            }
            private void Update_Project_HasReferenceVideo(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj31, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj32, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj78, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj123, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj124, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", null));
                }
            }
            private void Update_Project_AnalysisSummary(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj33.Text = obj ?? "";
                }
            }
            private void Update_Project_AnalysisBadgeText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj34.Text = obj ?? "";
                }
            }
            private void Update_Project_CanEditNarration(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj35.IsEnabled = obj;
                }
            }
            private void Update_Project_NarrationSummary(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj36.Text = obj ?? "";
                }
            }
            private void Update_Project_AccessoriesLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj38.Text = obj ?? "";
                }
            }
            private void Update_Project_HasFinalOutput(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj42, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    this.obj73.IsEnabled = obj;
                }
            }
            private void Update_Project_FinalOutputLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj134.Text = obj ?? "";
                }
            }
            private void Update_Project_HasSelection(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj69, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj72, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", null));
                }
            }
            private void Update_Project_BackgroundActionLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj84.Content = obj;
                }
            }
            private void Update_Project_HasBackground(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj85, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj87, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj88, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Project_BackgroundSummary(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj86.Text = obj ?? "";
                }
            }
            private void Update_Project_BackgroundImagePath(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    XamlBindingSetters.Set_AIVideoStudio_App_Platform_AsyncImage_Path(this.obj88, obj, null);
                }
            }
            private void Update_Project_SubjectsSummary(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj89.Text = obj ?? "";
                }
            }
            private void Update_Project_HasSubjects(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj90, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Project_Subjects(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.Controls.LongVideoSubjectItem> obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj90.ItemsSource = obj;
                }
            }
            private void Update_Project_IdentityActionLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj101.Content = obj;
                }
            }
            private void Update_Project_HasIdentity(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj102, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj106, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj107, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Project_IdentitySummary(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj105.Text = obj ?? "";
                }
            }
            private void Update_Project_IdentityImagePath(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    XamlBindingSetters.Set_AIVideoStudio_App_Platform_AsyncImage_Path(this.obj107, obj, null);
                }
            }
            private void Update_Project_Images(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.Controls.LongVideoImageTile> obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj108.ItemsSource = obj;
                }
            }
            private void Update_Project_SelectedImageRole(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj116.Text = obj ?? "";
                }
            }
            private void Update_Project_SelectedImagePath(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    XamlBindingSetters.Set_AIVideoStudio_App_Platform_AsyncImage_Path(this.obj117, obj, null);
                }
            }
            private void Update_Project_ReferenceVideoLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj122.Text = obj ?? "";
                }
            }
            private void Update_Project_ReferenceVideoMetaLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj125.Text = obj ?? "";
                }
            }
            private void Update_Project_IsBusy(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj130, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    this.obj130.IsActive = obj;
                }
            }
            private void Update_Project_AnalyzeButtonText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj131.Content = obj;
                }
            }
            private void Update_Project_CanAnalyze(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj131.IsEnabled = obj;
                }
            }
            private void Update_Project_GenerateButtonText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj132.Content = obj;
                }
            }
            private void Update_Project_CanGenerate(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj132.IsEnabled = obj;
                }
            }
            private void Update_Project_SegmentCountLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.obj133.Text = obj ?? "";
                }
            }
        }
    }
}
#pragma warning restore 1591
