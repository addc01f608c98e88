using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;
using System;
using System.Diagnostics;
using Windows.Foundation;
using Windows.Storage.Pickers;
using WindowsDropEffect = Windows.ApplicationModel.DataTransfer.DataPackageOperation;
using WindowsDragEventArgs = Microsoft.UI.Xaml.DragEventArgs;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
    [System.Diagnostics.DebuggerNonUserCode]
    public void Connect(int connectionId, global::System.Object target)
    {
        switch (connectionId)
        {
            case 1:
                {
                    global::Microsoft.UI.Xaml.FrameworkElement element1 = (global::Microsoft.UI.Xaml.FrameworkElement)(target);
                    ((global::Microsoft.UI.Xaml.FrameworkElement)element1).Loaded += this.OnComposerLoaded;
                    ((global::Microsoft.UI.Xaml.FrameworkElement)element1).Unloaded += this.OnComposerUnloaded;
                }
                break;
            case 7:
                {
                    global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element7 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)element7).Click += this.OnPickStyleReferenceImages;
                }
                break;
            case 8:
                {
                    global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element8 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)element8).Click += this.OnPickReferenceDirectory;
                }
                break;
            case 9:
                {
                    this.ComposerRoot = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 10:
                {
                    this.VideoWorkspace = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 11:
                {
                    this.ImageWorkspace = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 18:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element18 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element18).Click += this.OnViewSubmittedTask;
                }
                break;
            case 19:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element19 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element19).Click += this.OnDismissSubmissionLayer;
                }
                break;
            case 20:
                {
                    this.ImageBodyViewport = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)(target);
                    ((global::Microsoft.UI.Xaml.FrameworkElement)this.ImageBodyViewport).SizeChanged += this.OnImageWorkspaceSizeChanged;
                }
                break;
            case 21:
                {
                    this.ImageSettingsLayout = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 22:
                {
                    this.ImageSettingsFields = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 23:
                {
                    this.ImageFooterActions = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 24:
                {
                    this.ImageFooterCost = (global::Microsoft.UI.Xaml.Controls.StackPanel)(target);
                }
                break;
            case 25:
                {
                    this.ImageFooterSubmit = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                }
                break;
            case 28:
                {
                    this.ImageSettingsTitle = (global::Microsoft.UI.Xaml.Controls.TextBox)(target);
                }
                break;
            case 29:
                {
                    this.ImageSettingsCount = (global::Microsoft.UI.Xaml.Controls.NumberBox)(target);
                }
                break;
            case 30:
                {
                    this.ImageSettingsResolution = (global::Microsoft.UI.Xaml.Controls.ComboBox)(target);
                }
                break;
            case 31:
                {
                    this.ImageSettingsPhotoLineSet = (global::Microsoft.UI.Xaml.Controls.ComboBox)(target);
                }
                break;
            case 32:
                {
                    this.ImageSettingsSecondary = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 33:
                {
                    this.ImageSettingsAspect = (global::Microsoft.UI.Xaml.Controls.StackPanel)(target);
                }
                break;
            case 40:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element40 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element40).Click += this.OnEditShotMix;
                }
                break;
            case 42:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element42 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element42).Click += this.OnEditFramingMix;
                }
                break;
            case 44:
                {
                    this.ImageColumns = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 45:
                {
                    this.ImageLeftScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)(target);
                }
                break;
            case 46:
                {
                    this.ImagePhotographyScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)(target);
                    ((global::Microsoft.UI.Xaml.FrameworkElement)this.ImagePhotographyScroll).SizeChanged += this.OnWorkspacePanelSizeChanged;
                }
                break;
            case 47:
                {
                    this.ImageIdentityScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)(target);
                    ((global::Microsoft.UI.Xaml.FrameworkElement)this.ImageIdentityScroll).SizeChanged += this.OnWorkspacePanelSizeChanged;
                }
                break;
            case 48:
                {
                    this.ImageIdentityCard = (global::Microsoft.UI.Xaml.Controls.Border)(target);
                }
                break;
            case 49:
                {
                    global::Microsoft.UI.Xaml.Controls.RadioButton element49 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element49).Checked += this.OnImageIdentityChecked;
                }
                break;
            case 50:
                {
                    global::Microsoft.UI.Xaml.Controls.RadioButton element50 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element50).Checked += this.OnImageIdentityChecked;
                }
                break;
            case 51:
                {
                    global::Microsoft.UI.Xaml.Controls.RadioButton element51 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element51).Checked += this.OnImageIdentityChecked;
                }
                break;
            case 52:
                {
                    global::Microsoft.UI.Xaml.Controls.RadioButton element52 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element52).Checked += this.OnImageIdentityChecked;
                }
                break;
            case 56:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element56 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element56).Click += this.OnPickLibraryModel;
                }
                break;
            case 57:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element57 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element57).Click += this.OnPickAppearanceImage;
                }
                break;
            case 58:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element58 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element58).Click += this.OnClearAppearanceImage;
                }
                break;
            case 60:
                {
                    this.IdentityPreviewFrame = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 61:
                {
                    global::Microsoft.UI.Xaml.Controls.Image element61 = (global::Microsoft.UI.Xaml.Controls.Image)target;
                    ((global::Microsoft.UI.Xaml.UIElement)element61).DoubleTapped += this.OnZoomPhotoIdentity;
                }
                break;
            case 64:
                {
                    this.PhotoReferenceBorder = (global::Microsoft.UI.Xaml.Controls.Border)(target);
                }
                break;
            case 65:
                {
                    this.PhotoPoseControls = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                    ((global::Microsoft.UI.Xaml.FrameworkElement)this.PhotoPoseControls).SizeChanged += this.OnPhotoPoseControlsSizeChanged;
                }
                break;
            case 66:
                {
                    this.ImagePhotographyCard = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 67:
                {
                    global::Microsoft.UI.Xaml.Controls.Expander element67 = (global::Microsoft.UI.Xaml.Controls.Expander)target;
                    ((global::Microsoft.UI.Xaml.Controls.Expander)element67).Expanding += this.OnFixedActionsExpanding;
                }
                break;
            case 74:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element74 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element74).Click += this.OnSelectPhotoBackground;
                }
                break;
            case 75:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element75 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element75).Click += this.OnRemovePhotoBackground;
                }
                break;
            case 76:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element76 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element76).Click += this.OnPickPhotoBackground;
                }
                break;
            case 81:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element81 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element81).Click += this.OnZoomStyleBackgroundTile;
                }
                break;
            case 83:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element83 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element83).Click += this.OnPickPhotoBackground;
                }
                break;
            case 84:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element84 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element84).Click += this.OnClearPhotoBackground;
                }
                break;
            case 94:
                {
                    this.PhotoFixedAction3Empty = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.PhotoFixedAction3Empty).Click += this.OnPickFixedAction3;
                }
                break;
            case 96:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element96 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element96).Click += this.OnPickFixedAction3;
                }
                break;
            case 97:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element97 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element97).Click += this.OnClearFixedAction3;
                }
                break;
            case 100:
                {
                    this.PhotoFixedAction2Empty = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.PhotoFixedAction2Empty).Click += this.OnPickFixedAction2;
                }
                break;
            case 102:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element102 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element102).Click += this.OnPickFixedAction2;
                }
                break;
            case 103:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element103 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element103).Click += this.OnClearFixedAction2;
                }
                break;
            case 106:
                {
                    this.PhotoFixedAction1Empty = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.PhotoFixedAction1Empty).Click += this.OnPickFixedAction1;
                }
                break;
            case 108:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element108 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element108).Click += this.OnPickFixedAction1;
                }
                break;
            case 109:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element109 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element109).Click += this.OnClearFixedAction1;
                }
                break;
            case 112:
                {
                    this.PhotoReferenceGallery = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 113:
                {
                    this.BuyerShowBatchGallery = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 115:
                {
                    global::Microsoft.UI.Xaml.Controls.TextBox element115 = (global::Microsoft.UI.Xaml.Controls.TextBox)target;
                    ((global::Microsoft.UI.Xaml.UIElement)element115).LostFocus += this.OnReferenceBatchVariationsLostFocus;
                }
                break;
            case 117:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element117 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element117).Click += this.OnSelectAllReferenceBatch;
                }
                break;
            case 118:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element118 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element118).Click += this.OnClearReferenceBatchSelection;
                }
                break;
            case 119:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element119 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element119).Click += this.OnClearReferenceBatch;
                }
                break;
            case 129:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element129 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element129).Click += this.OnSelectAllPhotoBatch;
                }
                break;
            case 130:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element130 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element130).Click += this.OnClearPhotoBatchSelection;
                }
                break;
            case 131:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element131 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element131).Click += this.OnExitPhotoBatch;
                }
                break;
            case 132:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element132 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element132).Click += this.OnRestartPhotoBatch;
                }
                break;
            case 139:
                {
                    global::Microsoft.UI.Xaml.Controls.CheckBox element139 = (global::Microsoft.UI.Xaml.Controls.CheckBox)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element139).Click += this.OnReferenceBatchItemToggled;
                }
                break;
            case 142:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element142 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element142).Click += this.OnPickStyleReferenceImages;
                }
                break;
            case 145:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element145 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element145).Click += this.OnSelectPhotoReference;
                }
                break;
            case 146:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element146 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element146).Click += this.OnRemoveStyleReferenceImage;
                }
                break;
            case 148:
                {
                    this.PhotoReferencePreview = (global::Microsoft.UI.Xaml.Controls.Image)(target);
                    ((global::Microsoft.UI.Xaml.UIElement)this.PhotoReferencePreview).DoubleTapped += this.OnZoomPhotoReference;
                }
                break;
            case 150:
                {
                    this.PhotoReferenceRemove = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.PhotoReferenceRemove).Click += this.OnRemovePhotoReference;
                }
                break;
            case 151:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element151 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element151).Click += this.OnPickPhotoStyle;
                }
                break;
            case 152:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element152 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element152).Click += this.OnPickBuyerShowPhotoBatch;
                }
                break;
            case 153:
                {
                    this.PhotoReferenceAddButton = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.PhotoReferenceAddButton).Click += this.OnShowPhotoReferenceSourceMenu;
                }
                break;
            case 154:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element154 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element154).Click += this.OnExitPhotoStyle;
                }
                break;
            case 157:
                {
                    this.UseStyleMakeupCheck = (global::Microsoft.UI.Xaml.Controls.CheckBox)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.UseStyleMakeupCheck).Click += this.OnUseStyleMakeupChanged;
                }
                break;
            case 159:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element159 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element159).Click += this.OnPickBuyerShowPhotoBatch;
                }
                break;
            case 160:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element160 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element160).Click += this.OnClearBuyerShowPhotoBatch;
                }
                break;
            case 163:
                {
                    global::Microsoft.UI.Xaml.Controls.Border element163 = (global::Microsoft.UI.Xaml.Controls.Border)target;
                    ((global::Microsoft.UI.Xaml.UIElement)element163).DoubleTapped += this.OnOpenBuyerShowPreview;
                }
                break;
            case 167:
                {
                    this.PhotoStylePickText = (global::Microsoft.UI.Xaml.Controls.TextBlock)(target);
                }
                break;
            case 168:
                {
                    this.PhotoAccessorySourceChoice = (global::Microsoft.UI.Xaml.Controls.ComboBox)(target);
                }
                break;
            case 173:
                {
                    this.ImageLeftColumn = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 174:
                {
                    this.ImageClothingScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)(target);
                    ((global::Microsoft.UI.Xaml.FrameworkElement)this.ImageClothingScroll).SizeChanged += this.OnWorkspacePanelSizeChanged;
                }
                break;
            case 175:
                {
                    this.PhotoClothingBorder = (global::Microsoft.UI.Xaml.Controls.Border)(target);
                }
                break;
            case 176:
                {
                    this.ImageClothingCard = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 177:
                {
                    this.PhotoBatchGallery = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 178:
                {
                    this.PhotoClothingGallery = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 191:
                {
                    this.ImageDetailCard = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 192:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element192 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element192).Click += this.OnClearProductImages;
                }
                break;
            case 195:
                {
                    global::Microsoft.UI.Xaml.Controls.Grid element195 = (global::Microsoft.UI.Xaml.Controls.Grid)target;
                    ((global::Microsoft.UI.Xaml.UIElement)element195).DoubleTapped += this.OnOpenTileFile;
                }
                break;
            case 196:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element196 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element196).Click += this.OnRemoveProductImage;
                }
                break;
            case 198:
                {
                    this.PhotoTextCompanionButton = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.PhotoTextCompanionButton).Click += this.OnEditPhotoTextCompanions;
                }
                break;
            case 200:
                {
                    this.PhotoAccessoryCenterButton = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.PhotoAccessoryCenterButton).Click += this.OnPickMyAccessories;
                }
                break;
            case 202:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element202 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element202).Click += this.OnPickImage;
                }
                break;
            case 205:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element205 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element205).Click += this.OnSelectPhotoClothing;
                }
                break;
            case 206:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element206 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element206).Click += this.OnRemovePhotoClothingTile;
                }
                break;
            case 208:
                {
                    this.PhotoClothingPreview = (global::Microsoft.UI.Xaml.Controls.Image)(target);
                    ((global::Microsoft.UI.Xaml.UIElement)this.PhotoClothingPreview).DoubleTapped += this.OnZoomPhotoClothing;
                }
                break;
            case 210:
                {
                    this.PhotoClothingRemove = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.PhotoClothingRemove).Click += this.OnRemovePhotoClothing;
                }
                break;
            case 218:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element218 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element218).Click += this.OnSelectAllPhotoBatch;
                }
                break;
            case 219:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element219 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element219).Click += this.OnClearPhotoBatchSelection;
                }
                break;
            case 220:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element220 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element220).Click += this.OnExitPhotoBatch;
                }
                break;
            case 221:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element221 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element221).Click += this.OnRestartPhotoBatch;
                }
                break;
            case 222:
                {
                    this.PhotoDetailsButton = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.PhotoDetailsButton).Click += this.OnPickProductImages;
                }
                break;
            case 223:
                {
                    this.PhotoClothingAddButton = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                }
                break;
            case 224:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element224 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element224).Click += this.OnPickCatalogImage;
                }
                break;
            case 225:
                {
                    global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element225 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)element225).Click += this.OnPickImage;
                }
                break;
            case 226:
                {
                    global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element226 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)element226).Click += this.OnPickPhotoDirectory;
                }
                break;
            case 228:
                {
                    this.PhotoPersonChoice = (global::Microsoft.UI.Xaml.Controls.RadioButton)(target);
                }
                break;
            case 229:
                {
                    this.PhotoProductChoice = (global::Microsoft.UI.Xaml.Controls.RadioButton)(target);
                }
                break;
            case 232:
                {
                    this.LongVideoWorkspaceControl = (global::AIVideoStudio.App.Controls.LongVideoWorkspace)(target);
                }
                break;
            case 233:
                {
                    this.VideoSettingsLayout = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 234:
                {
                    this.VideoSettingsFields = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 235:
                {
                    this.VideoFooterActions = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 236:
                {
                    this.ProductVideoSettings = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 237:
                {
                    this.LiveVideoSettings = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 239:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element239 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element239).Click += this.OnLiveVideoSubmit;
                }
                break;
            case 242:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element242 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element242).Click += this.OnProductVideoPrimaryAction;
                }
                break;
            case 246:
                {
                    this.VideoOriginalBadge = (global::Microsoft.UI.Xaml.Controls.StackPanel)(target);
                }
                break;
            case 247:
                {
                    this.VideoFooterCost = (global::Microsoft.UI.Xaml.Controls.StackPanel)(target);
                }
                break;
            case 248:
                {
                    this.VideoFooterSubmit = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                }
                break;
            case 249:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element249 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element249).Click += this.OnStopReferenceVideoList;
                }
                break;
            case 252:
                {
                    this.VideoSettingsTitle = (global::Microsoft.UI.Xaml.Controls.TextBox)(target);
                }
                break;
            case 253:
                {
                    this.VideoSettingsQuality = (global::Microsoft.UI.Xaml.Controls.ComboBox)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.VideoSettingsQuality).SelectionChanged += this.OnVideoSettingsQualityChanged;
                }
                break;
            case 254:
                {
                    this.VideoSettingsDuration = (global::Microsoft.UI.Xaml.Controls.StackPanel)(target);
                }
                break;
            case 255:
                {
                    this.VideoSettingsEdition = (global::Microsoft.UI.Xaml.Controls.StackPanel)(target);
                }
                break;
            case 256:
                {
                    this.VideoSettingsReshoot = (global::Microsoft.UI.Xaml.Controls.StackPanel)(target);
                }
                break;
            case 257:
                {
                    this.VideoSettingsAspect = (global::Microsoft.UI.Xaml.Controls.StackPanel)(target);
                }
                break;
            case 259:
                {
                    this.VideoReshootChoice = (global::Microsoft.UI.Xaml.Controls.CheckBox)(target);
                }
                break;
            case 260:
                {
                    this.VideoEditionChoice = (global::Microsoft.UI.Xaml.Controls.ComboBox)(target);
                }
                break;
            case 262:
                {
                    this.OriginalDurationChoice = (global::Microsoft.UI.Xaml.Controls.ComboBox)(target);
                }
                break;
            case 263:
                {
                    this.ProductVideoRail = (global::Microsoft.UI.Xaml.Controls.Border)(target);
                }
                break;
            case 264:
                {
                    this.VideoBodyViewport = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)(target);
                    ((global::Microsoft.UI.Xaml.FrameworkElement)this.VideoBodyViewport).SizeChanged += this.OnVideoWorkspaceSizeChanged;
                }
                break;
            case 267:
                {
                    this.VideoColumns = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 268:
                {
                    this.VideoLeftScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)(target);
                }
                break;
            case 269:
                {
                    this.VideoPhotographyScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)(target);
                    ((global::Microsoft.UI.Xaml.FrameworkElement)this.VideoPhotographyScroll).SizeChanged += this.OnWorkspacePanelSizeChanged;
                }
                break;
            case 270:
                {
                    this.VideoIdentityHost = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 271:
                {
                    this.VideoIdentityScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)(target);
                    ((global::Microsoft.UI.Xaml.FrameworkElement)this.VideoIdentityScroll).SizeChanged += this.OnWorkspacePanelSizeChanged;
                }
                break;
            case 273:
                {
                    this.MyVoicesButton = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.MyVoicesButton).Click += this.OnMyVoices;
                }
                break;
            case 275:
                {
                    this.AppearanceCard = (global::Microsoft.UI.Xaml.Controls.Border)(target);
                }
                break;
            case 282:
                {
                    global::Microsoft.UI.Xaml.Controls.Image element282 = (global::Microsoft.UI.Xaml.Controls.Image)target;
                    ((global::Microsoft.UI.Xaml.UIElement)element282).DoubleTapped += this.OnPreviewProductVideoIdentity;
                }
                break;
            case 283:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element283 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element283).Click += this.OnPickProductVideoLibraryIdentity;
                }
                break;
            case 284:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element284 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element284).Click += this.OnPickProductVideoIdentityPhoto;
                }
                break;
            case 286:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element286 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element286).Click += this.OnClearProductVideoIdentityPhoto;
                }
                break;
            case 287:
                {
                    global::Microsoft.UI.Xaml.Controls.RadioButton element287 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element287).Checked += this.OnProductVideoIdentityChecked;
                }
                break;
            case 288:
                {
                    global::Microsoft.UI.Xaml.Controls.RadioButton element288 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element288).Checked += this.OnProductVideoIdentityChecked;
                }
                break;
            case 289:
                {
                    global::Microsoft.UI.Xaml.Controls.RadioButton element289 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element289).Checked += this.OnProductVideoIdentityChecked;
                }
                break;
            case 290:
                {
                    this.VideoIdentityHeading = (global::Microsoft.UI.Xaml.Controls.TextBlock)(target);
                }
                break;
            case 302:
                {
                    this.VideoIdentityPreviewFrame = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 303:
                {
                    global::Microsoft.UI.Xaml.Controls.Image element303 = (global::Microsoft.UI.Xaml.Controls.Image)target;
                    ((global::Microsoft.UI.Xaml.UIElement)element303).DoubleTapped += this.OnZoomVideoIdentity;
                }
                break;
            case 304:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element304 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element304).Click += this.OnClearAppearanceImage;
                }
                break;
            case 307:
                {
                    this.VideoIdentityNote = (global::Microsoft.UI.Xaml.Controls.TextBlock)(target);
                }
                break;
            case 308:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element308 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element308).Click += this.OnPickVideoLibraryIdentity;
                }
                break;
            case 309:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element309 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element309).Click += this.OnPickAppearanceImage;
                }
                break;
            case 310:
                {
                    global::Microsoft.UI.Xaml.Controls.RadioButton element310 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element310).Checked += this.OnVideoIdentityChecked;
                }
                break;
            case 311:
                {
                    global::Microsoft.UI.Xaml.Controls.RadioButton element311 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element311).Checked += this.OnVideoIdentityChecked;
                }
                break;
            case 312:
                {
                    global::Microsoft.UI.Xaml.Controls.RadioButton element312 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element312).Checked += this.OnVideoIdentityChecked;
                }
                break;
            case 313:
                {
                    this.VideoCard = (global::Microsoft.UI.Xaml.Controls.Border)(target);
                }
                break;
            case 316:
                {
                    this.LiveReferencePanel = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 318:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element318 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element318).Click += this.OnPickLiveVideoReferences;
                }
                break;
            case 319:
                {
                    this.LiveReferenceGallery = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 322:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element322 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element322).Click += this.OnPickLiveVideoReferences;
                }
                break;
            case 325:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element325 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element325).Click += this.OnSelectLiveVideoReference;
                }
                break;
            case 327:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element327 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element327).Click += this.OnRemoveLiveVideoReference;
                }
                break;
            case 329:
                {
                    global::Microsoft.UI.Xaml.Controls.Image element329 = (global::Microsoft.UI.Xaml.Controls.Image)target;
                    ((global::Microsoft.UI.Xaml.UIElement)element329).DoubleTapped += this.OnZoomLiveVideoReference;
                }
                break;
            case 330:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element330 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element330).Click += this.OnRemoveLiveVideoReference;
                }
                break;
            case 334:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element334 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element334).Click += this.OnProductVideoCancelStoryboard;
                }
                break;
            case 357:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element357 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element357).Click += this.OnViewProductVideoScript;
                }
                break;
            case 358:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element358 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element358).Click += this.OnChooseProductVideoScript;
                }
                break;
            case 361:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element361 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element361).Click += this.OnOpenProductVideoFolder;
                }
                break;
            case 362:
                {
                    this.ProductVideoPlayer = (global::Microsoft.UI.Xaml.Controls.MediaPlayerElement)(target);
                    ((global::Microsoft.UI.Xaml.UIElement)this.ProductVideoPlayer).DoubleTapped += this.OnOpenProductVideoFile;
                }
                break;
            case 366:
                {
                    global::Microsoft.UI.Xaml.Controls.Border element366 = (global::Microsoft.UI.Xaml.Controls.Border)target;
                    ((global::Microsoft.UI.Xaml.UIElement)element366).Tapped += this.OnPreviewProductVideoImage;
                }
                break;
            case 369:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element369 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element369).Click += this.OnRegenerateProductVideoImage;
                }
                break;
            case 370:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element370 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element370).Click += this.OnDeleteProductVideoImage;
                }
                break;
            case 378:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element378 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element378).Click += this.OnProductVideoRegenerateScripts;
                }
                break;
            case 379:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element379 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element379).Click += this.OnProductVideoEditScript;
                }
                break;
            case 380:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element380 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element380).Click += this.OnProductVideoGenerateStoryboardClick;
                }
                break;
            case 382:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element382 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element382).Click += this.OnPickProductVideoReferenceVideo;
                }
                break;
            case 383:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element383 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element383).Click += this.OnClearProductVideoReferenceVideo;
                }
                break;
            case 385:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element385 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element385).Click += this.OnProductVideoChangeTheme;
                }
                break;
            case 386:
                {
                    this.VideoCaptureOptions = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 388:
                {
                    this.VideoReferenceErrors = (global::Microsoft.UI.Xaml.Controls.TextBlock)(target);
                }
                break;
            case 389:
                {
                    this.VideoReferencePlayer = (global::Microsoft.UI.Xaml.Controls.MediaPlayerElement)(target);
                    ((global::Microsoft.UI.Xaml.UIElement)this.VideoReferencePlayer).DoubleTapped += this.OnOpenVideoFile;
                    ((global::Microsoft.UI.Xaml.FrameworkElement)this.VideoReferencePlayer).Loaded += this.OnVideoReferencePlayerLoaded;
                }
                break;
            case 391:
                {
                    this.VideoReferenceFallback = (global::Microsoft.UI.Xaml.Controls.Border)(target);
                }
                break;
            case 394:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element394 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element394).Click += this.OnPickVideo;
                }
                break;
            case 398:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element398 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element398).Click += this.OnSelectReferenceVideo;
                }
                break;
            case 400:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element400 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element400).Click += this.OnRemoveReferenceVideo;
                }
                break;
            case 407:
                {
                    this.VideoReferenceFallbackPoster = (global::Microsoft.UI.Xaml.Controls.Image)(target);
                }
                break;
            case 408:
                {
                    this.VideoReferenceFallbackText = (global::Microsoft.UI.Xaml.Controls.TextBlock)(target);
                }
                break;
            case 409:
                {
                    global::Microsoft.UI.Xaml.Controls.Image element409 = (global::Microsoft.UI.Xaml.Controls.Image)target;
                    ((global::Microsoft.UI.Xaml.UIElement)element409).DoubleTapped += this.OnOpenImageFile;
                }
                break;
            case 410:
                {
                    this.VideoReferenceAddButton = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.VideoReferenceAddButton).Click += this.OnPickVideo;
                }
                break;
            case 411:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element411 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element411).Click += this.OnClearVideo;
                }
                break;
            case 412:
                {
                    this.AccessoryRemovalButton = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.AccessoryRemovalButton).Click += this.OnConfigureAccessoryRemoval;
                }
                break;
            case 413:
                {
                    this.VideoReferenceActionText = (global::Microsoft.UI.Xaml.Controls.TextBlock)(target);
                }
                break;
            case 414:
                {
                    this.ReferenceEditModeChoice = (global::Microsoft.UI.Xaml.Controls.RadioButton)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.ReferenceEditModeChoice).Checked += this.OnVideoCaptureChecked;
                }
                break;
            case 415:
                {
                    this.TalkingWorkflowButton = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.TalkingWorkflowButton).Click += this.OnTalkingWorkflow;
                }
                break;
            case 416:
                {
                    this.OriginalWorkflowButton = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.OriginalWorkflowButton).Click += this.OnVideoWorkflow;
                }
                break;
            case 417:
                {
                    this.SelfDirectedModeChoice = (global::Microsoft.UI.Xaml.Controls.RadioButton)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.SelfDirectedModeChoice).Checked += this.OnVideoCaptureChecked;
                }
                break;
            case 418:
                {
                    this.VideoSceneEditSummary = (global::Microsoft.UI.Xaml.Controls.StackPanel)(target);
                }
                break;
            case 421:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element421 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element421).Click += this.OnClearSceneEdit;
                }
                break;
            case 422:
                {
                    this.VideoReferenceNote = (global::Microsoft.UI.Xaml.Controls.TextBlock)(target);
                }
                break;
            case 423:
                {
                    this.VideoLeftColumn = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 424:
                {
                    this.VideoClothingScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)(target);
                    ((global::Microsoft.UI.Xaml.FrameworkElement)this.VideoClothingScroll).SizeChanged += this.OnWorkspacePanelSizeChanged;
                }
                break;
            case 425:
                {
                    this.VideoClothingBorder = (global::Microsoft.UI.Xaml.Controls.Border)(target);
                }
                break;
            case 429:
                {
                    this.VideoSourceGallery = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                    ((global::Microsoft.UI.Xaml.FrameworkElement)this.VideoSourceGallery).SizeChanged += this.OnVideoSourceGallerySizeChanged;
                }
                break;
            case 433:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element433 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element433).Click += this.OnPickReplacementScope;
                }
                break;
            case 436:
                {
                    this.VideoAccessoryCenterButton = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.VideoAccessoryCenterButton).Click += this.OnPickMyAccessories;
                }
                break;
            case 437:
                {
                    this.ProductCard = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 438:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element438 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element438).Click += this.OnClearProductImages;
                }
                break;
            case 441:
                {
                    global::Microsoft.UI.Xaml.Controls.Grid element441 = (global::Microsoft.UI.Xaml.Controls.Grid)target;
                    ((global::Microsoft.UI.Xaml.UIElement)element441).DoubleTapped += this.OnOpenTileFile;
                }
                break;
            case 442:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element442 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element442).Click += this.OnRemoveProductImage;
                }
                break;
            case 444:
                {
                    this.VideoDetailsHint = (global::Microsoft.UI.Xaml.Controls.TextBlock)(target);
                }
                break;
            case 446:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element446 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element446).Click += this.OnPickImage;
                }
                break;
            case 449:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element449 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element449).Click += this.OnSelectVideoSource;
                }
                break;
            case 451:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element451 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element451).Click += this.OnRemoveVideoSource;
                }
                break;
            case 452:
                {
                    global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element452 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)element452).Click += this.OnMoveVideoSourceUp;
                }
                break;
            case 453:
                {
                    global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element453 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)element453).Click += this.OnMoveVideoSourceDown;
                }
                break;
            case 455:
                {
                    global::Microsoft.UI.Xaml.Controls.Image element455 = (global::Microsoft.UI.Xaml.Controls.Image)target;
                    ((global::Microsoft.UI.Xaml.UIElement)element455).DoubleTapped += this.OnZoomVideoSource;
                }
                break;
            case 456:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element456 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element456).Click += this.OnPickImage;
                }
                break;
            case 457:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element457 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element457).Click += this.OnRemoveSelectedVideoSource;
                }
                break;
            case 462:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element462 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element462).Click += this.OnStopVideoBatch;
                }
                break;
            case 469:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element469 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element469).Click += this.OnVideoBatchSelectAll;
                }
                break;
            case 470:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element470 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element470).Click += this.OnVideoBatchClearSelection;
                }
                break;
            case 471:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element471 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element471).Click += this.OnExitVideoBatch;
                }
                break;
            case 475:
                {
                    this.ProductVideoImagesDrop = (global::Microsoft.UI.Xaml.Controls.Border)(target);
                }
                break;
            case 480:
                {
                    this.ProductVideoMaterialsDrop = (global::Microsoft.UI.Xaml.Controls.Border)(target);
                }
                break;
            case 483:
                {
                    this.ProductVideoThemeBox = (global::Microsoft.UI.Xaml.Controls.TextBox)(target);
                }
                break;
            case 488:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element488 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element488).Click += this.OnRemoveProductVideoMaterial;
                }
                break;
            case 490:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element490 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element490).Click += this.OnPickProductVideoMaterials;
                }
                break;
            case 491:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element491 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element491).Click += this.OnClearProductVideoMaterials;
                }
                break;
            case 494:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element494 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element494).Click += this.OnPickProductVideoBackground;
                }
                break;
            case 495:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element495 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element495).Click += this.OnClearProductVideoBackground;
                }
                break;
            case 500:
                {
                    global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element500 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)element500).Click += this.OnPickProductVideoImage;
                }
                break;
            case 501:
                {
                    global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element501 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)element501).Click += this.OnPickProductVideoCatalogImage;
                }
                break;
            case 502:
                {
                    global::Microsoft.UI.Xaml.Controls.Grid element502 = (global::Microsoft.UI.Xaml.Controls.Grid)target;
                    ((global::Microsoft.UI.Xaml.UIElement)element502).DoubleTapped += this.OnPreviewProductVideoProductImage;
                }
                break;
            case 503:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element503 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element503).Click += this.OnRemoveProductVideoImage;
                }
                break;
            case 505:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element505 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element505).Click += this.OnResetProductVideoProject;
                }
                break;
            case 506:
                {
                    this.VideoDetailsButton = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.VideoDetailsButton).Click += this.OnPickProductImages;
                }
                break;
            case 507:
                {
                    this.VideoSourceAddButton = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                }
                break;
            case 508:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element508 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element508).Click += this.OnPickCatalogImage;
                }
                break;
            case 509:
                {
                    global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element509 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)element509).Click += this.OnPickImage;
                }
                break;
            case 510:
                {
                    global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element510 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)element510).Click += this.OnPickVideoBatchDirectory;
                }
                break;
            case 511:
                {
                    this.VideoSourcesSubtitle = (global::Microsoft.UI.Xaml.Controls.TextBlock)(target);
                }
                break;
            case 512:
                {
                    this.ProductVideoRailLayout = (global::Microsoft.UI.Xaml.Controls.Grid)(target);
                }
                break;
            case 513:
                {
                    this.ProductVideoRailList = (global::Microsoft.UI.Xaml.Controls.ListView)(target);
                    ((global::Microsoft.UI.Xaml.Controls.ListViewBase)this.ProductVideoRailList).ItemClick += this.OnProductVideoRailItemClick;
                    ((global::Microsoft.UI.Xaml.Controls.ListViewBase)this.ProductVideoRailList).ContainerContentChanging += this.OnProductVideoRailContainerContentChanging;
                }
                break;
            case 514:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element514 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element514).Click += this.OnLoadMoreProductVideoSessions;
                }
                break;
            case 515:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element515 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element515).Click += this.OnNewProductVideoSession;
                }
                break;
            case 521:
                {
                    this.ProductVideoRailTitle = (global::Microsoft.UI.Xaml.Controls.TextBlock)(target);
                }
                break;
            case 522:
                {
                    this.ProductVideoRailToggle = (global::Microsoft.UI.Xaml.Controls.Button)(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ProductVideoRailToggle).Click += this.OnToggleProductVideoRail;
                }
                break;
            case 523:
                {
                    global::Microsoft.UI.Xaml.Controls.RadioButton element523 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element523).Click += this.OnStandardVideoTabClick;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element523).Checked += this.OnVideoPresentationChecked;
                }
                break;
            case 524:
                {
                    global::Microsoft.UI.Xaml.Controls.RadioButton element524 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element524).Click += this.OnStandardVideoTabClick;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element524).Checked += this.OnVideoPresentationChecked;
                }
                break;
            case 525:
                {
                    global::Microsoft.UI.Xaml.Controls.RadioButton element525 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element525).Click += this.OnStandardVideoTabClick;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element525).Checked += this.OnVideoPresentationChecked;
                }
                break;
            case 526:
                {
                    global::Microsoft.UI.Xaml.Controls.RadioButton element526 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element526).Click += this.OnStandardVideoTabClick;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element526).Checked += this.OnVideoPresentationChecked;
                }
                break;
            case 527:
                {
                    global::Microsoft.UI.Xaml.Controls.RadioButton element527 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element527).Click += this.OnStandardVideoTabClick;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element527).Checked += this.OnVideoPresentationChecked;
                }
                break;
            case 528:
                {
                    global::Microsoft.UI.Xaml.Controls.RadioButton element528 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)element528).Checked += this.OnLongVideoWorkspaceChecked;
                }
                break;
            case 531:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element531 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element531).Click += this.OnPhotoFinish;
                }
                break;
        }
        this._contentLoaded = true;
    }
}
