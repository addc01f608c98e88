#pragma warning disable CS0105
using AIVideoStudio.App.Pages;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Windows.ApplicationModel.Resources;
using Microsoft.Windows.Storage.Pickers;
using System;
using System.Runtime.CompilerServices;
using System.Text;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.UI;
using Windows.UI.Text;
using WinRT;

namespace AIVideoStudio.App.Controls
{
    /// <summary>
    /// LongVideoWorkspace
    /// </summary>
    public sealed partial class LongVideoWorkspace : global::Microsoft.UI.Xaml.Controls.UserControl, global::System.ComponentModel.INotifyPropertyChanged, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        private class LongVideoWorkspace_obj111_Bindings :
            global::Microsoft.UI.Xaml.IDataTemplateExtension ,
            global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent,
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            ILongVideoWorkspace_Bindings
        {
            private global::AIVideoStudio.App.Controls.LongVideoImageTile dataRoot;
            private bool initialized;
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);
            private global::Microsoft.UI.Xaml.ResourceDictionary localResources;
            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;
            private bool removedDataContextHandler;

            private global::System.WeakReference obj111;
            private global::Microsoft.UI.Xaml.Controls.Button obj112;
            private global::Microsoft.UI.Xaml.Controls.Button obj113;
            private global::Microsoft.UI.Xaml.Controls.Image obj114;
            private global::Microsoft.UI.Xaml.Controls.Border obj115;

            private LongVideoWorkspace_obj111_BindingsTracking bindingsTracking;

            public LongVideoWorkspace_obj111_Bindings()
            {
                this.bindingsTracking = new LongVideoWorkspace_obj111_BindingsTracking(this);
            }

