#pragma warning disable 1591
//------------------------------------------------------------------------------
// The Update_ methods of ComposerPage_obj1_Bindings that the XAML compiler generates for the bound
// elements no other part updates: the workspace the mode shows, the submission layer, the video
// submit and the lists of the video, LIVE, product-video and batch modes.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Pages
{
    partial class ComposerPage
    {
        private partial class ComposerPage_obj1_Bindings
        {
            private void Update_ViewModel_IsImageMode(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj11, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_IsVideoTask(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The long video has its own workspace in the same cell, so the video workspace gives way to it.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj10, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj && !this.dataRoot.ViewModel.IsLongVideoWorkspace, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_IsLongVideoWorkspace(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj232, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    this.Update_ViewModel_IsVideoTask(this.dataRoot.ViewModel.IsVideoTask, phase);
                }
            }
            private void Update_ViewModel_HasSubmissionLayer(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj12, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_HasSubmissionLayerProgress(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(this.obj13, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj13, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_SubmissionLayerTitle(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj14, obj, null);
                }
            }
            private void Update_ViewModel_SubmissionLayerMessage(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj15, obj, null);
                }
            }
            private void Update_ViewModel_HasSubmissionProgress(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj16, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj17, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_SubmissionProgressValue(global::System.Double obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj16, obj);
                }
            }
            private void Update_ViewModel_SubmissionProgressText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj17, obj, null);
                }
            }
            private void Update_ViewModel_SubmitCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj248, obj, null);
                }
            }
            private void Update_ViewModel_ReferenceVideos(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.ViewModels.ReferenceVideoItem> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_ViewModel_ReferenceVideos(obj);
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj393, obj, null);
                }
            }
            private void Update_ViewModel_ImageTiles(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.ViewModels.ExtraImageSlot> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_ViewModel_ImageTiles(obj);
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj431, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj201, obj, null);
                }
            }
            private void Update_ViewModel_ProductImages(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.ViewModels.LocalImageItem> obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj193, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj439, obj, null);
                }
            }
            private void Update_ViewModel_VideoSources(global::System.Collections.Generic.IReadOnlyList<global::AIVideoStudio.App.ViewModels.VideoSourceTile> obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj445, obj, null);
                }
            }
            private void Update_ViewModel_VideoBatchItems(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.Pages.PhotoBatchSelection> obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj460, obj, null);
                }
            }
            private void Update_ProductVideo_Scripts(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.ViewModels.ProductVideoScriptCard> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_ProductVideo_Scripts(obj);
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj348, obj, null);
                }
            }
            private void Update_ProductVideo_StoryboardSlots(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.ViewModels.ProductVideoStoryboardSlot> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_ProductVideo_StoryboardSlots(obj);
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj363, obj, null);
                }
            }
            private void Update_LiveVideo(global::AIVideoStudio.App.ViewModels.LiveVideoViewModel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_LiveVideo(obj);
                if (obj != null)
                {
                    this.Update_LiveVideo_References(obj.References, phase);
                }
            }
            private void Update_LiveVideo_References(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.ViewModels.LiveVideoReference> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_LiveVideo_References(obj);
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj321, obj, null);
                }
            }
        }
    }
}
