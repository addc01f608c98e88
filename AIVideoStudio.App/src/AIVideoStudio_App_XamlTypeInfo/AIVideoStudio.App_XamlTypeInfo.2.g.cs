namespace AIVideoStudio.App.AIVideoStudio_App_XamlTypeInfo
{
    using global::System;
    using global::System.Runtime.CompilerServices;
    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Data;
    using global::Microsoft.UI.Xaml.Controls.Primitives;
    using global::Microsoft.UI.Xaml.Markup;

    partial class XamlTypeInfoProvider
    {
        private int LookupTypeIndexByName(string typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }
            for (int i=0; i < _typeNameTable.Length; i++)
            {
                if (string.CompareOrdinal( _typeNameTable[i],typeName) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        private int LookupTypeIndexByType(Type type)
        {
            if (_typeTable == null)
            {
                InitTypeTables();
            }
            for (int i=0; i< _typeTable.Length; i++)
            {
                if (type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }

        object Activate_0_XamlControlsResources() => new global::Microsoft.UI.Xaml.Controls.XamlControlsResources();
        object Activate_4_HelpTip() => new global::AIVideoStudio.App.Controls.HelpTip();
        object Activate_7_BoolToVisibilityConverter() => new global::AIVideoStudio.App.Converters.BoolToVisibilityConverter();
        object Activate_11_ProgressRing() => new global::Microsoft.UI.Xaml.Controls.ProgressRing();
        object Activate_15_LongVideoWorkspace() => new global::AIVideoStudio.App.Controls.LongVideoWorkspace();
        object Activate_16_LongVideoWorkspaceViewModel() => new global::AIVideoStudio.App.Controls.LongVideoWorkspaceViewModel();
        object Activate_17_SettingsViewModel() => new global::AIVideoStudio.App.ViewModels.SettingsViewModel();
        object Activate_19_MainWindow() => new global::AIVideoStudio.App.MainWindow();
        object Activate_22_InfoBar() => new global::Microsoft.UI.Xaml.Controls.InfoBar();
        object Activate_31_InfoBarTemplateSettings() => new global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings();
        object Activate_32_AutoListingPage() => new global::AIVideoStudio.App.Pages.AutoListingPage();
        object Activate_34_PathToImageConverter() => new global::AIVideoStudio.App.Converters.PathToImageConverter();
        object Activate_35_PathToImageErrorConverter() => new global::AIVideoStudio.App.Converters.PathToImageErrorConverter();
        object Activate_36_StringToVisibilityConverter() => new global::AIVideoStudio.App.Converters.StringToVisibilityConverter();
        object Activate_37_ProgressBar() => new global::Microsoft.UI.Xaml.Controls.ProgressBar();
        object Activate_40_NumberBox() => new global::Microsoft.UI.Xaml.Controls.NumberBox();
        object Activate_47_BatchPage() => new global::AIVideoStudio.App.Pages.BatchPage();
        object Activate_49_BuyerShowPage() => new global::AIVideoStudio.App.Pages.BuyerShowPage();
        object Activate_50_InverseBoolConverter() => new global::AIVideoStudio.App.Converters.InverseBoolConverter();
        object Activate_51_IndexEqualsConverter() => new global::AIVideoStudio.App.Converters.IndexEqualsConverter();
        object Activate_52_UrlToImageSourceConverter() => new global::AIVideoStudio.App.Converters.UrlToImageSourceConverter();
        object Activate_53_BoolToInfoBarSeverityConverter() => new global::AIVideoStudio.App.Converters.BoolToInfoBarSeverityConverter();
        object Activate_54_SubmitErrorToInfoBarSeverityConverter() => new global::AIVideoStudio.App.Converters.SubmitErrorToInfoBarSeverityConverter();
        object Activate_55_Expander() => new global::Microsoft.UI.Xaml.Controls.Expander();
        object Activate_61_ComposerPage() => new global::AIVideoStudio.App.Pages.ComposerPage();
        object Activate_62_LiveVideoViewModel() => new global::AIVideoStudio.App.ViewModels.LiveVideoViewModel();
        object Activate_65_ItemsRepeater() => new global::Microsoft.UI.Xaml.Controls.ItemsRepeater();
        object Activate_69_ItemCollectionTransitionProvider() => new global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider();
        object Activate_71_StackLayout() => new global::Microsoft.UI.Xaml.Controls.StackLayout();
        object Activate_72_VirtualizingLayout() => new global::Microsoft.UI.Xaml.Controls.VirtualizingLayout();
        object Activate_75_DetailProductionPage() => new global::AIVideoStudio.App.Pages.DetailProductionPage();
        object Activate_76_WebView2() => new global::Microsoft.UI.Xaml.Controls.WebView2();
        object Activate_80_DouyinPage() => new global::AIVideoStudio.App.Pages.DouyinPage();
        object Activate_81_GarmentLibraryPage() => new global::AIVideoStudio.App.Pages.GarmentLibraryPage();
        object Activate_82_JobStatusToneToBrushConverter() => new global::AIVideoStudio.App.Converters.JobStatusToneToBrushConverter();
        object Activate_83_HistoryPage() => new global::AIVideoStudio.App.Pages.HistoryPage();
        object Activate_84_ModelLibraryPage() => new global::AIVideoStudio.App.Pages.ModelLibraryPage();
        object Activate_85_ObservableCollection() => new global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.Pages.ModelLibraryCard>();
        object Activate_86_Collection() => new global::System.Collections.ObjectModel.Collection<global::AIVideoStudio.App.Pages.ModelLibraryCard>();
        object Activate_92_PathToMediaSourceConverter() => new global::AIVideoStudio.App.Converters.PathToMediaSourceConverter();
        object Activate_93_OotdPage() => new global::AIVideoStudio.App.Pages.OotdPage();
        object Activate_94_ObservableCollection() => new global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.Pages.OotdSceneCard>();
        object Activate_95_Collection() => new global::System.Collections.ObjectModel.Collection<global::AIVideoStudio.App.Pages.OotdSceneCard>();
        object Activate_96_OotdSceneCard() => new global::AIVideoStudio.App.Pages.OotdSceneCard();
        object Activate_98_ObservableCollection() => new global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.Pages.OotdAssetItem>();
        object Activate_99_Collection() => new global::System.Collections.ObjectModel.Collection<global::AIVideoStudio.App.Pages.OotdAssetItem>();
        object Activate_101_PhotoBatchPage() => new global::AIVideoStudio.App.Pages.PhotoBatchPage();
        object Activate_102_PrintCenterPage() => new global::AIVideoStudio.App.Pages.PrintCenterPage();
        object Activate_103_QianchuanMaterialPage() => new global::AIVideoStudio.App.Pages.QianchuanMaterialPage();
        object Activate_104_MessageSeverityToInfoBarSeverityConverter() => new global::AIVideoStudio.App.Converters.MessageSeverityToInfoBarSeverityConverter();
        object Activate_105_SettingsPage() => new global::AIVideoStudio.App.Pages.SettingsPage();
        object Activate_106_ReadyToBrushConverter() => new global::AIVideoStudio.App.Converters.ReadyToBrushConverter();
        object Activate_107_NavigationView() => new global::Microsoft.UI.Xaml.Controls.NavigationView();
        object Activate_118_NavigationViewTemplateSettings() => new global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings();
        object Activate_119_NavigationViewItemHeader() => new global::Microsoft.UI.Xaml.Controls.NavigationViewItemHeader();
        object Activate_121_NavigationViewItem() => new global::Microsoft.UI.Xaml.Controls.NavigationViewItem();
        object Activate_123_InfoBadge() => new global::Microsoft.UI.Xaml.Controls.InfoBadge();
        object Activate_124_NavigationViewItemSeparator() => new global::Microsoft.UI.Xaml.Controls.NavigationViewItemSeparator();
        object Activate_125_GuidedHelpPanel() => new global::AIVideoStudio.App.Controls.GuidedHelpPanel();
        object Activate_126_ShellPage() => new global::AIVideoStudio.App.Pages.ShellPage();
        object Activate_127_RadioMenuFlyoutItem() => new global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem();
        object Activate_130_StudioPage() => new global::AIVideoStudio.App.Pages.StudioPage();
        object Activate_131_ObservableCollection() => new global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.Pages.StudioTaskChip>();
        object Activate_132_Collection() => new global::System.Collections.ObjectModel.Collection<global::AIVideoStudio.App.Pages.StudioTaskChip>();
        object Activate_134_ObservableCollection() => new global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.ViewModels.StudioMaterialTile>();
        object Activate_135_Collection() => new global::System.Collections.ObjectModel.Collection<global::AIVideoStudio.App.ViewModels.StudioMaterialTile>();
        object Activate_138_ObservableCollection() => new global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.ViewModels.StudioStyleTile>();
        object Activate_139_Collection() => new global::System.Collections.ObjectModel.Collection<global::AIVideoStudio.App.ViewModels.StudioStyleTile>();
        object Activate_148_StyleLibraryPage() => new global::AIVideoStudio.App.Pages.StyleLibraryPage();
        object Activate_149_ObservableCollection() => new global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.Pages.StyleLibraryCard>();
        object Activate_150_Collection() => new global::System.Collections.ObjectModel.Collection<global::AIVideoStudio.App.Pages.StyleLibraryCard>();
        object Activate_151_StyleLibraryCard() => new global::AIVideoStudio.App.Pages.StyleLibraryCard();
        object Activate_154_SubaccountsPage() => new global::AIVideoStudio.App.Pages.SubaccountsPage();
        object Activate_157_RadialGradientBrush() => new global::Microsoft.UI.Xaml.Media.RadialGradientBrush();
        object Activate_167_TreeViewNode() => new global::Microsoft.UI.Xaml.Controls.TreeViewNode();

        void StaticInitializer_0_XamlControlsResources()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources).TypeHandle);
        }
        void StaticInitializer_4_HelpTip()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Controls.HelpTip).TypeHandle);
        }
        void StaticInitializer_7_BoolToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Converters.BoolToVisibilityConverter).TypeHandle);
        }
        void StaticInitializer_8_AsyncImage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Platform.AsyncImage).TypeHandle);
        }
        void StaticInitializer_11_ProgressRing()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing).TypeHandle);
        }
        void StaticInitializer_14_ProgressRingTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings).TypeHandle);
        }
        void StaticInitializer_15_LongVideoWorkspace()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Controls.LongVideoWorkspace).TypeHandle);
        }
        void StaticInitializer_16_LongVideoWorkspaceViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Controls.LongVideoWorkspaceViewModel).TypeHandle);
        }
        void StaticInitializer_17_SettingsViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.ViewModels.SettingsViewModel).TypeHandle);
        }
        void StaticInitializer_18_ObservableObject()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.Mvvm.ComponentModel.ObservableObject).TypeHandle);
        }
        void StaticInitializer_19_MainWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.MainWindow).TypeHandle);
        }
        void StaticInitializer_21_MainViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.ViewModels.MainViewModel).TypeHandle);
        }
        void StaticInitializer_22_InfoBar()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBar).TypeHandle);
        }
        void StaticInitializer_24_ICommand()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Windows.Input.ICommand).TypeHandle);
        }
        void StaticInitializer_28_InfoBarSeverity()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBarSeverity).TypeHandle);
        }
        void StaticInitializer_29_Enum()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Enum).TypeHandle);
        }
        void StaticInitializer_30_ValueType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueType).TypeHandle);
        }
        void StaticInitializer_31_InfoBarTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings).TypeHandle);
        }
        void StaticInitializer_32_AutoListingPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.AutoListingPage).TypeHandle);
        }
        void StaticInitializer_34_PathToImageConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Converters.PathToImageConverter).TypeHandle);
        }
        void StaticInitializer_35_PathToImageErrorConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Converters.PathToImageErrorConverter).TypeHandle);
        }
        void StaticInitializer_36_StringToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Converters.StringToVisibilityConverter).TypeHandle);
        }
        void StaticInitializer_37_ProgressBar()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar).TypeHandle);
        }
        void StaticInitializer_39_ProgressBarTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings).TypeHandle);
        }
        void StaticInitializer_40_NumberBox()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBox).TypeHandle);
        }
        void StaticInitializer_41_NumberBoxSpinButtonPlacementMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode).TypeHandle);
        }
        void StaticInitializer_42_INumberFormatter2()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.Globalization.NumberFormatting.INumberFormatter2).TypeHandle);
        }
        void StaticInitializer_46_NumberBoxValidationMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode).TypeHandle);
        }
        void StaticInitializer_47_BatchPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.BatchPage).TypeHandle);
        }
        void StaticInitializer_48_BatchViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.ViewModels.BatchViewModel).TypeHandle);
        }
        void StaticInitializer_49_BuyerShowPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.BuyerShowPage).TypeHandle);
        }
        void StaticInitializer_50_InverseBoolConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Converters.InverseBoolConverter).TypeHandle);
        }
        void StaticInitializer_51_IndexEqualsConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Converters.IndexEqualsConverter).TypeHandle);
        }
        void StaticInitializer_52_UrlToImageSourceConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Converters.UrlToImageSourceConverter).TypeHandle);
        }
        void StaticInitializer_53_BoolToInfoBarSeverityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Converters.BoolToInfoBarSeverityConverter).TypeHandle);
        }
        void StaticInitializer_54_SubmitErrorToInfoBarSeverityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Converters.SubmitErrorToInfoBarSeverityConverter).TypeHandle);
        }
        void StaticInitializer_55_Expander()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.Expander).TypeHandle);
        }
        void StaticInitializer_57_ExpandDirection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ExpandDirection).TypeHandle);
        }
        void StaticInitializer_59_ExpanderTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings).TypeHandle);
        }
        void StaticInitializer_60_Thickness()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Thickness).TypeHandle);
        }
        void StaticInitializer_61_ComposerPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.ComposerPage).TypeHandle);
        }
        void StaticInitializer_62_LiveVideoViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.ViewModels.LiveVideoViewModel).TypeHandle);
        }
        void StaticInitializer_63_ProductVideoViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.ViewModels.ProductVideoViewModel).TypeHandle);
        }
        void StaticInitializer_64_ComposerViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.ViewModels.ComposerViewModel).TypeHandle);
        }
        void StaticInitializer_65_ItemsRepeater()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemsRepeater).TypeHandle);
        }
        void StaticInitializer_67_Layout()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.Layout).TypeHandle);
        }
        void StaticInitializer_69_ItemCollectionTransitionProvider()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider).TypeHandle);
        }
        void StaticInitializer_70_ItemsSourceView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemsSourceView).TypeHandle);
        }
        void StaticInitializer_71_StackLayout()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.StackLayout).TypeHandle);
        }
        void StaticInitializer_72_VirtualizingLayout()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.VirtualizingLayout).TypeHandle);
        }
        void StaticInitializer_74_IndexBasedLayoutOrientation()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation).TypeHandle);
        }
        void StaticInitializer_75_DetailProductionPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.DetailProductionPage).TypeHandle);
        }
        void StaticInitializer_76_WebView2()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.WebView2).TypeHandle);
        }
        void StaticInitializer_77_CoreWebView2()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Web.WebView2.Core.CoreWebView2).TypeHandle);
        }
        void StaticInitializer_78_Color()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.UI.Color).TypeHandle);
        }
        void StaticInitializer_79_Uri()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Uri).TypeHandle);
        }
        void StaticInitializer_80_DouyinPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.DouyinPage).TypeHandle);
        }
        void StaticInitializer_81_GarmentLibraryPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.GarmentLibraryPage).TypeHandle);
        }
        void StaticInitializer_82_JobStatusToneToBrushConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Converters.JobStatusToneToBrushConverter).TypeHandle);
        }
        void StaticInitializer_83_HistoryPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.HistoryPage).TypeHandle);
        }
        void StaticInitializer_84_ModelLibraryPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.ModelLibraryPage).TypeHandle);
        }
        void StaticInitializer_85_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.Pages.ModelLibraryCard>).TypeHandle);
        }
        void StaticInitializer_86_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::AIVideoStudio.App.Pages.ModelLibraryCard>).TypeHandle);
        }
        void StaticInitializer_87_ModelLibraryCard()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.ModelLibraryCard).TypeHandle);
        }
        void StaticInitializer_88_LibraryModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.Core.Services.LibraryModel).TypeHandle);
        }
        void StaticInitializer_89_ModelGroomingPreview()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Platform.ModelGroomingPreview).TypeHandle);
        }
        void StaticInitializer_92_PathToMediaSourceConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Converters.PathToMediaSourceConverter).TypeHandle);
        }
        void StaticInitializer_93_OotdPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.OotdPage).TypeHandle);
        }
        void StaticInitializer_94_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.Pages.OotdSceneCard>).TypeHandle);
        }
        void StaticInitializer_95_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::AIVideoStudio.App.Pages.OotdSceneCard>).TypeHandle);
        }
        void StaticInitializer_96_OotdSceneCard()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.OotdSceneCard).TypeHandle);
        }
        void StaticInitializer_98_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.Pages.OotdAssetItem>).TypeHandle);
        }
        void StaticInitializer_99_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::AIVideoStudio.App.Pages.OotdAssetItem>).TypeHandle);
        }
        void StaticInitializer_100_OotdAssetItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.OotdAssetItem).TypeHandle);
        }
        void StaticInitializer_101_PhotoBatchPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.PhotoBatchPage).TypeHandle);
        }
        void StaticInitializer_102_PrintCenterPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.PrintCenterPage).TypeHandle);
        }
        void StaticInitializer_103_QianchuanMaterialPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.QianchuanMaterialPage).TypeHandle);
        }
        void StaticInitializer_104_MessageSeverityToInfoBarSeverityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Converters.MessageSeverityToInfoBarSeverityConverter).TypeHandle);
        }
        void StaticInitializer_105_SettingsPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.SettingsPage).TypeHandle);
        }
        void StaticInitializer_106_ReadyToBrushConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Converters.ReadyToBrushConverter).TypeHandle);
        }
        void StaticInitializer_107_NavigationView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationView).TypeHandle);
        }
        void StaticInitializer_108_NavigationViewBackButtonVisible()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible).TypeHandle);
        }
        void StaticInitializer_109_NavigationViewPaneDisplayMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode).TypeHandle);
        }
        void StaticInitializer_111_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<object>).TypeHandle);
        }
        void StaticInitializer_113_NavigationViewDisplayMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode).TypeHandle);
        }
        void StaticInitializer_115_NavigationViewOverflowLabelMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode).TypeHandle);
        }
    }
}