            // Update methods for each path node used in binding steps.
            private void Update_(global::AIVideoStudio.App.Controls.LongVideoImageTile obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_(obj);
                if (obj is not null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        this.Update_Path(obj.Path, phase);
                        this.Update_IsSelected(obj.IsSelected, phase);
                    }
                }
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    AIVideoStudio.App.Controls.LongVideoWorkspace.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj112, obj, null);
                    AIVideoStudio.App.Controls.LongVideoWorkspace.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj113, obj, null);
                }
            }
            private void Update_Path(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    AIVideoStudio.App.Controls.LongVideoWorkspace.XamlBindingSetters.Set_AIVideoStudio_App_Platform_AsyncImage_Path(this.obj114, obj, null);
                }
            }
            private void Update_IsSelected(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    AIVideoStudio.App.Controls.LongVideoWorkspace.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj115, (global::Microsoft.UI.Xaml.Visibility)((global::Microsoft.UI.Xaml.Data.IValueConverter)this.LookupConverter("BoolToVisibility")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }

            /// <summary>
            /// Connect()
            /// </summary>
            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                    case 111:
                        {
                            this.obj111 = new global::System.WeakReference(global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target));
                        }
                        break;
                    case 112:
                        {
                            this.obj112 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        }
                        break;
                    case 113:
                        {
                            this.obj113 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        }
                        break;
                    case 114:
                        {
                            this.obj114 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                        }
                        break;
                    case 115:
                        {
                            this.obj115 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                        }
                        break;
                    default:
                        break;
                }
            }
            /// <summary>
            /// GetBindingConnector(int connectionId, object target)
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
                return returnValue;
            }


            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (SetDataRoot(args.NewValue))
                {
                    this.Update();
                }
            }


            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotSupportedException();
            }

            /// <summary>
            /// ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            /// </summary>
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }

            public void ResetTemplate()
            {
                Recycle();
            }

            /// <summary>
            /// ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
            /// </summary>
            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                switch (phase)
                {
                    case 0:
                        nextPhase = -1;
                        this.SetDataRoot(item);
                        if (!removedDataContextHandler)
                        {
                            removedDataContextHandler = true;
                            if (obj111.Target is global::Microsoft.UI.Xaml.Controls.Grid element_obj111Disabled)
                            {
                                element_obj111Disabled.DataContextChanged -= this.DataContextChangedHandler;
                            }
                        }

                        initialized = true;
                        break;

                }
                Update_(global::WinRT.CastExtensions.As<global::AIVideoStudio.App.Controls.LongVideoImageTile>(item), 1 << (int)phase);
            }

            public void Recycle()
            {
                this.bindingsTracking.ReleaseAllListeners();
            }

            public void Initialize()
            {
                if (!initialized)
                {
                    this.Update();
                }
            }


            public void Update()
            {
                // Call update for every property that has x:bind.
                this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }

            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool SetDataRoot(global::System.Object newDataRoot)
            {
                this.bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    this.dataRoot = global::WinRT.CastExtensions.As<global::AIVideoStudio.App.Controls.LongVideoImageTile>(newDataRoot);
                    return true;
                }
                return false;
            }

            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                this.converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }

            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                if (this.localResources is null)
                {
                    this.converterLookupRoot.TryGetTarget(out var root);
                    this.localResources = root.Resources;
                    this.converterLookupRoot = null;
                }
                return this.localResources.ContainsKey(key) ? (global::Microsoft.UI.Xaml.Data.IValueConverter)this.localResources[key] : (global::Microsoft.UI.Xaml.Data.IValueConverter)global::Microsoft.UI.Xaml.Application.Current.Resources[key];
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private class LongVideoWorkspace_obj111_BindingsTracking
            {
                global::System.WeakReference<LongVideoWorkspace_obj111_Bindings> weakRefToBindingObj;

                public LongVideoWorkspace_obj111_BindingsTracking(LongVideoWorkspace_obj111_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<LongVideoWorkspace_obj111_Bindings>(obj);
                }

                public global::AIVideoStudio.App.Controls.LongVideoWorkspace.LongVideoWorkspace_obj111_Bindings TryGetBindingObject()
                {
                    global::AIVideoStudio.App.Controls.LongVideoWorkspace.LongVideoWorkspace_obj111_Bindings bindingObj = null;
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
                }

                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    var bindingObj = this.TryGetBindingObject();
                    if (bindingObj != null)
                    {
                        string propName = e.PropertyName;
                        global::AIVideoStudio.App.Controls.LongVideoImageTile dataRoot = sender as global::AIVideoStudio.App.Controls.LongVideoImageTile;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (dataRoot != null)
                            {
                                bindingObj.Update_Path(dataRoot.Path, LongVideoWorkspace_obj111_Bindings.DATA_CHANGED);
                                bindingObj.Update_IsSelected(dataRoot.IsSelected, LongVideoWorkspace_obj111_Bindings.DATA_CHANGED);
                            }
                            return;
                        }
                        switch (propName)
                        {
                            case "Path":
                                if (dataRoot != null)
                                {
                                    bindingObj.Update_Path(dataRoot.Path, LongVideoWorkspace_obj111_Bindings.DATA_CHANGED);
                                }
                                break;
                            case "IsSelected":
                                if (dataRoot != null)
                                {
                                    bindingObj.Update_IsSelected(dataRoot.IsSelected, LongVideoWorkspace_obj111_Bindings.DATA_CHANGED);
                                }
                                break;
                        }
                    }
                }


                public void UpdateChildListeners_(AIVideoStudio.App.Controls.LongVideoImageTile obj)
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
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        private partial class LongVideoWorkspace_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            ILongVideoWorkspace_Bindings
        {
            private global::AIVideoStudio.App.Controls.LongVideoWorkspace dataRoot;
            private bool initialized;
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);
            private global::Microsoft.UI.Xaml.ResourceDictionary localResources;
            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;

            private global::Microsoft.UI.Xaml.Controls.StackPanel obj5;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj6;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj7;
            private global::Microsoft.UI.Xaml.Controls.Border obj8;
            private global::Microsoft.UI.Xaml.Controls.Border obj9;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj10;
            private global::Microsoft.UI.Xaml.Controls.ItemsControl obj11;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj23;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj24;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj26;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj27;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj28;
            private global::Microsoft.UI.Xaml.Shapes.Ellipse obj29;
            private global::Microsoft.UI.Xaml.Shapes.Ellipse obj30;
            private global::Microsoft.UI.Xaml.Shapes.Ellipse obj31;
            private global::Microsoft.UI.Xaml.Shapes.Ellipse obj32;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj33;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj34;
            private global::Microsoft.UI.Xaml.Controls.Button obj35;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj36;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj38;
            private global::Microsoft.UI.Xaml.Controls.Grid obj42;
            private global::Microsoft.UI.Xaml.Controls.Grid obj69;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj72;
            private global::Microsoft.UI.Xaml.Controls.Button obj73;
            private global::Microsoft.UI.Xaml.Controls.Button obj78;
            private global::Microsoft.UI.Xaml.Controls.Border obj83;
            private global::Microsoft.UI.Xaml.Controls.Button obj84;
            private global::Microsoft.UI.Xaml.Controls.HyperlinkButton obj85;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj86;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj87;
            private global::Microsoft.UI.Xaml.Controls.Image obj88;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj89;
            private global::Microsoft.UI.Xaml.Controls.ItemsControl obj90;
            private global::Microsoft.UI.Xaml.Controls.Button obj101;
            private global::Microsoft.UI.Xaml.Controls.HyperlinkButton obj102;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj105;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj106;
            private global::Microsoft.UI.Xaml.Controls.Image obj107;
            private global::Microsoft.UI.Xaml.Controls.ItemsControl obj108;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj116;
            private global::Microsoft.UI.Xaml.Controls.Image obj117;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj118;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj122;
            private global::Microsoft.UI.Xaml.Controls.Grid obj123;
            private global::Microsoft.UI.Xaml.Controls.Grid obj124;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj125;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj126;
            private global::Microsoft.UI.Xaml.Controls.Button obj128;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj129;
            private global::Microsoft.UI.Xaml.Controls.ProgressRing obj130;
            private global::Microsoft.UI.Xaml.Controls.Button obj131;
            private global::Microsoft.UI.Xaml.Controls.Button obj132;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj133;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj134;

            private LongVideoWorkspace_obj1_BindingsTracking bindingsTracking;

            public LongVideoWorkspace_obj1_Bindings()
            {
                this.bindingsTracking = new LongVideoWorkspace_obj1_BindingsTracking(this);
            }

            // Update methods for each path node used in binding steps.
            private void Update_(global::AIVideoStudio.App.Controls.LongVideoWorkspace obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_(obj);
                if (obj != null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        this.Update_Project(obj.Project, phase);
                        this.Update_Settings(obj.Settings, phase);
                    }
                }
            }
            private void Update_Project(global::AIVideoStudio.App.Controls.LongVideoWorkspaceViewModel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Project(obj);
                if (obj is not null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        this.Update_Project_HasPlan(obj.HasPlan, phase);
                        this.Update_Project_AnalysisIdentityLabel(obj.AnalysisIdentityLabel, phase);
                        this.Update_Project_HasIdentityWarning(obj.HasIdentityWarning, phase);
                        this.Update_Project_HasMissingLook(obj.HasMissingLook, phase);
                        this.Update_Project_GenerationStatus(obj.GenerationStatus, phase);
                        this.Update_Project_Segments(obj.Segments, phase);
                        this.Update_Project_LookWarningText(obj.LookWarningText, phase);
                        this.Update_Project_IdentityWarningText(obj.IdentityWarningText, phase);
                        this.Update_Project_PlanSummary(obj.PlanSummary, phase);
                        this.Update_Project_ReferenceVideoDurationLabel(obj.ReferenceVideoDurationLabel, phase);
                        this.Update_Project_ImageCountLabel(obj.ImageCountLabel, phase);
                        this.Update_Project_HasImages(obj.HasImages, phase);
                        this.Update_Project_HasReferenceVideo(obj.HasReferenceVideo, phase);
                        this.Update_Project_AnalysisSummary(obj.AnalysisSummary, phase);
                        this.Update_Project_AnalysisBadgeText(obj.AnalysisBadgeText, phase);
                        this.Update_Project_CanEditNarration(obj.CanEditNarration, phase);
                        this.Update_Project_NarrationSummary(obj.NarrationSummary, phase);
                        this.Update_Project_AccessoriesLabel(obj.AccessoriesLabel, phase);
                        this.Update_Project_HasFinalOutput(obj.HasFinalOutput, phase);
                        this.Update_Project_FinalOutputLabel(obj.FinalOutputLabel, phase);
                        this.Update_Project_HasSelection(obj.HasSelection, phase);
                        this.Update_Project_BackgroundActionLabel(obj.BackgroundActionLabel, phase);
                        this.Update_Project_HasBackground(obj.HasBackground, phase);
                        this.Update_Project_BackgroundSummary(obj.BackgroundSummary, phase);
                        this.Update_Project_BackgroundImagePath(obj.BackgroundImagePath, phase);
                        this.Update_Project_SubjectsSummary(obj.SubjectsSummary, phase);
                        this.Update_Project_HasSubjects(obj.HasSubjects, phase);
                        this.Update_Project_Subjects(obj.Subjects, phase);
                        this.Update_Project_IdentityActionLabel(obj.IdentityActionLabel, phase);
                        this.Update_Project_HasIdentity(obj.HasIdentity, phase);
                        this.Update_Project_IdentitySummary(obj.IdentitySummary, phase);
                        this.Update_Project_IdentityImagePath(obj.IdentityImagePath, phase);
                        this.Update_Project_Images(obj.Images, phase);
                        this.Update_Project_SelectedImageRole(obj.SelectedImageRole, phase);
                        this.Update_Project_SelectedImagePath(obj.SelectedImagePath, phase);
                        this.Update_Project_ReferenceVideoLabel(obj.ReferenceVideoLabel, phase);
                        this.Update_Project_ReferenceVideoMetaLabel(obj.ReferenceVideoMetaLabel, phase);
                        this.Update_Project_IsBusy(obj.IsBusy, phase);
                        this.Update_Project_AnalyzeButtonText(obj.AnalyzeButtonText, phase);
                        this.Update_Project_CanAnalyze(obj.CanAnalyze, phase);
                        this.Update_Project_GenerateButtonText(obj.GenerateButtonText, phase);
                        this.Update_Project_CanGenerate(obj.CanGenerate, phase);
                        this.Update_Project_SegmentCountLabel(obj.SegmentCountLabel, phase);
                    }
                }
            }

            /// <summary>
            /// Connect()
            /// </summary>
            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                    case 5:
                        {
                            this.obj5 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        }
                        break;
                    case 6:
                        {
                            this.obj6 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        }
                        break;
                    case 7:
                        {
                            this.obj7 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 8:
                        {
                            this.obj8 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                        }
                        break;
                    case 9:
                        {
                            this.obj9 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                        }
                        break;
                    case 10:
                        {
                            this.obj10 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 11:
                        {
                            this.obj11 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                        }
                        break;
                    case 23:
                        {
                            this.obj23 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 24:
                        {
                            this.obj24 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 26:
                        {
                            this.obj26 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 27:
                        {
                            this.obj27 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 28:
                        {
                            this.obj28 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 29:
                        {
                            this.obj29 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target);
                        }
                        break;
                    case 30:
                        {
                            this.obj30 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target);
                        }
                        break;
                    case 31:
                        {
                            this.obj31 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target);
                        }
                        break;
                    case 32:
                        {
                            this.obj32 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target);
                        }
                        break;
                    case 33:
                        {
                            this.obj33 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 34:
                        {
                            this.obj34 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 35:
                        {
                            this.obj35 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        }
                        break;
                    case 36:
                        {
                            this.obj36 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 38:
                        {
                            this.obj38 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 42:
                        {
                            this.obj42 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                        }
                        break;
                    case 69:
                        {
                            this.obj69 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                        }
                        break;
                    case 72:
                        {
                            this.obj72 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        }
                        break;
                    case 73:
                        {
                            this.obj73 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        }
                        break;
                    case 78:
                        {
                            this.obj78 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        }
                        break;
                    case 83:
                        {
                            this.obj83 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                        }
                        break;
                    case 84:
                        {
                            this.obj84 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        }
                        break;
                    case 85:
                        {
                            this.obj85 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                        }
                        break;
                    case 86:
                        {
                            this.obj86 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 87:
                        {
                            this.obj87 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                        }
                        break;
                    case 88:
                        {
                            this.obj88 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                        }
                        break;
                    case 89:
                        {
                            this.obj89 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 90:
                        {
                            this.obj90 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                        }
                        break;
                    case 101:
                        {
                            this.obj101 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        }
                        break;
                    case 102:
                        {
                            this.obj102 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                        }
                        break;
                    case 105:
                        {
                            this.obj105 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 106:
                        {
                            this.obj106 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                        }
                        break;
                    case 107:
                        {
                            this.obj107 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                        }
                        break;
                    case 108:
                        {
                            this.obj108 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                        }
                        break;
                    case 116:
                        {
                            this.obj116 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 117:
                        {
                            this.obj117 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                        }
                        break;
                    case 118:
                        {
                            this.obj118 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        }
                        break;
                    case 122:
                        {
                            this.obj122 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 123:
                        {
                            this.obj123 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                        }
                        break;
                    case 124:
                        {
                            this.obj124 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                        }
                        break;
                    case 125:
                        {
                            this.obj125 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 126:
                        {
                            this.obj126 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 128:
                        {
                            this.obj128 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        }
                        break;
                    case 129:
                        {
                            this.obj129 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                            this.bindingsTracking.RegisterTwoWayListener_129(this.obj129);
                        }
                        break;
                    case 130:
                        {
                            this.obj130 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                        }
                        break;
                    case 131:
                        {
                            this.obj131 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        }
                        break;
                    case 132:
                        {
                            this.obj132 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        }
                        break;
                    case 133:
                        {
                            this.obj133 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 134:
                        {
                            this.obj134 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    default:
                        break;
                }
            }
            /// <summary>
            /// GetBindingConnector(int connectionId, object target)
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
                return returnValue;
            }


            public void Initialize()
            {
                if (!initialized)
                {
                    Update();
                }
            }
            
            public void Update()
            {
                Update_(this.dataRoot, NOT_PHASED);

                this.initialized = true;
            }
            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool SetDataRoot(global::System.Object newDataRoot)
            {
                this.bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    this.dataRoot = global::WinRT.CastExtensions.As<global::AIVideoStudio.App.Controls.LongVideoWorkspace>(newDataRoot);
                    return true;
                }
                return false;
            }

            public void Activated (global::System.Object obj, global::Microsoft.UI.Xaml.WindowActivatedEventArgs data)
            {
                this.Initialize();
            }


            public void Loading (global::Microsoft.UI.Xaml.FrameworkElement src, object data)
            {
                this.Initialize();
            }

            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                this.converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }

            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                if (this.localResources is null)
                {
                    this.converterLookupRoot.TryGetTarget(out var root);
                    this.localResources = root.Resources;
                    this.converterLookupRoot = null;
                }
                return this.localResources.ContainsKey(key) ? (global::Microsoft.UI.Xaml.Data.IValueConverter)this.localResources[key] : (global::Microsoft.UI.Xaml.Data.IValueConverter)global::Microsoft.UI.Xaml.Application.Current.Resources[key];
            }
        }
    }
}
