using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core;
using AIVideoStudio.Core.Models;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Storage.Pickers;
using Windows.System;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private partial class ComposerPage_obj365_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::AIVideoStudio.App.Pages.ComposerPage.IComposerPage_Bindings
    {
        // IDataTemplateComponent

        public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
        {
            nextPhase = -1;
            if (phase == 0)
            {
                nextPhase = -1;
                this.SetDataRoot(item);

                if (!removedDataContextHandler)
                {
                    removedDataContextHandler = true;
                    global::Microsoft.UI.Xaml.Controls.StackPanel element = this.obj365.Target as global::Microsoft.UI.Xaml.Controls.StackPanel;
                    if (element != null)
                    {
                        element.DataContextChanged -= this.DataContextChangedHandler;
                    }
                }

                initialized = true;
            }
            Update_((global::AIVideoStudio.App.ViewModels.ProductVideoStoryboardSlot)item, 1 << phase);
        }

        public void Recycle()
        {
            bindingsTracking.ReleaseAllListeners();
        }

        // IComposerPage_Bindings

        public void Initialize()
        {
            if (!initialized)
            {
                Update();
            }
        }

        public void Update()
        {
            this.Update_(this.dataRoot, NOT_PHASED);

            initialized = true;
        }

        public void StopTracking()
        {
            this.bindingsTracking.ReleaseAllListeners();
            initialized = false;
        }

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2608")]
        [System.Diagnostics.DebuggerNonUserCode]
        public void DisconnectUnloadedObject(int connectionId)
        {
            throw new global::System.ArgumentException("No unloadable elements to disconnect.");
        }

        public bool SetDataRoot(object newDataRoot)
        {
            this.bindingsTracking.ReleaseAllListeners();

            if (newDataRoot != null)
            {
                this.dataRoot = (global::AIVideoStudio.App.ViewModels.ProductVideoStoryboardSlot)newDataRoot;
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
                global::Microsoft.UI.Xaml.FrameworkElement element;
                this.converterLookupRoot.TryGetTarget(out element);
                this.localResources = element.Resources;
                this.converterLookupRoot = null;
            }
            return this.localResources.ContainsKey(key) ? (global::Microsoft.UI.Xaml.Data.IValueConverter)this.localResources[key] : (global::Microsoft.UI.Xaml.Data.IValueConverter)global::Microsoft.UI.Xaml.Application.Current.Resources[key];
        }

        // Update methods for each path node used in binding steps.
        private void Update_(global::AIVideoStudio.App.ViewModels.ProductVideoStoryboardSlot obj, int phase)
        {

            if (obj != null)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    this.Update_Index((int)obj.Index, phase);
                }
                if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
                {
                    this.Update_CaptionCn((string)obj.CaptionCn, phase);
                    this.Update_HasImage((bool)obj.HasImage, phase);
                    this.Update_Url((string)obj.Url, phase);
                    this.Update_IsPlaceholder((bool)obj.IsPlaceholder, phase);
                    this.Update_Running((bool)obj.Running, phase);
                    this.Update_PlaceholderNumber((string)obj.PlaceholderNumber, phase);
                    this.Update_PlaceholderText((string)obj.PlaceholderText, phase);
                }
            }
        }
        private void Update_Index(int obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj366, obj, null);
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj369, obj, null);
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj370, obj, null);
            }
        }
        private void Update_CaptionCn(string obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
            {
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj367, obj, null);
            }
        }
        private void Update_HasImage(bool obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
            {
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj368, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj371, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
            }
        }
        private void Update_Url(string obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
            {
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Image_Source(this.obj371, (global::Microsoft.UI.Xaml.Media.ImageSource)this.LookupConverter("UrlToImage").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.ImageSource), "320", null), null);
            }
        }
        private void Update_IsPlaceholder(bool obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
            {
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj372, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
            }
        }
        private void Update_Running(bool obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
            {
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(this.obj373, obj);
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj373, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
            }
        }
        private void Update_PlaceholderNumber(string obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
            {
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj374, obj, null);
            }
        }
        private void Update_PlaceholderText(string obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
            {
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj375, obj, null);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2608")]
        [System.Diagnostics.DebuggerNonUserCode]
        class ComposerPage_obj365_BindingsTracking
        {
            private global::System.WeakReference<global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj365_Bindings> weakRefToBindingObj;

            public ComposerPage_obj365_BindingsTracking(global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj365_Bindings obj)
            {
                weakRefToBindingObj = new global::System.WeakReference<global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj365_Bindings>(obj);
            }

            public global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj365_Bindings TryGetBindingObject()
            {
                global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj365_Bindings bindingObj = null;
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
            }
        }
    };

    [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2608")]
    [System.Diagnostics.DebuggerNonUserCode]
    private partial class ComposerPage_obj397_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::AIVideoStudio.App.Pages.ComposerPage.IComposerPage_Bindings
    {
        private global::AIVideoStudio.App.ViewModels.ReferenceVideoItem dataRoot;

        private bool initialized = false;

        private const int NOT_PHASED = (1 << 31);

        private const int DATA_CHANGED = (1 << 30);

        // IComposerPage_obj397_Bindings
        private global::Microsoft.UI.Xaml.ResourceDictionary localResources;
        private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;
        private bool removedDataContextHandler = false;

        private global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj397_Bindings.ComposerPage_obj397_BindingsTracking bindingsTracking;

        private global::System.WeakReference obj397;
        private global::Microsoft.UI.Xaml.Controls.Button obj398;
        private global::Microsoft.UI.Xaml.Controls.Border obj399;
        private global::Microsoft.UI.Xaml.Controls.Button obj400;
        private global::Microsoft.UI.Xaml.Controls.FontIcon obj401;
        private global::Microsoft.UI.Xaml.Controls.Border obj402;
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj403;
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj404;
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj405;
        private global::Microsoft.UI.Xaml.Controls.Image obj406;

        // ComposerPage_obj397_Bindings

        public ComposerPage_obj397_Bindings()
        {
            bindingsTracking = new global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj397_Bindings.ComposerPage_obj397_BindingsTracking(this);
        }

        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 397:
                this.obj397 = new global::System.WeakReference((global::Microsoft.UI.Xaml.Controls.Grid)target);
                break;
            case 398:
                this.obj398 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                break;
            case 399:
                this.obj399 = (global::Microsoft.UI.Xaml.Controls.Border)target;
                break;
            case 400:
                this.obj400 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                break;
            case 401:
                this.obj401 = (global::Microsoft.UI.Xaml.Controls.FontIcon)target;
                break;
            case 402:
                this.obj402 = (global::Microsoft.UI.Xaml.Controls.Border)target;
                break;
            case 403:
                this.obj403 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                break;
            case 404:
                this.obj404 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                break;
            case 405:
                this.obj405 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                break;
            case 406:
                this.obj406 = (global::Microsoft.UI.Xaml.Controls.Image)target;
                break;
            default:
                break;
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2608")]
        [System.Diagnostics.DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            return null;
        }

        public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
        {
            if (this.SetDataRoot(args.NewValue))
            {
                this.Update();
            }
        }

        // IDataTemplateExtension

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

        // IDataTemplateComponent

        public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
        {
            nextPhase = -1;
            if (phase == 0)
            {
                nextPhase = -1;
                this.SetDataRoot(item);

                if (!removedDataContextHandler)
                {
                    removedDataContextHandler = true;
                    global::Microsoft.UI.Xaml.Controls.Grid element = this.obj397.Target as global::Microsoft.UI.Xaml.Controls.Grid;
                    if (element != null)
                    {
                        element.DataContextChanged -= this.DataContextChangedHandler;
                    }
                }

                initialized = true;
            }
            Update_((global::AIVideoStudio.App.ViewModels.ReferenceVideoItem)item, 1 << phase);
        }

        public void Recycle()
        {
            bindingsTracking.ReleaseAllListeners();
        }

        // IComposerPage_Bindings

        public void Initialize()
        {
            if (!initialized)
            {
                Update();
            }
        }

        public void Update()
        {
            this.Update_(this.dataRoot, NOT_PHASED);

            initialized = true;
        }

        public void StopTracking()
        {
            this.bindingsTracking.ReleaseAllListeners();
            initialized = false;
        }

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2608")]
        [System.Diagnostics.DebuggerNonUserCode]
        public void DisconnectUnloadedObject(int connectionId)
        {
            throw new global::System.ArgumentException("No unloadable elements to disconnect.");
        }

        public bool SetDataRoot(object newDataRoot)
        {
            this.bindingsTracking.ReleaseAllListeners();

            if (newDataRoot != null)
            {
                this.dataRoot = (global::AIVideoStudio.App.ViewModels.ReferenceVideoItem)newDataRoot;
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
                global::Microsoft.UI.Xaml.FrameworkElement element;
                this.converterLookupRoot.TryGetTarget(out element);
                this.localResources = element.Resources;
                this.converterLookupRoot = null;
            }
            return this.localResources.ContainsKey(key) ? (global::Microsoft.UI.Xaml.Data.IValueConverter)this.localResources[key] : (global::Microsoft.UI.Xaml.Data.IValueConverter)global::Microsoft.UI.Xaml.Application.Current.Resources[key];
        }

        // Update methods for each path node used in binding steps.
        private void Update_(global::AIVideoStudio.App.ViewModels.ReferenceVideoItem obj, int phase)
        {
            this.bindingsTracking.UpdateChildListeners_(obj);

            if (obj != null)
            {
                if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
                {
                    this.Update_ThumbnailHeight((double)obj.ThumbnailHeight, phase);
                }
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    this.Update_SourcePath((string)obj.SourcePath, phase);
                }
                if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
                {
                    this.Update_IsSelected((bool)obj.IsSelected, phase);
                    this.Update_HasThumbnail((bool)obj.HasThumbnail, phase);
                    this.Update_HasStatus((bool)obj.HasStatus, phase);
                    this.Update_StatusLabel((string)obj.StatusLabel, phase);
                    this.Update_DurationLabel((string)obj.DurationLabel, phase);
                    this.Update_Index((int)obj.Index, phase);
                    this.Update_ThumbnailPath((string)obj.ThumbnailPath, phase);
                }
            }
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj398, obj, null);
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj400, obj, null);
            }
        }
        private void Update_ThumbnailHeight(double obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
            {
                if ((this.obj397.Target as global::Microsoft.UI.Xaml.Controls.Grid) != null)
                {
                    ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Height(this.obj397.Target as global::Microsoft.UI.Xaml.Controls.Grid, obj);
                }
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Height(this.obj398, obj);
            }
        }
        private void Update_SourcePath(string obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj398, obj, null);
            }
        }
        private void Update_IsSelected(bool obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
            {
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj399, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
            }
        }
        private void Update_HasThumbnail(bool obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
            {
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj401, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", null));
            }
        }
        private void Update_HasStatus(bool obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
            {
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj402, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
            }
        }
        private void Update_StatusLabel(string obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
            {
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj403, obj, null);
            }
        }
        private void Update_DurationLabel(string obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
            {
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj404, obj, null);
            }
        }
        private void Update_Index(int obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
            {
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj405, ((int)obj).ToString(), null);
            }
        }
        private void Update_ThumbnailPath(string obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
            {
                ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Image_Source(this.obj406, (global::Microsoft.UI.Xaml.Media.ImageSource)this.LookupConverter("PathToImage").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.ImageSource), null, null), null);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2608")]
        [System.Diagnostics.DebuggerNonUserCode]
        class ComposerPage_obj397_BindingsTracking
        {
            private global::System.WeakReference<global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj397_Bindings> weakRefToBindingObj;

            public ComposerPage_obj397_BindingsTracking(global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj397_Bindings obj)
            {
                weakRefToBindingObj = new global::System.WeakReference<global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj397_Bindings>(obj);
            }

            public global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj397_Bindings TryGetBindingObject()
            {
                global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj397_Bindings bindingObj = null;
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
                this.UpdateChildListeners_(null);
            }

            public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
            {
                global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj397_Bindings bindingObj = this.TryGetBindingObject();
                if (bindingObj != null)
                {
                    string propName = e.PropertyName;
                    global::AIVideoStudio.App.ViewModels.ReferenceVideoItem dataSource = sender as global::AIVideoStudio.App.ViewModels.ReferenceVideoItem;
                    if (string.IsNullOrEmpty(propName))
                    {
                        if (dataSource != null)
                        {
                            bindingObj.Update_ThumbnailHeight((double)dataSource.ThumbnailHeight, DATA_CHANGED);
                            bindingObj.Update_IsSelected((bool)dataSource.IsSelected, DATA_CHANGED);
                            bindingObj.Update_HasThumbnail((bool)dataSource.HasThumbnail, DATA_CHANGED);
                            bindingObj.Update_HasStatus((bool)dataSource.HasStatus, DATA_CHANGED);
                            bindingObj.Update_StatusLabel((string)dataSource.StatusLabel, DATA_CHANGED);
                            bindingObj.Update_DurationLabel((string)dataSource.DurationLabel, DATA_CHANGED);
                            bindingObj.Update_Index((int)dataSource.Index, DATA_CHANGED);
                            bindingObj.Update_ThumbnailPath((string)dataSource.ThumbnailPath, DATA_CHANGED);
                        }
                    }
                    else
                    {
                        switch (propName)
                        {
                            case "ThumbnailHeight":
                                {
                                    if (dataSource != null)
                                    {
                                        bindingObj.Update_ThumbnailHeight((double)dataSource.ThumbnailHeight, DATA_CHANGED);
                                    }
                                }
                                break;
                            case "IsSelected":
                                {
                                    if (dataSource != null)
                                    {
                                        bindingObj.Update_IsSelected((bool)dataSource.IsSelected, DATA_CHANGED);
                                    }
                                }
                                break;
                            case "HasThumbnail":
                                {
                                    if (dataSource != null)
                                    {
                                        bindingObj.Update_HasThumbnail((bool)dataSource.HasThumbnail, DATA_CHANGED);
                                    }
                                }
                                break;
                            case "HasStatus":
                                {
                                    if (dataSource != null)
                                    {
                                        bindingObj.Update_HasStatus((bool)dataSource.HasStatus, DATA_CHANGED);
                                    }
                                }
                                break;
                            case "StatusLabel":
                                {
                                    if (dataSource != null)
                                    {
                                        bindingObj.Update_StatusLabel((string)dataSource.StatusLabel, DATA_CHANGED);
                                    }
                                }
                                break;
                            case "DurationLabel":
                                {
                                    if (dataSource != null)
                                    {
                                        bindingObj.Update_DurationLabel((string)dataSource.DurationLabel, DATA_CHANGED);
                                    }
                                }
                                break;
                            case "Index":
                                {
                                    if (dataSource != null)
                                    {
                                        bindingObj.Update_Index((int)dataSource.Index, DATA_CHANGED);
                                    }
                                }
                                break;
                            case "ThumbnailPath":
                                {
                                    if (dataSource != null)
                                    {
                                        bindingObj.Update_ThumbnailPath((string)dataSource.ThumbnailPath, DATA_CHANGED);
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            public void UpdateChildListeners_(global::AIVideoStudio.App.ViewModels.ReferenceVideoItem obj)
            {
                global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj397_Bindings bindingObj = this.TryGetBindingObject();
                if (bindingObj != null)
                {
                    if (bindingObj.dataRoot != null)
                    {
                        bindingObj.dataRoot.PropertyChanged -= this.PropertyChanged_;
                    }
                    if (obj != null)
                    {
                        bindingObj.dataRoot = obj;
                        obj.PropertyChanged += this.PropertyChanged_;
                    }
                }
            }

        }
    };

    [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2608")]
    [System.Diagnostics.DebuggerNonUserCode]
    private partial class ComposerPage_obj435_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::AIVideoStudio.App.Pages.ComposerPage.IComposerPage_Bindings
    {
        private global::AIVideoStudio.App.ViewModels.ExtraImageSlot dataRoot;

        private bool initialized = false;

        private const int NOT_PHASED = (1 << 31);

        private const int DATA_CHANGED = (1 << 30);

        // IComposerPage_obj435_Bindings
        private global::Microsoft.UI.Xaml.ResourceDictionary localResources;
        private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;
        private bool removedDataContextHandler = false;

        private global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj435_Bindings.ComposerPage_obj435_BindingsTracking bindingsTracking;

        private global::System.WeakReference obj435;

        // ComposerPage_obj435_Bindings

        public ComposerPage_obj435_Bindings()
        {
            bindingsTracking = new global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj435_Bindings.ComposerPage_obj435_BindingsTracking(this);
        }

        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 435:
                this.obj435 = new global::System.WeakReference((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                break;
            default:
                break;
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2608")]
        [System.Diagnostics.DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            return null;
        }

        public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
        {
            if (this.SetDataRoot(args.NewValue))
            {
                this.Update();
            }
        }

        // IDataTemplateExtension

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

        // IDataTemplateComponent

        public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
        {
            nextPhase = -1;
            if (phase == 0)
            {
                nextPhase = -1;
                this.SetDataRoot(item);

                if (!removedDataContextHandler)
                {
                    removedDataContextHandler = true;
                    global::Microsoft.UI.Xaml.Controls.TextBlock element = this.obj435.Target as global::Microsoft.UI.Xaml.Controls.TextBlock;
                    if (element != null)
                    {
                        element.DataContextChanged -= this.DataContextChangedHandler;
                    }
                }

                initialized = true;
            }
            Update_((global::AIVideoStudio.App.ViewModels.ExtraImageSlot)item, 1 << phase);
        }

        public void Recycle()
        {
            bindingsTracking.ReleaseAllListeners();
        }

        // IComposerPage_Bindings

        public void Initialize()
        {
            if (!initialized)
            {
                Update();
            }
        }

        public void Update()
        {
            this.Update_(this.dataRoot, NOT_PHASED);

            initialized = true;
        }

        public void StopTracking()
        {
            this.bindingsTracking.ReleaseAllListeners();
            initialized = false;
        }

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2608")]
        [System.Diagnostics.DebuggerNonUserCode]
        public void DisconnectUnloadedObject(int connectionId)
        {
            throw new global::System.ArgumentException("No unloadable elements to disconnect.");
        }

        public bool SetDataRoot(object newDataRoot)
        {
            this.bindingsTracking.ReleaseAllListeners();

            if (newDataRoot != null)
            {
                this.dataRoot = (global::AIVideoStudio.App.ViewModels.ExtraImageSlot)newDataRoot;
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
                global::Microsoft.UI.Xaml.FrameworkElement element;
                this.converterLookupRoot.TryGetTarget(out element);
                this.localResources = element.Resources;
                this.converterLookupRoot = null;
            }
            return this.localResources.ContainsKey(key) ? (global::Microsoft.UI.Xaml.Data.IValueConverter)this.localResources[key] : (global::Microsoft.UI.Xaml.Data.IValueConverter)global::Microsoft.UI.Xaml.Application.Current.Resources[key];
        }

        // Update methods for each path node used in binding steps.
        private void Update_(global::AIVideoStudio.App.ViewModels.ExtraImageSlot obj, int phase)
        {
            this.bindingsTracking.UpdateChildListeners_(obj);

            if (obj != null)
            {
                if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
                {
                    this.Update_Message((string)obj.Message, phase);
                    this.Update_HasProblem((bool)obj.HasProblem, phase);
                }
            }
        }
    };
}
