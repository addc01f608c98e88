using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private partial class ComposerPage_obj1_Bindings : Microsoft.UI.Xaml.Markup.IComponentConnector, IComposerPage_Bindings
    {
        private void Update_ProductVideo_VideoModeNames(System.Collections.Generic.IReadOnlyList<System.String> obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj482, obj, null);
            }
        }
        private void Update_ProductVideo_VideoModeIndex(System.Int32 obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(obj482, obj);
            }
        }
        private void Update_ProductVideo_VideoModeDescription(System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj482, obj, null);
            }
        }
        private void Update_ProductVideo_Theme(System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(obj483, obj, null);
            }
        }
        private void Update_ProductVideo_Scene(System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(obj484, obj, null);
            }
        }
        private void Update_ProductVideo_MaterialPaths(System.Collections.ObjectModel.ObservableCollection<System.String> obj, int phase)
        {
            bindingsTracking.UpdateChildListeners_ProductVideo_MaterialPaths(obj);
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj486, obj, null);
            }
        }
        private void Update_ProductVideo_MaterialSummary(System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj489, obj, null);
            }
        }
        private void Update_ProductVideo_HasBackground(System.Boolean obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj492, (Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(Microsoft.UI.Xaml.Visibility), null, null));
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj495, (Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(Microsoft.UI.Xaml.Visibility), null, null));
            }
        }
        private void Update_ProductVideo_BackgroundSummary(System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj493, obj, null);
            }
        }
        private void Update_ProductVideo_BackgroundPath(System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_AIVideoStudio_App_Platform_AsyncImage_Path(obj496, obj, null);
            }
        }
        private void Update_ProductVideo_FirstFrameFaceNames(System.Collections.Generic.IReadOnlyList<System.String> obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj497, obj, null);
            }
        }
        private void Update_ProductVideo_FirstFrameFaceIndex(System.Int32 obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(obj497, obj);
            }
        }
        private void Update_ProductVideo_CanChooseFirstFrameFace(System.Boolean obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj497, obj);
            }
        }
        private void Update_ProductVideo_ProductImages(System.Collections.ObjectModel.ObservableCollection<System.String> obj, int phase)
        {
            bindingsTracking.UpdateChildListeners_ProductVideo_ProductImages(obj);
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj498, obj, null);
            }
        }
        private void Update_ProductVideo_CanAddProductImage(System.Boolean obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj499, (Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(Microsoft.UI.Xaml.Visibility), null, null));
            }
        }
        private void Update_ProductVideo_ProductImageCountText(System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj504, obj, null);
            }
        }
        private void Update_ViewModel_VideoSourcesHint(System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj511, obj, null);
            }
        }
        private void Update_ProductVideo_RailSessions(System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.ProductVideoSession> obj, int phase)
        {
            bindingsTracking.UpdateChildListeners_ProductVideo_RailSessions(obj);
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj513, obj, null);
            }
        }
        private void Update_ProductVideo_SelectedSession(AIVideoStudio.App.ViewModels.ProductVideoSession obj, int phase)
        {
            bindingsTracking.UpdateChildListeners_ProductVideo_SelectedSession(obj);
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(obj513, obj, null);
            }
        }
        private void Update_ProductVideo_RailMoreText(System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj514, obj, null);
            }
        }
        private void Update_ProductVideo_HasMoreRailSessions(System.Boolean obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj514, (Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(Microsoft.UI.Xaml.Visibility), null, null));
            }
        }
        private void Update_ViewModel_IsSingleOutfitPresentationTab(System.Boolean obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(obj523, obj, null);
            }
        }
        private void Update_ViewModel_IsCompilationPresentationTab(System.Boolean obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(obj524, obj, null);
            }
        }
        private void Update_ViewModel_IsGroupPresentationTab(System.Boolean obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(obj525, obj, null);
            }
        }
        private void Update_ViewModel_IsProductPresentationTab(System.Boolean obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(obj526, obj, null);
            }
        }
        private void Update_ViewModel_IsLivePresentationTab(System.Boolean obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(obj527, obj, null);
            }
        }
        private void Update_ViewModel_VideoPageSubtitle(System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj529, obj, null);
            }
        }
        private void Update_ViewModel_PhotoWorkspaceHelp(System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj530, obj, null);
            }
        }
        private void Update_ViewModel_PhotoFinishStatus(System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj531, obj, null);
            }
        }
        private void UpdateTwoWay_28_Text()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.Title = this.obj28.Text;
            }
        }
        private void UpdateTwoWay_29_Value()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.ImageGenerationCount = (int)this.obj29.Value;
            }
        }
        private void UpdateTwoWay_30_SelectedIndex()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.ImageResolutionIndex = this.obj30.SelectedIndex;
            }
        }
        private void UpdateTwoWay_31_SelectedIndex()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.PhotoLineSetIndex = this.obj31.SelectedIndex;
            }
        }
        private void UpdateTwoWay_35_SelectedIndex()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.ImageAspectRatioIndex = this.obj35.SelectedIndex;
            }
        }
        private void UpdateTwoWay_54_SelectedIndex()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.ImageOutfitIdentityIndex = this.obj54.SelectedIndex;
            }
        }
        private void UpdateTwoWay_62_SelectedIndex()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.RandomIdentityGenderIndex = this.obj62.SelectedIndex;
            }
        }
        private void UpdateTwoWay_90_IsOn()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.PreferLibraryActions = this.obj90.IsOn;
            }
        }
        private void UpdateTwoWay_92_Value()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.LibraryActionMatchCount = (int)this.obj92.Value;
            }
        }
        private void UpdateTwoWay_93_SelectedIndex()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.ActionCategoryIndex = this.obj93.SelectedIndex;
            }
        }
        private void UpdateTwoWay_115_Text()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.ReferenceBatchVariationsText = this.obj115.Text;
            }
        }
        private void UpdateTwoWay_168_SelectedIndex()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.ImageAccessorySourceIndex = this.obj168.SelectedIndex;
            }
        }
        private void UpdateTwoWay_169_IsChecked()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.ImageReplicatePose = this.obj169.IsChecked.Value;
            }
        }
        private void UpdateTwoWay_170_IsChecked()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.ImageReplicatePose = (System.Boolean)LookupConverter("InverseBool").ConvertBack(this.obj170.IsChecked, typeof(System.Boolean), null, null);
            }
        }
        private void UpdateTwoWay_228_IsChecked()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.IsPersonPhoto = this.obj228.IsChecked.Value;
            }
        }
        private void UpdateTwoWay_229_IsChecked()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.IsProductPhoto = this.obj229.IsChecked.Value;
            }
        }
        private void UpdateTwoWay_244_SelectedIndex()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ProductVideo != null)
            {
                this.dataRoot.ProductVideo.DurationIndex = this.obj244.SelectedIndex;
            }
        }
        private void UpdateTwoWay_252_Text()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.Title = this.obj252.Text;
            }
        }
        private void UpdateTwoWay_253_SelectedIndex()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ShootingSettings != null)
            {
                this.dataRoot.ShootingSettings.VideoResolutionIndex = this.obj253.SelectedIndex;
            }
        }
        private void UpdateTwoWay_259_IsChecked()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.IsReferenceReshoot = this.obj259.IsChecked.Value;
            }
        }
        private void UpdateTwoWay_260_SelectedIndex()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.VideoEditionIndex = this.obj260.SelectedIndex;
            }
        }
        private void UpdateTwoWay_262_SelectedIndex()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.SelfDirectedDurationIndex = this.obj262.SelectedIndex;
            }
        }
        private void UpdateTwoWay_306_IsChecked()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.PreserveReferenceOutfit = this.obj306.IsChecked.Value;
            }
        }
        private void UpdateTwoWay_332_IsChecked()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ProductVideo != null)
            {
                this.dataRoot.ProductVideo.ReplicateReference = this.obj332.IsChecked.Value;
            }
        }
        private void UpdateTwoWay_476_IsChecked()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ProductVideo != null)
            {
                this.dataRoot.ProductVideo.UseFirstFrame = this.obj476.IsChecked.Value;
            }
        }
        private void UpdateTwoWay_481_SelectedIndex()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ProductVideo != null)
            {
                this.dataRoot.ProductVideo.ScriptStyleIndex = this.obj481.SelectedIndex;
            }
        }
        private void UpdateTwoWay_482_SelectedIndex()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ProductVideo != null)
            {
                this.dataRoot.ProductVideo.VideoModeIndex = this.obj482.SelectedIndex;
            }
        }
        private void UpdateTwoWay_483_Text()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ProductVideo != null)
            {
                this.dataRoot.ProductVideo.Theme = this.obj483.Text;
            }
        }
        private void UpdateTwoWay_484_Text()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ProductVideo != null)
            {
                this.dataRoot.ProductVideo.Scene = this.obj484.Text;
            }
        }
        private void UpdateTwoWay_497_SelectedIndex()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ProductVideo != null)
            {
                this.dataRoot.ProductVideo.FirstFrameFaceIndex = this.obj497.SelectedIndex;
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [System.Diagnostics.DebuggerNonUserCode]
        private partial class ComposerPage_obj1_BindingsTracking
        {
            private System.WeakReference<ComposerPage_obj1_Bindings> weakRefToBindingObj;
            public ComposerPage_obj1_BindingsTracking(ComposerPage_obj1_Bindings obj) { weakRefToBindingObj = new System.WeakReference<ComposerPage_obj1_Bindings>(obj); }
            public ComposerPage_obj1_Bindings TryGetBindingObject() { ComposerPage_obj1_Bindings bindingObject = null; if (weakRefToBindingObj != null) { weakRefToBindingObj.TryGetTarget(out bindingObject); if (bindingObject == null) { weakRefToBindingObj = null; ReleaseAllListeners(); } } return bindingObject; }
            private AIVideoStudio.App.ViewModels.ComposerViewModel cache_ViewModel;
            private AIVideoStudio.App.ViewModels.MediaAssetViewModel cache_ViewModel_AppearanceImage;
            private System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.LocalImageItem> cache_ViewModel_PhotoBackgroundTiles;
            private System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.ReferenceBatchItem> cache_ViewModel_ReferenceBatchItems;
            private System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.LocalImageItem> cache_ViewModel_StyleReferenceTiles;
            private AIVideoStudio.App.ViewModels.MediaAssetViewModel cache_ViewModel_Image;
            private System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.ExtraImageSlot> cache_ViewModel_ImageTiles;
            private AIVideoStudio.App.ViewModels.LiveVideoViewModel cache_LiveVideo;
            private AIVideoStudio.App.ViewModels.ProductVideoViewModel cache_ProductVideo;
            private AIVideoStudio.App.ViewModels.SettingsViewModel cache_ShootingSettings;
            private System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.LiveVideoReference> cache_LiveVideo_References;
            private AIVideoStudio.App.ViewModels.LiveVideoReference cache_LiveVideo_Selected;
            private System.Collections.ObjectModel.ObservableCollection<System.String> cache_ProductVideo_PlannedCaptions;
            private System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.ProductVideoScriptCard> cache_ProductVideo_Scripts;
            private System.Collections.ObjectModel.ObservableCollection<System.String> cache_ProductVideo_ShotLines;
            private System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.ProductVideoStoryboardSlot> cache_ProductVideo_StoryboardSlots;
            private AIVideoStudio.App.ViewModels.MediaAssetViewModel cache_ViewModel_Video;
            private System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.ReferenceVideoItem> cache_ViewModel_ReferenceVideos;
            private System.Collections.ObjectModel.ObservableCollection<System.String> cache_ProductVideo_MaterialPaths;
            private System.Collections.ObjectModel.ObservableCollection<System.String> cache_ProductVideo_ProductImages;
            private System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.ProductVideoSession> cache_ProductVideo_RailSessions;
            private AIVideoStudio.App.ViewModels.ProductVideoSession cache_ProductVideo_SelectedSession;
            public void ReleaseAllListeners()
            {
                UpdateChildListeners_ViewModel(null);
                UpdateChildListeners_ViewModel_AppearanceImage(null);
                UpdateChildListeners_ViewModel_PhotoBackgroundTiles(null);
                UpdateChildListeners_ViewModel_ReferenceBatchItems(null);
                UpdateChildListeners_ViewModel_StyleReferenceTiles(null);
                UpdateChildListeners_ViewModel_Image(null);
                UpdateChildListeners_ViewModel_ImageTiles(null);
                UpdateChildListeners_LiveVideo(null);
                UpdateChildListeners_ProductVideo(null);
                UpdateChildListeners_ShootingSettings(null);
                UpdateChildListeners_LiveVideo_References(null);
                UpdateChildListeners_LiveVideo_Selected(null);
                UpdateChildListeners_ProductVideo_PlannedCaptions(null);
                UpdateChildListeners_ProductVideo_Scripts(null);
                UpdateChildListeners_ProductVideo_ShotLines(null);
                UpdateChildListeners_ProductVideo_StoryboardSlots(null);
                UpdateChildListeners_ViewModel_Video(null);
                UpdateChildListeners_ViewModel_ReferenceVideos(null);
                UpdateChildListeners_ProductVideo_MaterialPaths(null);
                UpdateChildListeners_ProductVideo_ProductImages(null);
                UpdateChildListeners_ProductVideo_RailSessions(null);
                UpdateChildListeners_ProductVideo_SelectedSession(null);
            }
        }
    }
}
