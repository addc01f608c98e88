#pragma warning disable 1591
//------------------------------------------------------------------------------
// The x:Bind support that the XAML compiler generates for LongVideoWorkspace: the setters and the
// interface its binding classes use, and the change tracking of its root binding (obj1), whose
// ComboBox (obj129) writes the video resolution back two-way.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Controls
{
    partial class LongVideoWorkspace
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        private static class XamlBindingSetters
        {
            public static void Set_AIVideoStudio_App_Platform_AsyncImage_Path(global::Microsoft.UI.Xaml.DependencyObject obj, global::System.String value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                value = targetNullValue;
                }
                global::AIVideoStudio.App.Platform.AsyncImage.SetPath(obj, value);
            }

            public static void Set_Microsoft_UI_Xaml_FrameworkElement_Tag(global::Microsoft.UI.Xaml.FrameworkElement obj, global::System.Object value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                value = (global::System.Object) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Object), targetNullValue);
                }
                obj.Tag = value;
            }

            public static void Set_Microsoft_UI_Xaml_UIElement_Visibility(global::Microsoft.UI.Xaml.UIElement obj, global::Microsoft.UI.Xaml.Visibility value)
            {
                obj.Visibility = value;
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private interface ILongVideoWorkspace_Bindings
        {
            void Initialize();
            void Update();
            void StopTracking();
            void DisconnectUnloadedObject(int connectionId);
        }

        partial class LongVideoWorkspace_obj1_Bindings
        {
            private void UpdateTwoWay_129_SelectedIndex()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.Settings != null)
                        {
                            this.dataRoot.Settings.VideoResolutionIndex = this.obj129.SelectedIndex;
                        }
                    }
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private class LongVideoWorkspace_obj1_BindingsTracking
            {
                global::System.WeakReference<LongVideoWorkspace_obj1_Bindings> weakRefToBindingObj;

                public LongVideoWorkspace_obj1_BindingsTracking(LongVideoWorkspace_obj1_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<LongVideoWorkspace_obj1_Bindings>(obj);
                }

                public LongVideoWorkspace_obj1_Bindings TryGetBindingObject()
                {
                    LongVideoWorkspace_obj1_Bindings bindingObj = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObj);
                        if (bindingObj == null)
                        {
                            weakRefToBindingObj = null;
                            ReleaseAllListeners();
                        }
                    }
                    return bindingObj;
                }

                public void ReleaseAllListeners()
                {
                    UpdateChildListeners_(null);
                    UpdateChildListeners_Project(null);
                }

                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    var bindingObj = this.TryGetBindingObject();
                    if (bindingObj != null)
                    {
                        string propName = e.PropertyName;
                        global::AIVideoStudio.App.Controls.LongVideoWorkspace obj = sender as global::AIVideoStudio.App.Controls.LongVideoWorkspace;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (obj != null)
                            {
                                bindingObj.Update_Project(obj.Project, DATA_CHANGED);
                                bindingObj.Update_Settings(obj.Settings, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            switch (propName)
                            {
                                case "Project":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_Project(obj.Project, DATA_CHANGED);
                                    }
                                    break;
                                case "Settings":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_Settings(obj.Settings, DATA_CHANGED);
                                    }
                                    break;
                            }
                        }
                    }
                }

                public void UpdateChildListeners_(global::AIVideoStudio.App.Controls.LongVideoWorkspace obj)
                {
                    var bindingObj = this.TryGetBindingObject();
                    if (bindingObj != null)
                    {
                        if (bindingObj.dataRoot != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)bindingObj.dataRoot).PropertyChanged -= PropertyChanged_;
                        }
                        if (obj != null)
                        {
                            bindingObj.dataRoot = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_;
                        }
                    }
                }

                private global::AIVideoStudio.App.Controls.LongVideoWorkspaceViewModel cache_Project = null;

                public void PropertyChanged_Project(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    var bindingObj = this.TryGetBindingObject();
                    if (bindingObj != null)
                    {
                        string propName = e.PropertyName;
                        global::AIVideoStudio.App.Controls.LongVideoWorkspaceViewModel obj = sender as global::AIVideoStudio.App.Controls.LongVideoWorkspaceViewModel;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (obj != null)
                            {
                                bindingObj.Update_Project_HasPlan(obj.HasPlan, DATA_CHANGED);
                                bindingObj.Update_Project_AnalysisIdentityLabel(obj.AnalysisIdentityLabel, DATA_CHANGED);
                                bindingObj.Update_Project_HasIdentityWarning(obj.HasIdentityWarning, DATA_CHANGED);
                                bindingObj.Update_Project_HasMissingLook(obj.HasMissingLook, DATA_CHANGED);
                                bindingObj.Update_Project_GenerationStatus(obj.GenerationStatus, DATA_CHANGED);
                                bindingObj.Update_Project_Segments(obj.Segments, DATA_CHANGED);
                                bindingObj.Update_Project_LookWarningText(obj.LookWarningText, DATA_CHANGED);
                                bindingObj.Update_Project_IdentityWarningText(obj.IdentityWarningText, DATA_CHANGED);
                                bindingObj.Update_Project_PlanSummary(obj.PlanSummary, DATA_CHANGED);
                                bindingObj.Update_Project_ReferenceVideoDurationLabel(obj.ReferenceVideoDurationLabel, DATA_CHANGED);
                                bindingObj.Update_Project_ImageCountLabel(obj.ImageCountLabel, DATA_CHANGED);
                                bindingObj.Update_Project_HasImages(obj.HasImages, DATA_CHANGED);
                                bindingObj.Update_Project_HasReferenceVideo(obj.HasReferenceVideo, DATA_CHANGED);
                                bindingObj.Update_Project_AnalysisSummary(obj.AnalysisSummary, DATA_CHANGED);
                                bindingObj.Update_Project_AnalysisBadgeText(obj.AnalysisBadgeText, DATA_CHANGED);
                                bindingObj.Update_Project_CanEditNarration(obj.CanEditNarration, DATA_CHANGED);
                                bindingObj.Update_Project_NarrationSummary(obj.NarrationSummary, DATA_CHANGED);
                                bindingObj.Update_Project_AccessoriesLabel(obj.AccessoriesLabel, DATA_CHANGED);
                                bindingObj.Update_Project_HasFinalOutput(obj.HasFinalOutput, DATA_CHANGED);
                                bindingObj.Update_Project_FinalOutputLabel(obj.FinalOutputLabel, DATA_CHANGED);
                                bindingObj.Update_Project_HasSelection(obj.HasSelection, DATA_CHANGED);
                                bindingObj.Update_Project_BackgroundActionLabel(obj.BackgroundActionLabel, DATA_CHANGED);
                                bindingObj.Update_Project_HasBackground(obj.HasBackground, DATA_CHANGED);
                                bindingObj.Update_Project_BackgroundSummary(obj.BackgroundSummary, DATA_CHANGED);
                                bindingObj.Update_Project_BackgroundImagePath(obj.BackgroundImagePath, DATA_CHANGED);
                                bindingObj.Update_Project_SubjectsSummary(obj.SubjectsSummary, DATA_CHANGED);
                                bindingObj.Update_Project_HasSubjects(obj.HasSubjects, DATA_CHANGED);
                                bindingObj.Update_Project_Subjects(obj.Subjects, DATA_CHANGED);
                                bindingObj.Update_Project_IdentityActionLabel(obj.IdentityActionLabel, DATA_CHANGED);
                                bindingObj.Update_Project_HasIdentity(obj.HasIdentity, DATA_CHANGED);
                                bindingObj.Update_Project_IdentitySummary(obj.IdentitySummary, DATA_CHANGED);
                                bindingObj.Update_Project_IdentityImagePath(obj.IdentityImagePath, DATA_CHANGED);
                                bindingObj.Update_Project_Images(obj.Images, DATA_CHANGED);
                                bindingObj.Update_Project_SelectedImageRole(obj.SelectedImageRole, DATA_CHANGED);
                                bindingObj.Update_Project_SelectedImagePath(obj.SelectedImagePath, DATA_CHANGED);
                                bindingObj.Update_Project_ReferenceVideoLabel(obj.ReferenceVideoLabel, DATA_CHANGED);
                                bindingObj.Update_Project_ReferenceVideoMetaLabel(obj.ReferenceVideoMetaLabel, DATA_CHANGED);
                                bindingObj.Update_Project_IsBusy(obj.IsBusy, DATA_CHANGED);
                                bindingObj.Update_Project_AnalyzeButtonText(obj.AnalyzeButtonText, DATA_CHANGED);
                                bindingObj.Update_Project_CanAnalyze(obj.CanAnalyze, DATA_CHANGED);
                                bindingObj.Update_Project_GenerateButtonText(obj.GenerateButtonText, DATA_CHANGED);
                                bindingObj.Update_Project_CanGenerate(obj.CanGenerate, DATA_CHANGED);
                                bindingObj.Update_Project_SegmentCountLabel(obj.SegmentCountLabel, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            switch (propName)
                            {
                            case "HasPlan":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_HasPlan(obj.HasPlan, DATA_CHANGED);
                                }
                                break;
                            case "AnalysisIdentityLabel":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_AnalysisIdentityLabel(obj.AnalysisIdentityLabel, DATA_CHANGED);
                                }
                                break;
                            case "HasIdentityWarning":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_HasIdentityWarning(obj.HasIdentityWarning, DATA_CHANGED);
                                }
                                break;
                            case "HasMissingLook":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_HasMissingLook(obj.HasMissingLook, DATA_CHANGED);
                                }
                                break;
                            case "GenerationStatus":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_GenerationStatus(obj.GenerationStatus, DATA_CHANGED);
                                }
                                break;
                            case "Segments":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_Segments(obj.Segments, DATA_CHANGED);
                                }
                                break;
                            case "LookWarningText":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_LookWarningText(obj.LookWarningText, DATA_CHANGED);
                                }
                                break;
                            case "IdentityWarningText":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_IdentityWarningText(obj.IdentityWarningText, DATA_CHANGED);
                                }
                                break;
                            case "PlanSummary":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_PlanSummary(obj.PlanSummary, DATA_CHANGED);
                                }
                                break;
                            case "ReferenceVideoDurationLabel":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_ReferenceVideoDurationLabel(obj.ReferenceVideoDurationLabel, DATA_CHANGED);
                                }
                                break;
                            case "ImageCountLabel":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_ImageCountLabel(obj.ImageCountLabel, DATA_CHANGED);
                                }
                                break;
                            case "HasImages":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_HasImages(obj.HasImages, DATA_CHANGED);
                                }
                                break;
                            case "HasReferenceVideo":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_HasReferenceVideo(obj.HasReferenceVideo, DATA_CHANGED);
                                }
                                break;
                            case "AnalysisSummary":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_AnalysisSummary(obj.AnalysisSummary, DATA_CHANGED);
                                }
                                break;
                            case "AnalysisBadgeText":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_AnalysisBadgeText(obj.AnalysisBadgeText, DATA_CHANGED);
                                }
                                break;
                            case "CanEditNarration":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_CanEditNarration(obj.CanEditNarration, DATA_CHANGED);
                                }
                                break;
                            case "NarrationSummary":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_NarrationSummary(obj.NarrationSummary, DATA_CHANGED);
                                }
                                break;
                            case "AccessoriesLabel":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_AccessoriesLabel(obj.AccessoriesLabel, DATA_CHANGED);
                                }
                                break;
                            case "HasFinalOutput":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_HasFinalOutput(obj.HasFinalOutput, DATA_CHANGED);
                                }
                                break;
                            case "FinalOutputLabel":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_FinalOutputLabel(obj.FinalOutputLabel, DATA_CHANGED);
                                }
                                break;
                            case "HasSelection":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_HasSelection(obj.HasSelection, DATA_CHANGED);
                                }
                                break;
                            case "BackgroundActionLabel":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_BackgroundActionLabel(obj.BackgroundActionLabel, DATA_CHANGED);
                                }
                                break;
                            case "HasBackground":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_HasBackground(obj.HasBackground, DATA_CHANGED);
                                }
                                break;
                            case "BackgroundSummary":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_BackgroundSummary(obj.BackgroundSummary, DATA_CHANGED);
                                }
                                break;
                            case "BackgroundImagePath":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_BackgroundImagePath(obj.BackgroundImagePath, DATA_CHANGED);
                                }
                                break;
                            case "SubjectsSummary":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_SubjectsSummary(obj.SubjectsSummary, DATA_CHANGED);
                                }
                                break;
                            case "HasSubjects":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_HasSubjects(obj.HasSubjects, DATA_CHANGED);
                                }
                                break;
                            case "Subjects":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_Subjects(obj.Subjects, DATA_CHANGED);
                                }
                                break;
                            case "IdentityActionLabel":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_IdentityActionLabel(obj.IdentityActionLabel, DATA_CHANGED);
                                }
                                break;
                            case "HasIdentity":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_HasIdentity(obj.HasIdentity, DATA_CHANGED);
                                }
                                break;
                            case "IdentitySummary":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_IdentitySummary(obj.IdentitySummary, DATA_CHANGED);
                                }
                                break;
                            case "IdentityImagePath":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_IdentityImagePath(obj.IdentityImagePath, DATA_CHANGED);
                                }
                                break;
                            case "Images":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_Images(obj.Images, DATA_CHANGED);
                                }
                                break;
                            case "SelectedImageRole":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_SelectedImageRole(obj.SelectedImageRole, DATA_CHANGED);
                                }
                                break;
                            case "SelectedImagePath":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_SelectedImagePath(obj.SelectedImagePath, DATA_CHANGED);
                                }
                                break;
                            case "ReferenceVideoLabel":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_ReferenceVideoLabel(obj.ReferenceVideoLabel, DATA_CHANGED);
                                }
                                break;
                            case "ReferenceVideoMetaLabel":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_ReferenceVideoMetaLabel(obj.ReferenceVideoMetaLabel, DATA_CHANGED);
                                }
                                break;
                            case "IsBusy":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_IsBusy(obj.IsBusy, DATA_CHANGED);
                                }
                                break;
                            case "AnalyzeButtonText":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_AnalyzeButtonText(obj.AnalyzeButtonText, DATA_CHANGED);
                                }
                                break;
                            case "CanAnalyze":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_CanAnalyze(obj.CanAnalyze, DATA_CHANGED);
                                }
                                break;
                            case "GenerateButtonText":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_GenerateButtonText(obj.GenerateButtonText, DATA_CHANGED);
                                }
                                break;
                            case "CanGenerate":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_CanGenerate(obj.CanGenerate, DATA_CHANGED);
                                }
                                break;
                            case "SegmentCountLabel":
                                if (obj != null)
                                {
                                    bindingObj.Update_Project_SegmentCountLabel(obj.SegmentCountLabel, DATA_CHANGED);
                                }
                                break;
                            }
                        }
                    }
                }

                public void UpdateChildListeners_Project(global::AIVideoStudio.App.Controls.LongVideoWorkspaceViewModel obj)
                {
                    if (obj != cache_Project)
                    {
                        if (cache_Project != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_Project).PropertyChanged -= PropertyChanged_Project;
                            cache_Project = null;
                        }
                        if (obj != null)
                        {
                            cache_Project = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_Project;
                        }
                    }
                }

                public void RegisterTwoWayListener_129(global::Microsoft.UI.Xaml.Controls.ComboBox sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (sender, prop) =>
                    {
                        var bindingObj = this.TryGetBindingObject();
                        if (bindingObj != null)
                        {
                            bindingObj.UpdateTwoWay_129_SelectedIndex();
                        }
                    });
                }
            }
        }
    }
}
#pragma warning restore 1591
