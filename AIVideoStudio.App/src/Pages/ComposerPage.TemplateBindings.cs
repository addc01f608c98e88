namespace AIVideoStudio.App.Pages;

// The connector and template-extension parts of the item-template bindings in ComposerPage.TemplateBindingUpdates.cs.
public sealed partial class ComposerPage
{
    private partial class ComposerPage_obj365_Bindings
    {
        private global::AIVideoStudio.App.ViewModels.ProductVideoStoryboardSlot dataRoot;

        private bool initialized = false;

        private const int NOT_PHASED = (1 << 31);

        private global::Microsoft.UI.Xaml.ResourceDictionary localResources;
        private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;
        private bool removedDataContextHandler = false;

        private global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj365_Bindings.ComposerPage_obj365_BindingsTracking bindingsTracking;

        private global::System.WeakReference obj365;
        private global::Microsoft.UI.Xaml.Controls.Border obj366;
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj367;
        private global::Microsoft.UI.Xaml.Controls.Border obj368;
        private global::Microsoft.UI.Xaml.Controls.Button obj369;
        private global::Microsoft.UI.Xaml.Controls.Button obj370;
        private global::Microsoft.UI.Xaml.Controls.Image obj371;
        private global::Microsoft.UI.Xaml.Controls.StackPanel obj372;
        private global::Microsoft.UI.Xaml.Controls.ProgressRing obj373;
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj374;
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj375;

        public ComposerPage_obj365_Bindings()
        {
            bindingsTracking = new global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj365_Bindings.ComposerPage_obj365_BindingsTracking(this);
        }

        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 365:
                this.obj365 = new global::System.WeakReference((global::Microsoft.UI.Xaml.Controls.StackPanel)target);
                break;
            case 366:
                this.obj366 = (global::Microsoft.UI.Xaml.Controls.Border)target;
                break;
            case 367:
                this.obj367 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                break;
            case 368:
                this.obj368 = (global::Microsoft.UI.Xaml.Controls.Border)target;
                break;
            case 369:
                this.obj369 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                break;
            case 370:
                this.obj370 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                break;
            case 371:
                this.obj371 = (global::Microsoft.UI.Xaml.Controls.Image)target;
                break;
            case 372:
                this.obj372 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target;
                break;
            case 373:
                this.obj373 = (global::Microsoft.UI.Xaml.Controls.ProgressRing)target;
                break;
            case 374:
                this.obj374 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                break;
            case 375:
                this.obj375 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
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

        public bool ProcessBinding(uint phase)
        {
            throw new global::System.NotSupportedException();
        }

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
    }

    private partial class ComposerPage_obj397_Bindings
    {
        public bool ProcessBinding(uint phase)
        {
            throw new global::System.NotSupportedException();
        }
    }

    private partial class ComposerPage_obj435_Bindings
    {
        public bool ProcessBinding(uint phase)
        {
            throw new global::System.NotSupportedException();
        }

        private void Update_Message(string obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
            {
                if ((this.obj435.Target as global::Microsoft.UI.Xaml.Controls.TextBlock) != null)
                {
                    ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj435.Target as global::Microsoft.UI.Xaml.Controls.TextBlock, obj, null);
                }
            }
        }
        private void Update_HasProblem(bool obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0) | (1 << 30))) != 0)
            {
                if ((this.obj435.Target as global::Microsoft.UI.Xaml.Controls.TextBlock) != null)
                {
                    ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj435.Target as global::Microsoft.UI.Xaml.Controls.TextBlock, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2608")]
        [System.Diagnostics.DebuggerNonUserCode]
        class ComposerPage_obj435_BindingsTracking
        {
            private global::System.WeakReference<global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj435_Bindings> weakRefToBindingObj;

            public ComposerPage_obj435_BindingsTracking(global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj435_Bindings obj)
            {
                weakRefToBindingObj = new global::System.WeakReference<global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj435_Bindings>(obj);
            }

            public global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj435_Bindings TryGetBindingObject()
            {
                global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj435_Bindings bindingObj = null;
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
                global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj435_Bindings bindingObj = this.TryGetBindingObject();
                if (bindingObj != null && sender is global::AIVideoStudio.App.ViewModels.ExtraImageSlot dataSource)
                {
                    string propName = e.PropertyName;
                    if (string.IsNullOrEmpty(propName) || propName == "Message")
                    {
                        bindingObj.Update_Message((string)dataSource.Message, DATA_CHANGED);
                    }
                    if (string.IsNullOrEmpty(propName) || propName == "HasProblem")
                    {
                        bindingObj.Update_HasProblem((bool)dataSource.HasProblem, DATA_CHANGED);
                    }
                }
            }

            public void UpdateChildListeners_(global::AIVideoStudio.App.ViewModels.ExtraImageSlot obj)
            {
                global::AIVideoStudio.App.Pages.ComposerPage.ComposerPage_obj435_Bindings bindingObj = this.TryGetBindingObject();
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
    }
}
