#pragma warning disable 1591
//------------------------------------------------------------------------------
// The Update_ methods of ComposerPage_obj1_Bindings that the XAML compiler generates for the bound
// elements no other part updates: the workspace the mode shows, the submission layer, the video
// submit, the lists of the video, LIVE, product-video and batch modes, and the video side's values
// (settings, identity, reference video, LIVE and product-video inputs and steps, batch progress).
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
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj235, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj528, obj, null);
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
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj472, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj473, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_SubmissionProgressValue(global::System.Double obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj16, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj472, obj);
                }
            }
            private void Update_ViewModel_SubmissionProgressText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj17, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj473, obj, null);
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
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj297, obj, null);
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
                    this.Update_LiveVideo_HasReferences(obj.HasReferences, phase);
                    this.Update_LiveVideo_PriceText(obj.PriceText, phase);
                    this.Update_LiveVideo_CanAdd(obj.CanAdd, phase);
                    this.Update_LiveVideo_PreviewPath(obj.PreviewPath, phase);
                    this.Update_LiveVideo_Selected(obj.Selected, phase);
                    this.Update_LiveVideo_CountText(obj.CountText, phase);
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
            private void Update_ViewModel_IsProductVideo(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The standard video's settings, cost, submit and reference video give way to the product video's and LIVE's own.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj234, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(!obj && !this.dataRoot.ViewModel.IsLiveVideo, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj236, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj241, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj247, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(!obj && !this.dataRoot.ViewModel.IsLiveVideo, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj248, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(!obj && !this.dataRoot.ViewModel.IsLiveVideo, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj263, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj276, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj277, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj291, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj314, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(!obj && !this.dataRoot.ViewModel.IsLiveVideo, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj315, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj346, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj359, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj360, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj387, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(!obj && !this.dataRoot.ViewModel.IsLiveVideo, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    // The outfit card holds the sources (428, the LIVE job's products too) and the product video's inputs (426).
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj426, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj428, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(!obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj477, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj480, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_IsLiveVideo(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj237, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj316, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    this.Update_ViewModel_IsProductVideo(this.dataRoot.ViewModel.IsProductVideo, phase);
                }
            }
            private void Update_ViewModel_HasOriginalBadge(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj246, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_OriginalBadgeText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj246, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj419, obj, null);
                }
            }
            private void Update_ViewModel_IsSubmitting(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj249, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj462, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj471, (global::System.Boolean)LookupConverter("InverseBool").Convert(obj, typeof(global::System.Boolean), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj410, (global::System.Boolean)LookupConverter("InverseBool").Convert(obj, typeof(global::System.Boolean), null, null));
                }
            }
            private void Update_ViewModel_IsSelfDirectedVideo(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj254, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj417, obj, null);
                }
            }
            private void Update_ViewModel_SelectedAspectRatio(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj258, obj, null);
                }
            }
            private void Update_ViewModel_IsReferenceReshoot(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj259, obj, null);
                }
            }
            private void Update_ViewModel_SelfDirectedDurationIndex(global::System.Int32 obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj262, obj);
                }
            }
            private void Update_ViewModel_IsPreparingReferenceVideos(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj266, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressBar_IsIndeterminate(this.obj266, obj);
                }
            }
            private void Update_ViewModel_SelectedOwnVoiceLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj274, obj, null);
                }
            }
            private void Update_ViewModel_IsVideoGroup(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The identity column lists the people of a group video and the outfits of a compilation; a group cannot be self-directed.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj297, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj || this.dataRoot.ViewModel.IsVideoCollection, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj417, (global::System.Boolean)LookupConverter("InverseBool").Convert(obj, typeof(global::System.Boolean), null, null));
                }
            }
            private void Update_ViewModel_IsVideoCollection(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    this.Update_ViewModel_IsVideoGroup(this.dataRoot.ViewModel.IsVideoGroup, phase);
                }
            }
            private void Update_ViewModel_VideoIdentityPreviewPath(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_AIVideoStudio_App_Platform_AsyncImage_Path(this.obj303, obj, null);
                }
            }
            private void Update_ViewModel_HasAppearanceImage(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj304, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_VideoIdentityIsSingle(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj305, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_PreserveReferenceOutfit(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj306, obj, null);
                }
            }
            private void Update_ViewModel_VideoIdentityIndex(global::System.Int32 obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj310, (global::System.Boolean?)LookupConverter("IndexEquals").Convert(obj, typeof(global::System.Boolean?), "0", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj311, (global::System.Boolean?)LookupConverter("IndexEquals").Convert(obj, typeof(global::System.Boolean?), "1", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj312, (global::System.Boolean?)LookupConverter("IndexEquals").Convert(obj, typeof(global::System.Boolean?), "2", null), null);
                }
            }
            private void Update_ViewModel_Video(global::AIVideoStudio.App.ViewModels.MediaAssetViewModel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_ViewModel_Video(obj);
                if (obj != null)
                {
                    this.Update_ViewModel_Video_Errors(obj.Errors, phase);
                    this.Update_ViewModel_Video_HasFile(obj.HasFile, phase);
                }
            }
            private void Update_ViewModel_Video_Errors(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj388, obj, null);
                }
            }
            private void Update_ViewModel_Video_HasFile(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj389, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj390, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj394, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj395, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", null));
                }
            }
            private void Update_ViewModel_VideoThumbnailPath(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj409, obj, null);
                    XamlBindingSetters.Set_AIVideoStudio_App_Platform_AsyncImage_Path(this.obj409, obj, null);
                }
            }
            private void Update_ViewModel_ShowVideoAccessoryRemoval(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj412, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj432, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_IsReferenceEditVideo(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj414, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj392, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_IsVideoSingle(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj415, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj416, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj506, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj510, obj);
                }
            }
            private void Update_ViewModel_HasSceneEdit(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj418, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_SceneEditPreview(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj420, obj, null);
                }
            }
            private void Update_ViewModel_IsVideoBatch(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj429, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj459, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj427, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    this.Update_ViewModel_VideoIdentityIsSingle(this.dataRoot.ViewModel.VideoIdentityIsSingle, phase);
                }
            }
            private void Update_ViewModel_VideoSourcePreviewPath(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_AIVideoStudio_App_Platform_AsyncImage_Path(this.obj455, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj456, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(string.IsNullOrEmpty(obj), typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj457, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("StringToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj458, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(string.IsNullOrEmpty(obj), typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_SubmissionStage(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj461, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj461, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("StringToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_SubmitError(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj532, obj, null);
                }
            }
            private void Update_ViewModel_HasSubmitError(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj532, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_SubmitNotice(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj533, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj533, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("StringToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ShootingSettings(global::AIVideoStudio.App.ViewModels.SettingsViewModel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_ShootingSettings(obj);
                if (obj != null)
                {
                    this.Update_ShootingSettings_VideoResolutionIndex(obj.VideoResolutionIndex, phase);
                }
            }
            private void Update_ShootingSettings_VideoResolutionIndex(global::System.Int32 obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj253, obj);
                }
            }
            private void Update_ProductVideo_IsBusy(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj242, (global::System.Boolean)LookupConverter("InverseBool").Convert(obj, typeof(global::System.Boolean), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj265, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressBar_IsIndeterminate(this.obj265, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj378, (global::System.Boolean)LookupConverter("InverseBool").Convert(obj, typeof(global::System.Boolean), null, null));
                }
            }
            private void Update_ProductVideo_ProblemText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj243, obj, null);
                }
            }
            private void Update_ProductVideo_HasProblem(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj243, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ProductVideo_DurationIndex(global::System.Int32 obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj244, obj);
                }
            }
            private void Update_ProductVideo_InputsLocked(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The project's inputs are frozen once it exists; changing the theme or a new project starts again.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj244, (global::System.Boolean)LookupConverter("InverseBool").Convert(obj, typeof(global::System.Boolean), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj283, (global::System.Boolean)LookupConverter("InverseBool").Convert(obj, typeof(global::System.Boolean), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj284, (global::System.Boolean)LookupConverter("InverseBool").Convert(obj, typeof(global::System.Boolean), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj382, (global::System.Boolean)LookupConverter("InverseBool").Convert(obj, typeof(global::System.Boolean), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj385, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj490, (global::System.Boolean)LookupConverter("InverseBool").Convert(obj, typeof(global::System.Boolean), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj491, (global::System.Boolean)LookupConverter("InverseBool").Convert(obj, typeof(global::System.Boolean), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj494, (global::System.Boolean)LookupConverter("InverseBool").Convert(obj, typeof(global::System.Boolean), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj505, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj338, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ProductVideo_VideoResolution(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj245, obj, null);
                }
            }
            private void Update_ProductVideo_IdentityUrl(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Image_Source(this.obj282, (global::Microsoft.UI.Xaml.Media.ImageSource)LookupConverter("UrlToImage").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.ImageSource), "320", null), null);
                }
            }
            private void Update_ProductVideo_IdentityPhotoPath(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_AIVideoStudio_App_Platform_AsyncImage_Path(this.obj285, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj286, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("StringToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ProductVideo_IdentityModeIndex(global::System.Int32 obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj287, (global::System.Boolean?)LookupConverter("IndexEquals").Convert(obj, typeof(global::System.Boolean?), "0", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj288, (global::System.Boolean?)LookupConverter("IndexEquals").Convert(obj, typeof(global::System.Boolean?), "1", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj289, (global::System.Boolean?)LookupConverter("IndexEquals").Convert(obj, typeof(global::System.Boolean?), "2", null), null);
                }
            }
            private void Update_ProductVideo_ReplicateReference(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj332, obj, null);
                }
            }
            private void Update_ProductVideo_IsStoryboardRunning(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj334, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ProductVideo_HasSelectedScript(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj379, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj380, obj);
                }
            }
            private void Update_ProductVideo_PlannedCaptions(global::System.Collections.ObjectModel.ObservableCollection<global::System.String> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_ProductVideo_PlannedCaptions(obj);
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj339, obj, null);
                }
            }
            private void Update_ProductVideo_SelectedScript(global::AIVideoStudio.Core.Services.ProductVideoScript obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj340, obj?.Title, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj341, obj?.Angle, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj342, obj?.VideoSummaryCn, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj343, obj?.SceneCn, null);
                }
            }
            private void Update_ProductVideo_ShotLines(global::System.Collections.ObjectModel.ObservableCollection<global::System.String> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_ProductVideo_ShotLines(obj);
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj345, obj, null);
                }
            }
            private void Update_ProductVideo_CurrentLocalVideoPath(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj361, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("StringToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ProductVideo_VideoError(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj377, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj377, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("StringToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ProductVideo_ReferenceVideoPath(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj383, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("StringToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj384, obj, null);
                }
            }
            private void Update_ProductVideo_UseFirstFrame(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj476, obj, null);
                }
            }
            private void Update_LiveVideo_HasReferences(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj239, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj317, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj318, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj319, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_LiveVideo_PriceText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj240, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj240, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("StringToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_LiveVideo_CanAdd(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj322, obj);
                }
            }
            private void Update_LiveVideo_PreviewPath(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_AIVideoStudio_App_Platform_AsyncImage_Path(this.obj329, obj, null);
                }
            }
            private void Update_LiveVideo_Selected(global::AIVideoStudio.App.ViewModels.LiveVideoReference obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_LiveVideo_Selected(obj);
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj330, obj, null);
                }
            }
            private void Update_LiveVideo_CountText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj331, obj, null);
                }
            }
        }
    }
}
