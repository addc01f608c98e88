#pragma warning disable 1591
//------------------------------------------------------------------------------
// The member accessors that the provider's member table (XamlTypeInfo.2.g.cs) names from
// member 91 on, in the form of the accessors up to 90.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.AIVideoStudio_App_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
#region Member accessors from 91
        private global::System.Object get_91_ModelLibraryCard_LookLoading(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.ModelLibraryCard)instance).LookLoading;
        }
        private void set_91_ModelLibraryCard_LookLoading(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.ModelLibraryCard)instance).LookLoading = (global::System.Boolean)Value;
        }
        private global::System.Object get_92_ModelLibraryCard_PhotoLoading(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.ModelLibraryCard)instance).PhotoLoading;
        }
        private void set_92_ModelLibraryCard_PhotoLoading(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.ModelLibraryCard)instance).PhotoLoading = (global::System.Boolean)Value;
        }
        private global::System.Object get_93_ModelLibraryCard_Name(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.ModelLibraryCard)instance).Name;
        }
        private global::System.Object get_94_ModelLibraryCard_GenderLabel(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.ModelLibraryCard)instance).GenderLabel;
        }
        private global::System.Object get_95_ModelLibraryCard_MenuVisibility(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.ModelLibraryCard)instance).MenuVisibility;
        }
        private global::System.Object get_96_ModelLibraryCard_Photo(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.ModelLibraryCard)instance).Photo;
        }
        private void set_96_ModelLibraryCard_Photo(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.ModelLibraryCard)instance).Photo = (global::Microsoft.UI.Xaml.Media.ImageSource)Value;
        }
        private global::System.Object get_97_ModelLibraryPage_Selected(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.ModelLibraryPage)instance).Selected;
        }
        private global::System.Object get_98_OotdPage_Scenes(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdPage)instance).Scenes;
        }
        private global::System.Object get_99_OotdSceneCard_Number(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).Number;
        }
        private void set_99_OotdSceneCard_Number(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).Number = (global::System.Int32)Value;
        }
        private global::System.Object get_100_OotdSceneCard_VideoTaskId(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).VideoTaskId;
        }
        private void set_100_OotdSceneCard_VideoTaskId(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).VideoTaskId = (global::System.String)Value;
        }
        private global::System.Object get_101_OotdSceneCard_VideoUsageId(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).VideoUsageId;
        }
        private void set_101_OotdSceneCard_VideoUsageId(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).VideoUsageId = (global::System.Int64)Value;
        }
        private global::System.Object get_102_OotdSceneCard_VideoJobId(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).VideoJobId;
        }
        private void set_102_OotdSceneCard_VideoJobId(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).VideoJobId = (global::System.String)Value;
        }
        private global::System.Object get_103_OotdSceneCard_VideoLineId(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).VideoLineId;
        }
        private void set_103_OotdSceneCard_VideoLineId(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).VideoLineId = (global::System.String)Value;
        }
        private global::System.Object get_104_OotdSceneCard_VideoSeconds(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).VideoSeconds;
        }
        private void set_104_OotdSceneCard_VideoSeconds(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).VideoSeconds = (global::System.Int32)Value;
        }
        private global::System.Object get_105_OotdSceneCard_VideoTier(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).VideoTier;
        }
        private void set_105_OotdSceneCard_VideoTier(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).VideoTier = (global::System.String)Value;
        }
        private global::System.Object get_106_OotdSceneCard_CanResumeVideo(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).CanResumeVideo;
        }
        private global::System.Object get_107_OotdSceneCard_NumberLabel(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).NumberLabel;
        }
        private global::System.Object get_108_OotdSceneCard_Persona(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).Persona;
        }
        private void set_108_OotdSceneCard_Persona(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).Persona = (global::System.String)Value;
        }
        private global::System.Object get_109_OotdSceneCard_Path(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).Path;
        }
        private void set_109_OotdSceneCard_Path(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).Path = (global::System.String)Value;
        }
        private global::System.Object get_110_OotdSceneCard_HasImage(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).HasImage;
        }
        private global::System.Object get_111_OotdSceneCard_Status(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).Status;
        }
        private void set_111_OotdSceneCard_Status(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).Status = (global::System.String)Value;
        }
        private global::System.Object get_112_OotdSceneCard_VideoPath(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).VideoPath;
        }
        private void set_112_OotdSceneCard_VideoPath(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).VideoPath = (global::System.String)Value;
        }
        private global::System.Object get_113_OotdSceneCard_HasVideo(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).HasVideo;
        }
        private global::System.Object get_114_OotdSceneCard_IsSelected(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).IsSelected;
        }
        private void set_114_OotdSceneCard_IsSelected(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).IsSelected = (global::System.Boolean)Value;
        }
        private global::System.Object get_115_OotdSceneCard_VideoStatus(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).VideoStatus;
        }
        private void set_115_OotdSceneCard_VideoStatus(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).VideoStatus = (global::System.String)Value;
        }
        private global::System.Object get_116_OotdSceneCard_HasVideoStatus(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdSceneCard)instance).HasVideoStatus;
        }
        private global::System.Object get_117_OotdPage_Assets(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdPage)instance).Assets;
        }
        private global::System.Object get_118_OotdAssetItem_Path(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdAssetItem)instance).Path;
        }
        private global::System.Object get_119_OotdAssetItem_Name(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdAssetItem)instance).Name;
        }
        private global::System.Object get_120_OotdPage_AssetCountText(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdPage)instance).AssetCountText;
        }
        private global::System.Object get_121_OotdPage_PreviewPath(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdPage)instance).PreviewPath;
        }
        private global::System.Object get_122_OotdPage_HasPreview(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdPage)instance).HasPreview;
        }
        private global::System.Object get_123_OotdPage_IdentityPhotoPath(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdPage)instance).IdentityPhotoPath;
        }
        private global::System.Object get_124_OotdPage_IdentityLabel(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdPage)instance).IdentityLabel;
        }
        private global::System.Object get_125_OotdPage_HasIdentity(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdPage)instance).HasIdentity;
        }
        private global::System.Object get_126_OotdPage_HasIdentityOrOriginal(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdPage)instance).HasIdentityOrOriginal;
        }
        private global::System.Object get_127_OotdPage_CanKeepOriginal(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdPage)instance).CanKeepOriginal;
        }
        private global::System.Object get_128_OotdPage_QuoteText(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdPage)instance).QuoteText;
        }
        private global::System.Object get_129_OotdPage_QuoteDetail(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.OotdPage)instance).QuoteDetail;
        }
        private global::System.Object get_130_SettingsPage_ViewModel(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.SettingsPage)instance).ViewModel;
        }
        private global::System.Object get_131_SettingsPage_FramingComposer(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.SettingsPage)instance).FramingComposer;
        }
        private global::System.Object get_132_NavigationView_IsBackButtonVisible(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsBackButtonVisible;
        }
        private void set_132_NavigationView_IsBackButtonVisible(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsBackButtonVisible = (global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible)Value;
        }
        private global::System.Object get_133_NavigationView_IsSettingsVisible(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsSettingsVisible;
        }
        private void set_133_NavigationView_IsSettingsVisible(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsSettingsVisible = (global::System.Boolean)Value;
        }
        private global::System.Object get_134_NavigationView_PaneDisplayMode(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneDisplayMode;
        }
        private void set_134_NavigationView_PaneDisplayMode(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneDisplayMode = (global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode)Value;
        }
        private global::System.Object get_135_NavigationView_OpenPaneLength(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).OpenPaneLength;
        }
        private void set_135_NavigationView_OpenPaneLength(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).OpenPaneLength = (global::System.Double)Value;
        }
        private global::System.Object get_136_NavigationView_IsPaneToggleButtonVisible(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneToggleButtonVisible;
        }
        private void set_136_NavigationView_IsPaneToggleButtonVisible(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneToggleButtonVisible = (global::System.Boolean)Value;
        }
        private global::System.Object get_137_NavigationView_PaneHeader(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneHeader;
        }
        private void set_137_NavigationView_PaneHeader(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneHeader = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private global::System.Object get_138_NavigationView_PaneFooter(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneFooter;
        }
        private void set_138_NavigationView_PaneFooter(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneFooter = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private global::System.Object get_139_NavigationView_MenuItems(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItems;
        }
        private global::System.Object get_140_NavigationView_AlwaysShowHeader(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).AlwaysShowHeader;
        }
        private void set_140_NavigationView_AlwaysShowHeader(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).AlwaysShowHeader = (global::System.Boolean)Value;
        }
        private global::System.Object get_141_NavigationView_AutoSuggestBox(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).AutoSuggestBox;
        }
        private void set_141_NavigationView_AutoSuggestBox(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).AutoSuggestBox = (global::Microsoft.UI.Xaml.Controls.AutoSuggestBox)Value;
        }
        private global::System.Object get_142_NavigationView_CompactModeThresholdWidth(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).CompactModeThresholdWidth;
        }
        private void set_142_NavigationView_CompactModeThresholdWidth(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).CompactModeThresholdWidth = (global::System.Double)Value;
        }
        private global::System.Object get_143_NavigationView_CompactPaneLength(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).CompactPaneLength;
        }
        private void set_143_NavigationView_CompactPaneLength(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).CompactPaneLength = (global::System.Double)Value;
        }
        private global::System.Object get_144_NavigationView_ContentOverlay(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ContentOverlay;
        }
        private void set_144_NavigationView_ContentOverlay(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ContentOverlay = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private global::System.Object get_145_NavigationView_DisplayMode(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).DisplayMode;
        }
        private global::System.Object get_146_NavigationView_ExpandedModeThresholdWidth(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ExpandedModeThresholdWidth;
        }
        private void set_146_NavigationView_ExpandedModeThresholdWidth(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ExpandedModeThresholdWidth = (global::System.Double)Value;
        }
        private global::System.Object get_147_NavigationView_FooterMenuItems(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).FooterMenuItems;
        }
        private global::System.Object get_148_NavigationView_FooterMenuItemsSource(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).FooterMenuItemsSource;
        }
        private void set_148_NavigationView_FooterMenuItemsSource(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).FooterMenuItemsSource = (global::System.Object)Value;
        }
        private global::System.Object get_149_NavigationView_Header(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).Header;
        }
        private void set_149_NavigationView_Header(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).Header = (global::System.Object)Value;
        }
        private global::System.Object get_150_NavigationView_HeaderTemplate(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).HeaderTemplate;
        }
        private void set_150_NavigationView_HeaderTemplate(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private global::System.Object get_151_NavigationView_IsBackEnabled(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsBackEnabled;
        }
        private void set_151_NavigationView_IsBackEnabled(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsBackEnabled = (global::System.Boolean)Value;
        }
        private global::System.Object get_152_NavigationView_IsPaneOpen(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneOpen;
        }
        private void set_152_NavigationView_IsPaneOpen(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneOpen = (global::System.Boolean)Value;
        }
        private global::System.Object get_153_NavigationView_IsPaneVisible(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneVisible;
        }
        private void set_153_NavigationView_IsPaneVisible(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneVisible = (global::System.Boolean)Value;
        }
        private global::System.Object get_154_NavigationView_IsTitleBarAutoPaddingEnabled(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsTitleBarAutoPaddingEnabled;
        }
        private void set_154_NavigationView_IsTitleBarAutoPaddingEnabled(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsTitleBarAutoPaddingEnabled = (global::System.Boolean)Value;
        }
        private global::System.Object get_155_NavigationView_MenuItemContainerStyle(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemContainerStyle;
        }
        private void set_155_NavigationView_MenuItemContainerStyle(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemContainerStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        private global::System.Object get_156_NavigationView_MenuItemContainerStyleSelector(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemContainerStyleSelector;
        }
        private void set_156_NavigationView_MenuItemContainerStyleSelector(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemContainerStyleSelector = (global::Microsoft.UI.Xaml.Controls.StyleSelector)Value;
        }
        private global::System.Object get_157_NavigationView_MenuItemTemplate(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemTemplate;
        }
        private void set_157_NavigationView_MenuItemTemplate(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private global::System.Object get_158_NavigationView_MenuItemTemplateSelector(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemTemplateSelector;
        }
        private void set_158_NavigationView_MenuItemTemplateSelector(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector)Value;
        }
        private global::System.Object get_159_NavigationView_MenuItemsSource(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemsSource;
        }
        private void set_159_NavigationView_MenuItemsSource(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemsSource = (global::System.Object)Value;
        }
        private global::System.Object get_160_NavigationView_OverflowLabelMode(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).OverflowLabelMode;
        }
        private void set_160_NavigationView_OverflowLabelMode(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).OverflowLabelMode = (global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode)Value;
        }
        private global::System.Object get_161_NavigationView_PaneCustomContent(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneCustomContent;
        }
        private void set_161_NavigationView_PaneCustomContent(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneCustomContent = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private global::System.Object get_162_NavigationView_PaneTitle(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneTitle;
        }
        private void set_162_NavigationView_PaneTitle(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneTitle = (global::System.String)Value;
        }
        private global::System.Object get_163_NavigationView_PaneToggleButtonStyle(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneToggleButtonStyle;
        }
        private void set_163_NavigationView_PaneToggleButtonStyle(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneToggleButtonStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        private global::System.Object get_164_NavigationView_SelectedItem(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).SelectedItem;
        }
        private void set_164_NavigationView_SelectedItem(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).SelectedItem = (global::System.Object)Value;
        }
        private global::System.Object get_165_NavigationView_SelectionFollowsFocus(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).SelectionFollowsFocus;
        }
        private void set_165_NavigationView_SelectionFollowsFocus(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).SelectionFollowsFocus = (global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus)Value;
        }
        private global::System.Object get_166_NavigationView_SettingsItem(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).SettingsItem;
        }
        private global::System.Object get_167_NavigationView_ShoulderNavigationEnabled(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ShoulderNavigationEnabled;
        }
        private void set_167_NavigationView_ShoulderNavigationEnabled(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ShoulderNavigationEnabled = (global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled)Value;
        }
        private global::System.Object get_168_NavigationView_TemplateSettings(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).TemplateSettings;
        }
        private global::System.Object get_169_NavigationViewItemBase_IsSelected(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase)instance).IsSelected;
        }
        private void set_169_NavigationViewItemBase_IsSelected(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase)instance).IsSelected = (global::System.Boolean)Value;
        }
        private global::System.Object get_170_NavigationViewItem_Icon(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).Icon;
        }
        private void set_170_NavigationViewItem_Icon(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).Icon = (global::Microsoft.UI.Xaml.Controls.IconElement)Value;
        }
        private global::System.Object get_171_NavigationViewItem_CompactPaneLength(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).CompactPaneLength;
        }
        private global::System.Object get_172_NavigationViewItem_HasUnrealizedChildren(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).HasUnrealizedChildren;
        }
        private void set_172_NavigationViewItem_HasUnrealizedChildren(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).HasUnrealizedChildren = (global::System.Boolean)Value;
        }
        private global::System.Object get_173_NavigationViewItem_InfoBadge(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).InfoBadge;
        }
        private void set_173_NavigationViewItem_InfoBadge(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).InfoBadge = (global::Microsoft.UI.Xaml.Controls.InfoBadge)Value;
        }
        private global::System.Object get_174_NavigationViewItem_IsChildSelected(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).IsChildSelected;
        }
        private void set_174_NavigationViewItem_IsChildSelected(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).IsChildSelected = (global::System.Boolean)Value;
        }
        private global::System.Object get_175_NavigationViewItem_IsExpanded(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).IsExpanded;
        }
        private void set_175_NavigationViewItem_IsExpanded(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).IsExpanded = (global::System.Boolean)Value;
        }
        private global::System.Object get_176_NavigationViewItem_MenuItems(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).MenuItems;
        }
        private global::System.Object get_177_NavigationViewItem_MenuItemsSource(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).MenuItemsSource;
        }
        private void set_177_NavigationViewItem_MenuItemsSource(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).MenuItemsSource = (global::System.Object)Value;
        }
        private global::System.Object get_178_NavigationViewItem_SelectsOnInvoked(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).SelectsOnInvoked;
        }
        private void set_178_NavigationViewItem_SelectsOnInvoked(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).SelectsOnInvoked = (global::System.Boolean)Value;
        }
        private global::System.Object get_179_ShellPage_ViewModel(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.ShellPage)instance).ViewModel;
        }
        private global::System.Object get_180_RadioMenuFlyoutItem_GroupName(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem)instance).GroupName;
        }
        private void set_180_RadioMenuFlyoutItem_GroupName(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem)instance).GroupName = (global::System.String)Value;
        }
        private global::System.Object get_181_RadioMenuFlyoutItem_IsChecked(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem)instance).IsChecked;
        }
        private void set_181_RadioMenuFlyoutItem_IsChecked(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem)instance).IsChecked = (global::System.Boolean)Value;
        }
        private global::System.Object get_182_RadioMenuFlyoutItem_AreCheckStatesEnabled(global::System.Object instance)
        {
            return global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem.GetAreCheckStatesEnabled(
            (global::Microsoft.UI.Xaml.Controls.MenuFlyoutSubItem)instance);
        }
        private void set_182_RadioMenuFlyoutItem_AreCheckStatesEnabled(global::System.Object instance, global::System.Object Value)
        {
            global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem.SetAreCheckStatesEnabled(
            (global::Microsoft.UI.Xaml.Controls.MenuFlyoutSubItem)instance,
            (global::System.Boolean)Value);
        }
        private global::System.Object get_183_StudioPage_TaskChips(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StudioPage)instance).TaskChips;
        }
        private global::System.Object get_184_StudioTaskChip_JobId(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StudioTaskChip)instance).JobId;
        }
        private global::System.Object get_185_StudioTaskChip_Title(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StudioTaskChip)instance).Title;
        }
        private global::System.Object get_186_StudioTaskChip_Meta(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StudioTaskChip)instance).Meta;
        }
        private global::System.Object get_187_StudioTaskChip_StatusText(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StudioTaskChip)instance).StatusText;
        }
        private global::System.Object get_188_StudioTaskChip_StatusBrush(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StudioTaskChip)instance).StatusBrush;
        }
        private global::System.Object get_189_StudioTaskChip_IsSelected(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StudioTaskChip)instance).IsSelected;
        }
        private void set_189_StudioTaskChip_IsSelected(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.StudioTaskChip)instance).IsSelected = (global::System.Boolean)Value;
        }
        private global::System.Object get_190_StudioTaskChip_ChipBackground(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StudioTaskChip)instance).ChipBackground;
        }
        private global::System.Object get_191_StudioTaskChip_ChipBorderBrush(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StudioTaskChip)instance).ChipBorderBrush;
        }
        private global::System.Object get_192_StudioPage_ViewModel(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StudioPage)instance).ViewModel;
        }
        private global::System.Object get_193_StudioPage_Materials(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StudioPage)instance).Materials;
        }
        private global::System.Object get_194_StudioMaterialTile_Slot(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioMaterialTile)instance).Slot;
        }
        private global::System.Object get_195_StudioMaterialTile_Label(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioMaterialTile)instance).Label;
        }
        private global::System.Object get_196_StudioMaterialTile_ImageIndex(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioMaterialTile)instance).ImageIndex;
        }
        private global::System.Object get_197_StudioMaterialTile_HasImage(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioMaterialTile)instance).HasImage;
        }
        private global::System.Object get_198_StudioMaterialTile_IsAdd(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioMaterialTile)instance).IsAdd;
        }
        private global::System.Object get_199_StudioMaterialTile_Path(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioMaterialTile)instance).Path;
        }
        private global::System.Object get_200_StudioMaterialTile_IsActive(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioMaterialTile)instance).IsActive;
        }
        private void set_200_StudioMaterialTile_IsActive(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioMaterialTile)instance).IsActive = (global::System.Boolean)Value;
        }
        private global::System.Object get_201_StudioPage_Styles(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StudioPage)instance).Styles;
        }
        private global::System.Object get_202_StudioStyleTile_Style(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).Style;
        }
        private global::System.Object get_203_StudioStyleTile_Public(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).Public;
        }
        private global::System.Object get_204_StudioStyleTile_Name(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).Name;
        }
        private global::System.Object get_205_StudioStyleTile_SortTimestamp(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).SortTimestamp;
        }
        private global::System.Object get_206_StudioStyleTile_Summary(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).Summary;
        }
        private global::System.Object get_207_StudioStyleTile_ThumbnailLoading(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).ThumbnailLoading;
        }
        private void set_207_StudioStyleTile_ThumbnailLoading(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).ThumbnailLoading = (global::System.Boolean)Value;
        }
        private global::System.Object get_208_StudioStyleTile_ReferenceStyleId(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).ReferenceStyleId;
        }
        private void set_208_StudioStyleTile_ReferenceStyleId(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).ReferenceStyleId = (global::System.String)Value;
        }
        private global::System.Object get_209_StudioStyleTile_Reference(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).Reference;
        }
        private void set_209_StudioStyleTile_Reference(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).Reference = (global::AIVideoStudio.Core.Models.PhotoStyleReference)Value;
        }
        private global::System.Object get_210_StudioStyleTile_MakeupPath(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).MakeupPath;
        }
        private void set_210_StudioStyleTile_MakeupPath(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).MakeupPath = (global::System.String)Value;
        }
        private global::System.Object get_211_StudioStyleTile_MakeupDescription(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).MakeupDescription;
        }
        private void set_211_StudioStyleTile_MakeupDescription(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).MakeupDescription = (global::System.String)Value;
        }
        private global::System.Object get_212_StudioStyleTile_ReferencePath(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).ReferencePath;
        }
        private void set_212_StudioStyleTile_ReferencePath(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).ReferencePath = (global::System.String)Value;
        }
        private global::System.Object get_213_StudioStyleTile_OriginalReferencePath(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).OriginalReferencePath;
        }
        private void set_213_StudioStyleTile_OriginalReferencePath(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).OriginalReferencePath = (global::System.String)Value;
        }
        private global::System.Object get_214_StudioStyleTile_HalfBodyHeroCrop(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).HalfBodyHeroCrop;
        }
        private void set_214_StudioStyleTile_HalfBodyHeroCrop(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).HalfBodyHeroCrop = (global::System.Boolean)Value;
        }
        private global::System.Object get_215_StudioStyleTile_BackgroundPath(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).BackgroundPath;
        }
        private void set_215_StudioStyleTile_BackgroundPath(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).BackgroundPath = (global::System.String)Value;
        }
        private global::System.Object get_216_StudioStyleTile_BackgroundPaths(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).BackgroundPaths;
        }
        private void set_216_StudioStyleTile_BackgroundPaths(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).BackgroundPaths = (global::System.Collections.Generic.IReadOnlyList<global::System.String>)Value;
        }
        private global::System.Object get_217_StudioStyleTile_FullBodyReferencePath(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).FullBodyReferencePath;
        }
        private void set_217_StudioStyleTile_FullBodyReferencePath(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).FullBodyReferencePath = (global::System.String)Value;
        }
        private global::System.Object get_218_StudioStyleTile_BodyReferencePath(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).BodyReferencePath;
        }
        private void set_218_StudioStyleTile_BodyReferencePath(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).BodyReferencePath = (global::System.String)Value;
        }
        private global::System.Object get_219_StudioStyleTile_BodyMetrics(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).BodyMetrics;
        }
        private void set_219_StudioStyleTile_BodyMetrics(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).BodyMetrics = (global::AIVideoStudio.Core.Models.ShootBodyMetrics)Value;
        }
        private global::System.Object get_220_StudioStyleTile_CaptureEvidencePath(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).CaptureEvidencePath;
        }
        private void set_220_StudioStyleTile_CaptureEvidencePath(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).CaptureEvidencePath = (global::System.String)Value;
        }
        private global::System.Object get_221_StudioStyleTile_ActionEvidencePaths(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).ActionEvidencePaths;
        }
        private void set_221_StudioStyleTile_ActionEvidencePaths(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).ActionEvidencePaths = (global::System.Collections.Generic.IReadOnlyList<global::System.String>)Value;
        }
        private global::System.Object get_222_StudioStyleTile_BackgroundLabel(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).BackgroundLabel;
        }
        private void set_222_StudioStyleTile_BackgroundLabel(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).BackgroundLabel = (global::System.String)Value;
        }
        private global::System.Object get_223_StudioStyleTile_SuggestedCapture(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).SuggestedCapture;
        }
        private void set_223_StudioStyleTile_SuggestedCapture(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).SuggestedCapture = (global::System.Nullable<global::AIVideoStudio.Core.Services.CaptureLook>)Value;
        }
        private global::System.Object get_224_StudioStyleTile_SuggestedHeadless(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).SuggestedHeadless;
        }
        private void set_224_StudioStyleTile_SuggestedHeadless(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).SuggestedHeadless = (global::System.Boolean)Value;
        }
        private global::System.Object get_225_StudioStyleTile_PreviewPath(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).PreviewPath;
        }
        private void set_225_StudioStyleTile_PreviewPath(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).PreviewPath = (global::System.String)Value;
        }
        private global::System.Object get_226_StudioStyleTile_BackgroundPromptShown(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).BackgroundPromptShown;
        }
        private void set_226_StudioStyleTile_BackgroundPromptShown(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).BackgroundPromptShown = (global::System.Boolean)Value;
        }
        private global::System.Object get_227_StudioStyleTile_HasReference(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).HasReference;
        }
        private global::System.Object get_228_StudioStyleTile_ThumbnailPath(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).ThumbnailPath;
        }
        private void set_228_StudioStyleTile_ThumbnailPath(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).ThumbnailPath = (global::System.String)Value;
        }
        private global::System.Object get_229_StudioStyleTile_IsSelected(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).IsSelected;
        }
        private void set_229_StudioStyleTile_IsSelected(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).IsSelected = (global::System.Boolean)Value;
        }
        private global::System.Object get_230_StudioStyleTile_IsBusy(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).IsBusy;
        }
        private void set_230_StudioStyleTile_IsBusy(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).IsBusy = (global::System.Boolean)Value;
        }
        private global::System.Object get_231_StudioStyleTile_NeedsBackgroundPrompt(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).NeedsBackgroundPrompt;
        }
        private void set_231_StudioStyleTile_NeedsBackgroundPrompt(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.ViewModels.StudioStyleTile)instance).NeedsBackgroundPrompt = (global::System.Boolean)Value;
        }
        private global::System.Object get_232_StyleLibraryPage_Cards(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryPage)instance).Cards;
        }
        private global::System.Object get_233_StyleLibraryCard_Style(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).Style;
        }
        private void set_233_StyleLibraryCard_Style(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).Style = (global::AIVideoStudio.Core.Services.StyleLibraryStyle)Value;
        }
        private global::System.Object get_234_StyleLibraryCard_Item(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).Item;
        }
        private void set_234_StyleLibraryCard_Item(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).Item = (global::AIVideoStudio.Core.Services.StyleLibraryItem)Value;
        }
        private global::System.Object get_235_StyleLibraryCard_Board(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).Board;
        }
        private void set_235_StyleLibraryCard_Board(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).Board = (global::AIVideoStudio.Core.Services.StyleLibraryBoard)Value;
        }
        private global::System.Object get_236_StyleLibraryCard_Public(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).Public;
        }
        private void set_236_StyleLibraryCard_Public(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).Public = (global::AIVideoStudio.Core.Services.PublicStyle)Value;
        }
        private global::System.Object get_237_StyleLibraryCard_PublicItemOwner(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).PublicItemOwner;
        }
        private void set_237_StyleLibraryCard_PublicItemOwner(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).PublicItemOwner = (global::AIVideoStudio.Core.Services.PublicStyle)Value;
        }
        private global::System.Object get_238_StyleLibraryCard_Published(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).Published;
        }
        private void set_238_StyleLibraryCard_Published(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).Published = (global::System.Boolean)Value;
        }
        private global::System.Object get_239_StyleLibraryCard_Name(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).Name;
        }
        private global::System.Object get_240_StyleLibraryCard_BatchStatus(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).BatchStatus;
        }
        private void set_240_StyleLibraryCard_BatchStatus(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).BatchStatus = (global::System.String)Value;
        }
        private global::System.Object get_241_StyleLibraryCard_Subtitle(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).Subtitle;
        }
        private global::System.Object get_242_StyleLibraryCard_ActionLabel(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).ActionLabel;
        }
        private global::System.Object get_243_StyleLibraryCard_StyleActionVisibility(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).StyleActionVisibility;
        }
        private global::System.Object get_244_StyleLibraryCard_BoardActionVisibility(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).BoardActionVisibility;
        }
        private global::System.Object get_245_StyleLibraryCard_ItemActionVisibility(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).ItemActionVisibility;
        }
        private global::System.Object get_246_StyleLibraryCard_StyleActionLabel(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).StyleActionLabel;
        }
        private global::System.Object get_247_StyleLibraryCard_SecondVisibility(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).SecondVisibility;
        }
        private global::System.Object get_248_StyleLibraryCard_FirstImage(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).FirstImage;
        }
        private void set_248_StyleLibraryCard_FirstImage(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).FirstImage = (global::Microsoft.UI.Xaml.Media.ImageSource)Value;
        }
        private global::System.Object get_249_StyleLibraryCard_SecondImage(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).SecondImage;
        }
        private void set_249_StyleLibraryCard_SecondImage(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Pages.StyleLibraryCard)instance).SecondImage = (global::Microsoft.UI.Xaml.Media.ImageSource)Value;
        }
        private global::System.Object get_250_SubaccountsPage_IsSessionValid(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.SubaccountsPage)instance).IsSessionValid;
        }
        private global::System.Object get_251_Color_A(global::System.Object instance)
        {
            return ((global::Windows.UI.Color)instance).A;
        }
        private void set_251_Color_A(global::System.Object instance, global::System.Object Value)
        {
            var that = (global::Windows.UI.Color)instance;
            that.A = (global::System.Byte)Value;
        }
        private global::System.Object get_252_Color_R(global::System.Object instance)
        {
            return ((global::Windows.UI.Color)instance).R;
        }
        private void set_252_Color_R(global::System.Object instance, global::System.Object Value)
        {
            var that = (global::Windows.UI.Color)instance;
            that.R = (global::System.Byte)Value;
        }
        private global::System.Object get_253_Color_G(global::System.Object instance)
        {
            return ((global::Windows.UI.Color)instance).G;
        }
        private void set_253_Color_G(global::System.Object instance, global::System.Object Value)
        {
            var that = (global::Windows.UI.Color)instance;
            that.G = (global::System.Byte)Value;
        }
        private global::System.Object get_254_Color_B(global::System.Object instance)
        {
            return ((global::Windows.UI.Color)instance).B;
        }
        private void set_254_Color_B(global::System.Object instance, global::System.Object Value)
        {
            var that = (global::Windows.UI.Color)instance;
            that.B = (global::System.Byte)Value;
        }
        private global::System.Object get_255_CornerRadius_TopLeft(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.CornerRadius)instance).TopLeft;
        }
        private void set_255_CornerRadius_TopLeft(global::System.Object instance, global::System.Object Value)
        {
            var that = (global::Microsoft.UI.Xaml.CornerRadius)instance;
            that.TopLeft = (global::System.Double)Value;
        }
        private global::System.Object get_256_CornerRadius_TopRight(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.CornerRadius)instance).TopRight;
        }
        private void set_256_CornerRadius_TopRight(global::System.Object instance, global::System.Object Value)
        {
            var that = (global::Microsoft.UI.Xaml.CornerRadius)instance;
            that.TopRight = (global::System.Double)Value;
        }
        private global::System.Object get_257_CornerRadius_BottomRight(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.CornerRadius)instance).BottomRight;
        }
        private void set_257_CornerRadius_BottomRight(global::System.Object instance, global::System.Object Value)
        {
            var that = (global::Microsoft.UI.Xaml.CornerRadius)instance;
            that.BottomRight = (global::System.Double)Value;
        }
        private global::System.Object get_258_CornerRadius_BottomLeft(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.CornerRadius)instance).BottomLeft;
        }
        private void set_258_CornerRadius_BottomLeft(global::System.Object instance, global::System.Object Value)
        {
            var that = (global::Microsoft.UI.Xaml.CornerRadius)instance;
            that.BottomLeft = (global::System.Double)Value;
        }
        private global::System.Object get_259_RadialGradientBrush_GradientStops(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).GradientStops;
        }
        private global::System.Object get_260_RadialGradientBrush_RadiusX(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).RadiusX;
        }
        private void set_260_RadialGradientBrush_RadiusX(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).RadiusX = (global::System.Double)Value;
        }
        private global::System.Object get_261_RadialGradientBrush_RadiusY(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).RadiusY;
        }
        private void set_261_RadialGradientBrush_RadiusY(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).RadiusY = (global::System.Double)Value;
        }
        private global::System.Object get_262_RadialGradientBrush_Center(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).Center;
        }
        private void set_262_RadialGradientBrush_Center(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).Center = (global::Windows.Foundation.Point)Value;
        }
        private global::System.Object get_263_RadialGradientBrush_GradientOrigin(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).GradientOrigin;
        }
        private void set_263_RadialGradientBrush_GradientOrigin(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).GradientOrigin = (global::Windows.Foundation.Point)Value;
        }
        private global::System.Object get_264_RadialGradientBrush_InterpolationSpace(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).InterpolationSpace;
        }
        private void set_264_RadialGradientBrush_InterpolationSpace(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).InterpolationSpace = (global::Microsoft.UI.Composition.CompositionColorSpace)Value;
        }
        private global::System.Object get_265_RadialGradientBrush_MappingMode(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).MappingMode;
        }
        private void set_265_RadialGradientBrush_MappingMode(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).MappingMode = (global::Microsoft.UI.Xaml.Media.BrushMappingMode)Value;
        }
        private global::System.Object get_266_RadialGradientBrush_SpreadMethod(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).SpreadMethod;
        }
        private void set_266_RadialGradientBrush_SpreadMethod(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).SpreadMethod = (global::Microsoft.UI.Xaml.Media.GradientSpreadMethod)Value;
        }
        private global::System.Object get_267_TreeViewNode_Children(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Children;
        }
        private global::System.Object get_268_TreeViewNode_Content(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Content;
        }
        private void set_268_TreeViewNode_Content(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Content = (global::System.Object)Value;
        }
        private global::System.Object get_269_TreeViewNode_Depth(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Depth;
        }
        private global::System.Object get_270_TreeViewNode_HasChildren(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasChildren;
        }
        private global::System.Object get_271_TreeViewNode_HasUnrealizedChildren(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren;
        }
        private void set_271_TreeViewNode_HasUnrealizedChildren(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren = (global::System.Boolean)Value;
        }
        private global::System.Object get_272_TreeViewNode_IsExpanded(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded;
        }
        private void set_272_TreeViewNode_IsExpanded(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded = (global::System.Boolean)Value;
        }
        private global::System.Object get_273_TreeViewNode_Parent(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Parent;
        }
#endregion
    }
}
#pragma warning restore 1591
