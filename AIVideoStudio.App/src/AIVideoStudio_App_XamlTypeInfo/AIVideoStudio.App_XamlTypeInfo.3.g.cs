#pragma warning disable 1591

namespace AIVideoStudio.App.AIVideoStudio_App_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal partial class XamlTypeInfoProvider
    {
        private global::Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            string typeName = _typeNameTable[typeIndex];
            global::System.Type userType = _typeTable[typeIndex];

            switch (typeIndex)
            {
                case 0:
                    {
                        // AIVideoStudio.App.XamlControlsResources
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary"));
                        xamlUserType.Activator = Activate_0_XamlControlsResources;
                        xamlUserType.StaticInitializer = StaticInitializer_0_XamlControlsResources;
                        xamlUserType.DictionaryAdd = MapAdd_0_XamlControlsResources;
                        xamlUserType.AddMemberName("UseCompactResources");
                        xamlType = xamlUserType;
                    }
                    break;

                case 1:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 2:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 3:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 4:
                    {
                        // AIVideoStudio.App.Controls.HelpTip
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        xamlUserType.Activator = Activate_4_HelpTip;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_4_HelpTip;
                        xamlUserType.AddMemberName("Title");
                        xamlUserType.AddMemberName("Body");
                        xamlUserType.AddMemberName("ImagePath");
                        xamlUserType.AddMemberName("VideoPath");
                        xamlUserType.AddMemberName("Donts");
                        xamlType = xamlUserType;
                    }
                    break;

                case 5:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 6:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 7:
                    {
                        // AIVideoStudio.App.Converters.BoolToVisibilityConverter
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_7_BoolToVisibilityConverter;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_7_BoolToVisibilityConverter;
                        xamlType = xamlUserType;
                    }
                    break;

                case 8:
                    {
                        // AIVideoStudio.App.Controls.AsyncImage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_8_AsyncImage;
                        xamlUserType.AddMemberName("MaxEdge");
                        xamlUserType.AddMemberName("Path");
                        xamlUserType.AddMemberName("ReleaseOffscreen");
                        xamlType = xamlUserType;
                    }
                    break;

                case 9:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 10:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 11:
                    {
                        // Microsoft.UI.Xaml.Controls.ProgressRing
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                        xamlUserType.Activator = Activate_11_ProgressRing;
                        xamlUserType.StaticInitializer = StaticInitializer_11_ProgressRing;
                        xamlUserType.AddMemberName("IsActive");
                        xamlUserType.AddMemberName("IsIndeterminate");
                        xamlUserType.AddMemberName("Maximum");
                        xamlUserType.AddMemberName("Minimum");
                        xamlUserType.AddMemberName("TemplateSettings");
                        xamlUserType.AddMemberName("Value");
                        xamlType = xamlUserType;
                    }
                    break;

                case 12:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 13:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 14:
                    {
                        // Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_14_ProgressRingTemplateSettings;
                        xamlType = xamlUserType;
                    }
                    break;

                case 15:
                    {
                        // AIVideoStudio.App.Controls.LongVideoWorkspace
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        xamlUserType.Activator = Activate_15_LongVideoWorkspace;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_15_LongVideoWorkspace;
                        xamlUserType.AddMemberName("Project");
                        xamlUserType.AddMemberName("Settings");
                        xamlType = xamlUserType;
                    }
                    break;

                case 16:
                    {
                        // AIVideoStudio.App.Controls.LongVideoWorkspaceViewModel
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_16_LongVideoWorkspaceViewModel;
                        xamlType = xamlUserType;
                    }
                    break;

                case 17:
                    {
                        // AIVideoStudio.App.ViewModels.SettingsViewModel
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_17_SettingsViewModel;
                        xamlType = xamlUserType;
                    }
                    break;

                case 18:
                    {
                        // CommunityToolkit.Mvvm.ComponentModel.ObservableObject
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.StaticInitializer = StaticInitializer_18_ObservableObject;
                        xamlType = xamlUserType;
                    }
                    break;

                case 19:
                    {
                        // AIVideoStudio.App.MainWindow
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        xamlUserType.Activator = Activate_19_MainWindow;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_19_MainWindow;
                        xamlUserType.AddMemberName("ViewModel");
                        xamlType = xamlUserType;
                    }
                    break;

                case 20:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 21:
                    {
                        // AIVideoStudio.App.ViewModels.MainViewModel
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_21_MainViewModel;
                        xamlType = xamlUserType;
                    }
                    break;

                case 22:
                    {
                        // Microsoft.UI.Xaml.Controls.InfoBar
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                        xamlUserType.Activator = Activate_22_InfoBar;
                        xamlUserType.StaticInitializer = StaticInitializer_22_InfoBar;
                        xamlUserType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.InfoBar.Content");
                        xamlUserType.AddMemberName("Content");
                        xamlUserType.AddMemberName("IsOpen");
                        xamlUserType.AddMemberName("IsClosable");
                        xamlUserType.AddMemberName("ActionButton");
                        xamlUserType.AddMemberName("CloseButtonCommand");
                        xamlUserType.AddMemberName("CloseButtonCommandParameter");
                        xamlUserType.AddMemberName("CloseButtonStyle");
                        xamlUserType.AddMemberName("ContentTemplate");
                        xamlUserType.AddMemberName("IconSource");
                        xamlUserType.AddMemberName("IsIconVisible");
                        xamlUserType.AddMemberName("Message");
                        xamlUserType.AddMemberName("Severity");
                        xamlUserType.AddMemberName("TemplateSettings");
                        xamlUserType.AddMemberName("Title");
                        xamlType = xamlUserType;
                    }
                    break;

                case 23:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 24:
                    {
                        // System.Windows.Input.ICommand
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_24_ICommand;
                        xamlType = xamlUserType;
                    }
                    break;

                case 25:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 26:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 27:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 28:
                    {
                        // Microsoft.UI.Xaml.Controls.InfoBarSeverity
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Enum"));
                        xamlUserType.StaticInitializer = StaticInitializer_28_InfoBarSeverity;
                        xamlUserType.AddEnumValue("Informational", (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity)0);
                        xamlUserType.AddEnumValue("Success", (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity)1);
                        xamlUserType.AddEnumValue("Warning", (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity)2);
                        xamlUserType.AddEnumValue("Error", (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity)3);
                        xamlType = xamlUserType;
                    }
                    break;

                case 29:
                    {
                        // System.Enum
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.ValueType"));
                        xamlUserType.StaticInitializer = StaticInitializer_29_Enum;
                        xamlType = xamlUserType;
                    }
                    break;

                case 30:
                    {
                        // System.ValueType
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.StaticInitializer = StaticInitializer_30_ValueType;
                        xamlType = xamlUserType;
                    }
                    break;

                case 31:
                    {
                        // Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_31_InfoBarTemplateSettings;
                        xamlType = xamlUserType;
                    }
                    break;

                case 32:
                    {
                        // AIVideoStudio.App.Pages.AutoListingPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_32_AutoListingPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_32_AutoListingPage;
                        xamlType = xamlUserType;
                    }
                    break;

                case 33:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 34:
                    {
                        // AIVideoStudio.App.Converters.PathToImageConverter
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_34_PathToImageConverter;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_34_PathToImageConverter;
                        xamlType = xamlUserType;
                    }
                    break;

                case 35:
                    {
                        // AIVideoStudio.App.Converters.PathToImageErrorConverter
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_35_PathToImageErrorConverter;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_35_PathToImageErrorConverter;
                        xamlType = xamlUserType;
                    }
                    break;

                case 36:
                    {
                        // AIVideoStudio.App.Converters.StringToVisibilityConverter
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_36_StringToVisibilityConverter;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_36_StringToVisibilityConverter;
                        xamlType = xamlUserType;
                    }
                    break;

                case 37:
                    {
                        // Microsoft.UI.Xaml.Controls.ProgressBar
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.RangeBase"));
                        xamlUserType.Activator = Activate_37_ProgressBar;
                        xamlUserType.StaticInitializer = StaticInitializer_37_ProgressBar;
                        xamlUserType.AddMemberName("IsIndeterminate");
                        xamlUserType.AddMemberName("ShowError");
                        xamlUserType.AddMemberName("ShowPaused");
                        xamlUserType.AddMemberName("TemplateSettings");
                        xamlType = xamlUserType;
                    }
                    break;

                case 38:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 39:
                    {
                        // Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_39_ProgressBarTemplateSettings;
                        xamlType = xamlUserType;
                    }
                    break;

                case 40:
                    {
                        // Microsoft.UI.Xaml.Controls.NumberBox
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                        xamlUserType.Activator = Activate_40_NumberBox;
                        xamlUserType.StaticInitializer = StaticInitializer_40_NumberBox;
                        xamlUserType.AddMemberName("Header");
                        xamlUserType.AddMemberName("Minimum");
                        xamlUserType.AddMemberName("Maximum");
                        xamlUserType.AddMemberName("SpinButtonPlacementMode");
                        xamlUserType.AddMemberName("Value");
                        xamlUserType.AddMemberName("AcceptsExpression");
                        xamlUserType.AddMemberName("Description");
                        xamlUserType.AddMemberName("HeaderTemplate");
                        xamlUserType.AddMemberName("IsWrapEnabled");
                        xamlUserType.AddMemberName("LargeChange");
                        xamlUserType.AddMemberName("NumberFormatter");
                        xamlUserType.AddMemberName("PlaceholderText");
                        xamlUserType.AddMemberName("PreventKeyboardDisplayOnProgrammaticFocus");
                        xamlUserType.AddMemberName("SelectionFlyout");
                        xamlUserType.AddMemberName("SelectionHighlightColor");
                        xamlUserType.AddMemberName("SmallChange");
                        xamlUserType.AddMemberName("Text");
                        xamlUserType.AddMemberName("TextReadingOrder");
                        xamlUserType.AddMemberName("ValidationMode");
                        xamlType = xamlUserType;
                    }
                    break;

                case 41:
                    {
                        // Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Enum"));
                        xamlUserType.StaticInitializer = StaticInitializer_41_NumberBoxSpinButtonPlacementMode;
                        xamlUserType.AddEnumValue("Hidden", (global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode)0);
                        xamlUserType.AddEnumValue("Compact", (global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode)1);
                        xamlUserType.AddEnumValue("Inline", (global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode)2);
                        xamlType = xamlUserType;
                    }
                    break;

                case 42:
                    {
                        // Windows.Globalization.NumberFormatting.INumberFormatter2
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_42_INumberFormatter2;
                        xamlType = xamlUserType;
                    }
                    break;

                case 43:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 44:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 45:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 46:
                    {
                        // Microsoft.UI.Xaml.Controls.NumberBoxValidationMode
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Enum"));
                        xamlUserType.StaticInitializer = StaticInitializer_46_NumberBoxValidationMode;
                        xamlUserType.AddEnumValue("InvalidInputOverwritten", (global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode)0);
                        xamlUserType.AddEnumValue("Disabled", (global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode)1);
                        xamlType = xamlUserType;
                    }
                    break;

                case 47:
                    {
                        // AIVideoStudio.App.Pages.BatchPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_47_BatchPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_47_BatchPage;
                        xamlUserType.AddMemberName("ViewModel");
                        xamlType = xamlUserType;
                    }
                    break;

                case 48:
                    {
                        // AIVideoStudio.App.Pages.BatchViewModel
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_48_BatchViewModel;
                        xamlType = xamlUserType;
                    }
                    break;

                case 49:
                    {
                        // AIVideoStudio.App.Pages.BuyerShowPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_49_BuyerShowPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_49_BuyerShowPage;
                        xamlType = xamlUserType;
                    }
                    break;

                case 50:
                    {
                        // InverseBoolConverter
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_50_InverseBoolConverter;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_50_InverseBoolConverter;
                        xamlType = xamlUserType;
                    }
                    break;

                case 51:
                    {
                        // AIVideoStudio.App.Pages.IndexEqualsConverter
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_51_IndexEqualsConverter;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_51_IndexEqualsConverter;
                        xamlType = xamlUserType;
                    }
                    break;

                case 52:
                    {
                        // UrlToImageSourceConverter
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_52_UrlToImageSourceConverter;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_52_UrlToImageSourceConverter;
                        xamlType = xamlUserType;
                    }
                    break;

                case 53:
                    {
                        // BoolToInfoBarSeverityConverter
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_53_BoolToInfoBarSeverityConverter;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_53_BoolToInfoBarSeverityConverter;
                        xamlType = xamlUserType;
                    }
                    break;

                case 54:
                    {
                        // SubmitErrorToInfoBarSeverityConverter
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_54_SubmitErrorToInfoBarSeverityConverter;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_54_SubmitErrorToInfoBarSeverityConverter;
                        xamlType = xamlUserType;
                    }
                    break;

                case 55:
                    {
                        // Microsoft.UI.Xaml.Controls.Expander
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                        xamlUserType.Activator = Activate_55_Expander;
                        xamlUserType.StaticInitializer = StaticInitializer_55_Expander;
                        xamlUserType.AddMemberName("IsExpanded");
                        xamlUserType.AddMemberName("Header");
                        xamlUserType.AddMemberName("ExpandDirection");
                        xamlUserType.AddMemberName("HeaderTemplate");
                        xamlUserType.AddMemberName("HeaderTemplateSelector");
                        xamlUserType.AddMemberName("TemplateSettings");
                        xamlType = xamlUserType;
                    }
                    break;

                case 56:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 57:
                    {
                        // Microsoft.UI.Xaml.Controls.ExpandDirection
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Enum"));
                        xamlUserType.StaticInitializer = StaticInitializer_57_ExpandDirection;
                        xamlUserType.AddEnumValue("Down", (global::Microsoft.UI.Xaml.Controls.ExpandDirection)0);
                        xamlUserType.AddEnumValue("Up", (global::Microsoft.UI.Xaml.Controls.ExpandDirection)1);
                        xamlType = xamlUserType;
                    }
                    break;

                case 58:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 59:
                    {
                        // Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_59_ExpanderTemplateSettings;
                        xamlType = xamlUserType;
                    }
                    break;

                case 60:
                    {
                        // Microsoft.UI.Xaml.Thickness
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.ValueType"));
                        xamlUserType.StaticInitializer = StaticInitializer_60_Thickness;
                        xamlUserType.AddMemberName("Left");
                        xamlUserType.AddMemberName("Top");
                        xamlUserType.AddMemberName("Right");
                        xamlUserType.AddMemberName("Bottom");
                        xamlType = xamlUserType;
                    }
                    break;

                case 61:
                    {
                        // AIVideoStudio.App.Pages.ComposerPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_61_ComposerPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_61_ComposerPage;
                        xamlUserType.AddMemberName("LiveVideo");
                        xamlUserType.AddMemberName("ProductVideo");
                        xamlUserType.AddMemberName("ShootingSettings");
                        xamlUserType.AddMemberName("ViewModel");
                        xamlType = xamlUserType;
                    }
                    break;

                case 62:
                    {
                        // AIVideoStudio.App.Pages.LiveVideoViewModel
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_62_LiveVideoViewModel;
                        xamlType = xamlUserType;
                    }
                    break;

                case 63:
                    {
                        // AIVideoStudio.App.Pages.ProductVideoViewModel
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_63_ProductVideoViewModel;
                        xamlType = xamlUserType;
                    }
                    break;

                case 64:
                    {
                        // AIVideoStudio.App.Pages.ComposerViewModel
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_64_ComposerViewModel;
                        xamlType = xamlUserType;
                    }
                    break;

                case 65:
                    {
                        // Microsoft.UI.Xaml.Controls.ItemsRepeater
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                        xamlUserType.Activator = Activate_65_ItemsRepeater;
                        xamlUserType.StaticInitializer = StaticInitializer_65_ItemsRepeater;
                        xamlUserType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate");
                        xamlUserType.AddMemberName("ItemTemplate");
                        xamlUserType.AddMemberName("Layout");
                        xamlUserType.AddMemberName("Background");
                        xamlUserType.AddMemberName("HorizontalCacheLength");
                        xamlUserType.AddMemberName("ItemTransitionProvider");
                        xamlUserType.AddMemberName("ItemsSource");
                        xamlUserType.AddMemberName("ItemsSourceView");
                        xamlUserType.AddMemberName("VerticalCacheLength");
                        xamlType = xamlUserType;
                    }
                    break;

                case 66:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 67:
                    {
                        // Microsoft.UI.Xaml.Controls.Layout
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        xamlUserType.StaticInitializer = StaticInitializer_67_Layout;
                        xamlUserType.AddMemberName("IndexBasedLayoutOrientation");
                        xamlType = xamlUserType;
                    }
                    break;

                case 68:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 69:
                    {
                        // Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.StaticInitializer = StaticInitializer_69_ItemCollectionTransitionProvider;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 70:
                    {
                        // Microsoft.UI.Xaml.Controls.ItemsSourceView
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.StaticInitializer = StaticInitializer_70_ItemsSourceView;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 71:
                    {
                        // Microsoft.UI.Xaml.Controls.StackLayout
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.VirtualizingLayout"));
                        xamlUserType.Activator = Activate_71_StackLayout;
                        xamlUserType.StaticInitializer = StaticInitializer_71_StackLayout;
                        xamlUserType.AddMemberName("Spacing");
                        xamlUserType.AddMemberName("Orientation");
                        xamlType = xamlUserType;
                    }
                    break;

                case 72:
                    {
                        // Microsoft.UI.Xaml.Controls.VirtualizingLayout
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Layout"));
                        xamlUserType.Activator = Activate_72_VirtualizingLayout;
                        xamlUserType.StaticInitializer = StaticInitializer_72_VirtualizingLayout;
                        xamlType = xamlUserType;
                    }
                    break;

                case 73:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 74:
                    {
                        // Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Enum"));
                        xamlUserType.StaticInitializer = StaticInitializer_74_IndexBasedLayoutOrientation;
                        xamlUserType.AddEnumValue("None", (global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation)0);
                        xamlUserType.AddEnumValue("TopToBottom", (global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation)1);
                        xamlUserType.AddEnumValue("LeftToRight", (global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation)2);
                        xamlType = xamlUserType;
                    }
                    break;

                case 75:
                    {
                        // AIVideoStudio.App.Pages.DetailProductionPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_75_DetailProductionPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_75_DetailProductionPage;
                        xamlType = xamlUserType;
                    }
                    break;

                case 76:
                    {
                        // Microsoft.UI.Xaml.Controls.WebView2
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                        xamlUserType.Activator = Activate_76_WebView2;
                        xamlUserType.StaticInitializer = StaticInitializer_76_WebView2;
                        xamlUserType.AddMemberName("CanGoBack");
                        xamlUserType.AddMemberName("CanGoForward");
                        xamlUserType.AddMemberName("CoreWebView2");
                        xamlUserType.AddMemberName("DefaultBackgroundColor");
                        xamlUserType.AddMemberName("Source");
                        xamlType = xamlUserType;
                    }
                    break;

                case 77:
                    {
                        // Microsoft.Web.WebView2.Core.CoreWebView2
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.StaticInitializer = StaticInitializer_77_CoreWebView2;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 78:
                    {
                        // Windows.UI.Color
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.ValueType"));
                        xamlUserType.StaticInitializer = StaticInitializer_78_Color;
                        xamlUserType.AddMemberName("A");
                        xamlUserType.AddMemberName("R");
                        xamlUserType.AddMemberName("G");
                        xamlUserType.AddMemberName("B");
                        xamlType = xamlUserType;
                    }
                    break;

                case 79:
                    {
                        // System.Uri
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.StaticInitializer = StaticInitializer_79_Uri;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 80:
                    {
                        // AIVideoStudio.App.Pages.DouyinPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_80_DouyinPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_80_DouyinPage;
                        xamlType = xamlUserType;
                    }
                    break;

                case 81:
                    {
                        // AIVideoStudio.App.Pages.GarmentLibraryPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_81_GarmentLibraryPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_81_GarmentLibraryPage;
                        xamlType = xamlUserType;
                    }
                    break;

                case 82:
                    {
                        // JobStatusToneToBrushConverter
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_82_JobStatusToneToBrushConverter;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_82_JobStatusToneToBrushConverter;
                        xamlType = xamlUserType;
                    }
                    break;

                case 83:
                    {
                        // AIVideoStudio.App.Pages.HistoryPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_83_HistoryPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_83_HistoryPage;
                        xamlUserType.AddMemberName("ViewModel");
                        xamlType = xamlUserType;
                    }
                    break;

                case 84:
                    {
                        // AIVideoStudio.App.Pages.ModelLibraryPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_84_ModelLibraryPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_84_ModelLibraryPage;
                        xamlUserType.AddMemberName("VisibleModels");
                        xamlUserType.AddMemberName("Selected");
                        xamlType = xamlUserType;
                    }
                    break;

                case 85:
                    {
                        // System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.Pages.ModelLibraryCard>
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<AIVideoStudio.App.Pages.ModelLibraryCard>"));
                        xamlUserType.StaticInitializer = StaticInitializer_85_ObservableCollection;
                        xamlUserType.CollectionAdd = VectorAdd_85_ObservableCollection;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 86:
                    {
                        // System.Collections.ObjectModel.Collection`1
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_86_Collection;
                        xamlUserType.StaticInitializer = StaticInitializer_86_Collection;
                        xamlUserType.CollectionAdd = VectorAdd_86_Collection;
                        xamlType = xamlUserType;
                    }
                    break;

                case 87:
                    {
                        // AIVideoStudio.App.Pages.ModelLibraryCard
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_87_ModelLibraryCard;
                        xamlUserType.AddMemberName("Model");
                        xamlUserType.AddMemberName("Look");
                        xamlUserType.AddMemberName("IsLook");
                        xamlUserType.AddMemberName("LookLoading");
                        xamlUserType.AddMemberName("PhotoLoading");
                        xamlUserType.AddMemberName("Name");
                        xamlUserType.AddMemberName("GenderLabel");
                        xamlUserType.AddMemberName("MenuVisibility");
                        xamlUserType.AddMemberName("Photo");
                        xamlType = xamlUserType;
                    }
                    break;

                case 88:
                    {
                        // AIVideoStudio.Core.Services.LibraryModel
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.StaticInitializer = StaticInitializer_88_LibraryModel;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 89:
                    {
                        // ModelGroomingPreview
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.StaticInitializer = StaticInitializer_89_ModelGroomingPreview;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 90:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 91:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 92:
                    {
                        // PathToMediaSourceConverter
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_92_PathToMediaSourceConverter;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_92_PathToMediaSourceConverter;
                        xamlType = xamlUserType;
                    }
                    break;

                case 93:
                    {
                        // AIVideoStudio.App.Pages.OotdPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_93_OotdPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_93_OotdPage;
                        xamlUserType.AddMemberName("Scenes");
                        xamlUserType.AddMemberName("Assets");
                        xamlUserType.AddMemberName("AssetCountText");
                        xamlUserType.AddMemberName("PreviewPath");
                        xamlUserType.AddMemberName("HasPreview");
                        xamlUserType.AddMemberName("IdentityPhotoPath");
                        xamlUserType.AddMemberName("IdentityLabel");
                        xamlUserType.AddMemberName("HasIdentity");
                        xamlUserType.AddMemberName("HasIdentityOrOriginal");
                        xamlUserType.AddMemberName("CanKeepOriginal");
                        xamlUserType.AddMemberName("QuoteText");
                        xamlUserType.AddMemberName("QuoteDetail");
                        xamlType = xamlUserType;
                    }
                    break;

                case 94:
                    {
                        // System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.Pages.OotdSceneCard>
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<AIVideoStudio.App.Pages.OotdSceneCard>"));
                        xamlUserType.StaticInitializer = StaticInitializer_94_ObservableCollection;
                        xamlUserType.CollectionAdd = VectorAdd_94_ObservableCollection;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 95:
                    {
                        // System.Collections.ObjectModel.Collection`1
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_95_Collection;
                        xamlUserType.StaticInitializer = StaticInitializer_95_Collection;
                        xamlUserType.CollectionAdd = VectorAdd_95_Collection;
                        xamlType = xamlUserType;
                    }
                    break;

                case 96:
                    {
                        // AIVideoStudio.App.Pages.OotdSceneCard
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_96_OotdSceneCard;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_96_OotdSceneCard;
                        xamlUserType.AddMemberName("Number");
                        xamlUserType.AddMemberName("VideoTaskId");
                        xamlUserType.AddMemberName("VideoUsageId");
                        xamlUserType.AddMemberName("VideoJobId");
                        xamlUserType.AddMemberName("VideoLineId");
                        xamlUserType.AddMemberName("VideoSeconds");
                        xamlUserType.AddMemberName("VideoTier");
                        xamlUserType.AddMemberName("CanResumeVideo");
                        xamlUserType.AddMemberName("NumberLabel");
                        xamlUserType.AddMemberName("Persona");
                        xamlUserType.AddMemberName("Path");
                        xamlUserType.AddMemberName("HasImage");
                        xamlUserType.AddMemberName("Status");
                        xamlUserType.AddMemberName("VideoPath");
                        xamlUserType.AddMemberName("HasVideo");
                        xamlUserType.AddMemberName("IsSelected");
                        xamlUserType.AddMemberName("VideoStatus");
                        xamlUserType.AddMemberName("HasVideoStatus");
                        xamlType = xamlUserType;
                    }
                    break;

                case 97:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 98:
                    {
                        // System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.Pages.OotdAssetItem>
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<AIVideoStudio.App.Pages.OotdAssetItem>"));
                        xamlUserType.StaticInitializer = StaticInitializer_98_ObservableCollection;
                        xamlUserType.CollectionAdd = VectorAdd_98_ObservableCollection;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 99:
                    {
                        // System.Collections.ObjectModel.Collection`1
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_99_Collection;
                        xamlUserType.StaticInitializer = StaticInitializer_99_Collection;
                        xamlUserType.CollectionAdd = VectorAdd_99_Collection;
                        xamlType = xamlUserType;
                    }
                    break;

                case 100:
                    {
                        // AIVideoStudio.App.Pages.OotdAssetItem
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_100_OotdAssetItem;
                        xamlUserType.AddMemberName("Path");
                        xamlUserType.AddMemberName("Name");
                        xamlType = xamlUserType;
                    }
                    break;

                case 101:
                    {
                        // AIVideoStudio.App.Pages.PhotoBatchPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_101_PhotoBatchPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_101_PhotoBatchPage;
                        xamlType = xamlUserType;
                    }
                    break;

                case 102:
                    {
                        // AIVideoStudio.App.Pages.PrintCenterPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_102_PrintCenterPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_102_PrintCenterPage;
                        xamlType = xamlUserType;
                    }
                    break;

                case 103:
                    {
                        // AIVideoStudio.App.Pages.QianchuanMaterialPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_103_QianchuanMaterialPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_103_QianchuanMaterialPage;
                        xamlType = xamlUserType;
                    }
                    break;

                case 104:
                    {
                        // MessageSeverityToInfoBarSeverityConverter
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_104_MessageSeverityToInfoBarSeverityConverter;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_104_MessageSeverityToInfoBarSeverityConverter;
                        xamlType = xamlUserType;
                    }
                    break;

                case 105:
                    {
                        // AIVideoStudio.App.Pages.SettingsPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_105_SettingsPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_105_SettingsPage;
                        xamlUserType.AddMemberName("ViewModel");
                        xamlUserType.AddMemberName("FramingComposer");
                        xamlType = xamlUserType;
                    }
                    break;

                case 106:
                    {
                        // ReadyToBrushConverter
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_106_ReadyToBrushConverter;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_106_ReadyToBrushConverter;
                        xamlType = xamlUserType;
                    }
                    break;

                case 107:
                    {
                        // Microsoft.UI.Xaml.Controls.NavigationView
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                        xamlUserType.Activator = Activate_107_NavigationView;
                        xamlUserType.StaticInitializer = StaticInitializer_107_NavigationView;
                        xamlUserType.AddMemberName("IsBackButtonVisible");
                        xamlUserType.AddMemberName("IsSettingsVisible");
                        xamlUserType.AddMemberName("PaneDisplayMode");
                        xamlUserType.AddMemberName("OpenPaneLength");
                        xamlUserType.AddMemberName("IsPaneToggleButtonVisible");
                        xamlUserType.AddMemberName("PaneHeader");
                        xamlUserType.AddMemberName("PaneFooter");
                        xamlUserType.AddMemberName("MenuItems");
                        xamlUserType.AddMemberName("AlwaysShowHeader");
                        xamlUserType.AddMemberName("AutoSuggestBox");
                        xamlUserType.AddMemberName("CompactModeThresholdWidth");
                        xamlUserType.AddMemberName("CompactPaneLength");
                        xamlUserType.AddMemberName("ContentOverlay");
                        xamlUserType.AddMemberName("DisplayMode");
                        xamlUserType.AddMemberName("ExpandedModeThresholdWidth");
                        xamlUserType.AddMemberName("FooterMenuItems");
                        xamlUserType.AddMemberName("FooterMenuItemsSource");
                        xamlUserType.AddMemberName("Header");
                        xamlUserType.AddMemberName("HeaderTemplate");
                        xamlUserType.AddMemberName("IsBackEnabled");
                        xamlUserType.AddMemberName("IsPaneOpen");
                        xamlUserType.AddMemberName("IsPaneVisible");
                        xamlUserType.AddMemberName("IsTitleBarAutoPaddingEnabled");
                        xamlUserType.AddMemberName("MenuItemContainerStyle");
                        xamlUserType.AddMemberName("MenuItemContainerStyleSelector");
                        xamlUserType.AddMemberName("MenuItemTemplate");
                        xamlUserType.AddMemberName("MenuItemTemplateSelector");
                        xamlUserType.AddMemberName("MenuItemsSource");
                        xamlUserType.AddMemberName("OverflowLabelMode");
                        xamlUserType.AddMemberName("PaneCustomContent");
                        xamlUserType.AddMemberName("PaneTitle");
                        xamlUserType.AddMemberName("PaneToggleButtonStyle");
                        xamlUserType.AddMemberName("SelectedItem");
                        xamlUserType.AddMemberName("SelectionFollowsFocus");
                        xamlUserType.AddMemberName("SettingsItem");
                        xamlUserType.AddMemberName("ShoulderNavigationEnabled");
                        xamlUserType.AddMemberName("TemplateSettings");
                        xamlType = xamlUserType;
                    }
                    break;

                case 108:
                    {
                        // Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Enum"));
                        xamlUserType.StaticInitializer = StaticInitializer_108_NavigationViewBackButtonVisible;
                        xamlUserType.AddEnumValue("Collapsed", (global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible)0);
                        xamlUserType.AddEnumValue("Visible", (global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible)1);
                        xamlUserType.AddEnumValue("Auto", (global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible)2);
                        xamlType = xamlUserType;
                    }
                    break;

                case 109:
                    {
                        // Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Enum"));
                        xamlUserType.StaticInitializer = StaticInitializer_109_NavigationViewPaneDisplayMode;
                        xamlUserType.AddEnumValue("Auto", (global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode)0);
                        xamlUserType.AddEnumValue("Left", (global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode)1);
                        xamlUserType.AddEnumValue("Top", (global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode)2);
                        xamlUserType.AddEnumValue("LeftCompact", (global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode)3);
                        xamlUserType.AddEnumValue("LeftMinimal", (global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode)4);
                        xamlType = xamlUserType;
                    }
                    break;

                case 110:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 111:
                    {
                        // System.Collections.Generic.IList`1
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                        xamlUserType.StaticInitializer = StaticInitializer_111_IList;
                        xamlUserType.CollectionAdd = VectorAdd_111_IList;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 112:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 113:
                    {
                        // Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Enum"));
                        xamlUserType.StaticInitializer = StaticInitializer_113_NavigationViewDisplayMode;
                        xamlUserType.AddEnumValue("Minimal", (global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode)0);
                        xamlUserType.AddEnumValue("Compact", (global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode)1);
                        xamlUserType.AddEnumValue("Expanded", (global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode)2);
                        xamlType = xamlUserType;
                    }
                    break;

                case 114:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 115:
                    {
                        // Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Enum"));
                        xamlUserType.StaticInitializer = StaticInitializer_115_NavigationViewOverflowLabelMode;
                        xamlUserType.AddEnumValue("MoreLabel", (global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode)0);
                        xamlUserType.AddEnumValue("NoLabel", (global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode)1);
                        xamlType = xamlUserType;
                    }
                    break;

                case 116:
                    {
                        // Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Enum"));
                        xamlUserType.StaticInitializer = StaticInitializer_116_NavigationViewSelectionFollowsFocus;
                        xamlUserType.AddEnumValue("Disabled", (global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus)0);
                        xamlUserType.AddEnumValue("Enabled", (global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus)1);
                        xamlType = xamlUserType;
                    }
                    break;

                case 117:
                    {
                        // Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Enum"));
                        xamlUserType.StaticInitializer = StaticInitializer_117_NavigationViewShoulderNavigationEnabled;
                        xamlUserType.AddEnumValue("WhenSelectionFollowsFocus", (global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled)0);
                        xamlUserType.AddEnumValue("Always", (global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled)1);
                        xamlUserType.AddEnumValue("Never", (global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled)2);
                        xamlType = xamlUserType;
                    }
                    break;

                case 118:
                    {
                        // Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_118_NavigationViewTemplateSettings;
                        xamlType = xamlUserType;
                    }
                    break;

                case 119:
                    {
                        // Microsoft.UI.Xaml.Controls.NavigationViewItemHeader
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                        xamlUserType.Activator = Activate_119_NavigationViewItemHeader;
                        xamlUserType.StaticInitializer = StaticInitializer_119_NavigationViewItemHeader;
                        xamlType = xamlUserType;
                    }
                    break;

                case 120:
                    {
                        // Microsoft.UI.Xaml.Controls.NavigationViewItemBase
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                        xamlUserType.StaticInitializer = StaticInitializer_120_NavigationViewItemBase;
                        xamlUserType.AddMemberName("IsSelected");
                        xamlType = xamlUserType;
                    }
                    break;

                case 121:
                    {
                        // Microsoft.UI.Xaml.Controls.NavigationViewItem
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                        xamlUserType.Activator = Activate_121_NavigationViewItem;
                        xamlUserType.StaticInitializer = StaticInitializer_121_NavigationViewItem;
                        xamlUserType.AddMemberName("Icon");
                        xamlUserType.AddMemberName("CompactPaneLength");
                        xamlUserType.AddMemberName("HasUnrealizedChildren");
                        xamlUserType.AddMemberName("InfoBadge");
                        xamlUserType.AddMemberName("IsChildSelected");
                        xamlUserType.AddMemberName("IsExpanded");
                        xamlUserType.AddMemberName("MenuItems");
                        xamlUserType.AddMemberName("MenuItemsSource");
                        xamlUserType.AddMemberName("SelectsOnInvoked");
                        xamlType = xamlUserType;
                    }
                    break;

                case 122:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 123:
                    {
                        // Microsoft.UI.Xaml.Controls.InfoBadge
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                        xamlUserType.StaticInitializer = StaticInitializer_123_InfoBadge;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 124:
                    {
                        // Microsoft.UI.Xaml.Controls.NavigationViewItemSeparator
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                        xamlUserType.Activator = Activate_124_NavigationViewItemSeparator;
                        xamlUserType.StaticInitializer = StaticInitializer_124_NavigationViewItemSeparator;
                        xamlType = xamlUserType;
                    }
                    break;

                case 125:
                    {
                        // AIVideoStudio.App.Shell.GuidedHelpPanel
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        xamlUserType.Activator = Activate_125_GuidedHelpPanel;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_125_GuidedHelpPanel;
                        xamlType = xamlUserType;
                    }
                    break;

                case 126:
                    {
                        // AIVideoStudio.App.Shell.ShellPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_126_ShellPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_126_ShellPage;
                        xamlUserType.AddMemberName("ViewModel");
                        xamlType = xamlUserType;
                    }
                    break;

                case 127:
                    {
                        // Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.MenuFlyoutItem"));
                        xamlUserType.Activator = Activate_127_RadioMenuFlyoutItem;
                        xamlUserType.StaticInitializer = StaticInitializer_127_RadioMenuFlyoutItem;
                        xamlUserType.AddMemberName("GroupName");
                        xamlUserType.AddMemberName("IsChecked");
                        xamlUserType.AddMemberName("AreCheckStatesEnabled");
                        xamlType = xamlUserType;
                    }
                    break;

                case 128:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 129:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 130:
                    {
                        // AIVideoStudio.App.Pages.StudioPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_130_StudioPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_130_StudioPage;
                        xamlUserType.AddMemberName("TaskChips");
                        xamlUserType.AddMemberName("ViewModel");
                        xamlUserType.AddMemberName("Materials");
                        xamlUserType.AddMemberName("Styles");
                        xamlType = xamlUserType;
                    }
                    break;

                case 131:
                    {
                        // System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.Pages.StudioTaskChip>
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<AIVideoStudio.App.Pages.StudioTaskChip>"));
                        xamlUserType.StaticInitializer = StaticInitializer_131_ObservableCollection;
                        xamlUserType.CollectionAdd = VectorAdd_131_ObservableCollection;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 132:
                    {
                        // System.Collections.ObjectModel.Collection`1
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_132_Collection;
                        xamlUserType.StaticInitializer = StaticInitializer_132_Collection;
                        xamlUserType.CollectionAdd = VectorAdd_132_Collection;
                        xamlType = xamlUserType;
                    }
                    break;

                case 133:
                    {
                        // AIVideoStudio.App.Pages.StudioTaskChip
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_133_StudioTaskChip;
                        xamlUserType.AddMemberName("JobId");
                        xamlUserType.AddMemberName("Title");
                        xamlUserType.AddMemberName("Meta");
                        xamlUserType.AddMemberName("StatusText");
                        xamlUserType.AddMemberName("StatusBrush");
                        xamlUserType.AddMemberName("IsSelected");
                        xamlUserType.AddMemberName("ChipBackground");
                        xamlUserType.AddMemberName("ChipBorderBrush");
                        xamlType = xamlUserType;
                    }
                    break;

                case 134:
                    {
                        // System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.StudioMaterialTile>
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<AIVideoStudio.App.ViewModels.StudioMaterialTile>"));
                        xamlUserType.StaticInitializer = StaticInitializer_134_ObservableCollection;
                        xamlUserType.CollectionAdd = VectorAdd_134_ObservableCollection;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 135:
                    {
                        // System.Collections.ObjectModel.Collection`1
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_135_Collection;
                        xamlUserType.StaticInitializer = StaticInitializer_135_Collection;
                        xamlUserType.CollectionAdd = VectorAdd_135_Collection;
                        xamlType = xamlUserType;
                    }
                    break;

                case 136:
                    {
                        // AIVideoStudio.App.ViewModels.StudioMaterialTile
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_136_StudioMaterialTile;
                        xamlUserType.AddMemberName("Slot");
                        xamlUserType.AddMemberName("Label");
                        xamlUserType.AddMemberName("ImageIndex");
                        xamlUserType.AddMemberName("HasImage");
                        xamlUserType.AddMemberName("IsAdd");
                        xamlUserType.AddMemberName("Path");
                        xamlUserType.AddMemberName("IsActive");
                        xamlType = xamlUserType;
                    }
                    break;

                case 137:
                    {
                        // AIVideoStudio.App.ViewModels.ExtraImageSlot
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_137_ExtraImageSlot;
                        xamlType = xamlUserType;
                    }
                    break;

                case 138:
                    {
                        // System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.StudioStyleTile>
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<AIVideoStudio.App.ViewModels.StudioStyleTile>"));
                        xamlUserType.StaticInitializer = StaticInitializer_138_ObservableCollection;
                        xamlUserType.CollectionAdd = VectorAdd_138_ObservableCollection;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 139:
                    {
                        // System.Collections.ObjectModel.Collection`1
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_139_Collection;
                        xamlUserType.StaticInitializer = StaticInitializer_139_Collection;
                        xamlUserType.CollectionAdd = VectorAdd_139_Collection;
                        xamlType = xamlUserType;
                    }
                    break;

                case 140:
                    {
                        // AIVideoStudio.App.ViewModels.StudioStyleTile
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_140_StudioStyleTile;
                        xamlUserType.AddMemberName("Style");
                        xamlUserType.AddMemberName("Public");
                        xamlUserType.AddMemberName("Name");
                        xamlUserType.AddMemberName("SortTimestamp");
                        xamlUserType.AddMemberName("Summary");
                        xamlUserType.AddMemberName("ThumbnailLoading");
                        xamlUserType.AddMemberName("ReferenceStyleId");
                        xamlUserType.AddMemberName("Reference");
                        xamlUserType.AddMemberName("MakeupPath");
                        xamlUserType.AddMemberName("MakeupDescription");
                        xamlUserType.AddMemberName("ReferencePath");
                        xamlUserType.AddMemberName("OriginalReferencePath");
                        xamlUserType.AddMemberName("HalfBodyHeroCrop");
                        xamlUserType.AddMemberName("BackgroundPath");
                        xamlUserType.AddMemberName("BackgroundPaths");
                        xamlUserType.AddMemberName("FullBodyReferencePath");
                        xamlUserType.AddMemberName("BodyReferencePath");
                        xamlUserType.AddMemberName("BodyMetrics");
                        xamlUserType.AddMemberName("CaptureEvidencePath");
                        xamlUserType.AddMemberName("ActionEvidencePaths");
                        xamlUserType.AddMemberName("BackgroundLabel");
                        xamlUserType.AddMemberName("SuggestedCapture");
                        xamlUserType.AddMemberName("SuggestedHeadless");
                        xamlUserType.AddMemberName("PreviewPath");
                        xamlUserType.AddMemberName("BackgroundPromptShown");
                        xamlUserType.AddMemberName("HasReference");
                        xamlUserType.AddMemberName("ThumbnailPath");
                        xamlUserType.AddMemberName("IsSelected");
                        xamlUserType.AddMemberName("IsBusy");
                        xamlUserType.AddMemberName("NeedsBackgroundPrompt");
                        xamlType = xamlUserType;
                    }
                    break;

                case 141:
                    {
                        // AIVideoStudio.Core.Services.StyleLibraryStyle
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.StaticInitializer = StaticInitializer_141_StyleLibraryStyle;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 142:
                    {
                        // AIVideoStudio.Core.Services.PublicStyle
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.StaticInitializer = StaticInitializer_142_PublicStyle;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 143:
                    {
                        // AIVideoStudio.Core.Services.PhotoStyleReference
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.StaticInitializer = StaticInitializer_143_PhotoStyleReference;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 144:
                    {
                        // System.Collections.Generic.IReadOnlyList`1
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                        xamlUserType.StaticInitializer = StaticInitializer_144_IReadOnlyList;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 145:
                    {
                        // AIVideoStudio.Core.Services.ShootBodyMetrics
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.StaticInitializer = StaticInitializer_145_ShootBodyMetrics;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 146:
                    {
                        // System.Nullable`1<AIVideoStudio.Core.Services.CaptureLook>
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.ValueType"));
                        xamlUserType.SetBoxedType(GetXamlTypeByName("AIVideoStudio.Core.Services.CaptureLook"));
                        xamlUserType.BoxInstance = xamlUserType.BoxType<AIVideoStudio.Core.Services.CaptureLook>;
                        xamlUserType.StaticInitializer = StaticInitializer_146_Nullable;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 147:
                    {
                        // AIVideoStudio.Core.Services.CaptureLook
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Enum"));
                        xamlUserType.StaticInitializer = StaticInitializer_147_CaptureLook;
                        xamlUserType.AddEnumValue("CameraStudio", (global::AIVideoStudio.Core.Services.CaptureLook)global::AIVideoStudio.Core.Services.CaptureLook.CameraStudio);
                        xamlUserType.AddEnumValue("CameraEditorial", (global::AIVideoStudio.Core.Services.CaptureLook)global::AIVideoStudio.Core.Services.CaptureLook.CameraEditorial);
                        xamlUserType.AddEnumValue("CameraFilm", (global::AIVideoStudio.Core.Services.CaptureLook)global::AIVideoStudio.Core.Services.CaptureLook.CameraFilm);
                        xamlUserType.AddEnumValue("PhoneSelfie", (global::AIVideoStudio.Core.Services.CaptureLook)global::AIVideoStudio.Core.Services.CaptureLook.PhoneSelfie);
                        xamlUserType.AddEnumValue("PhoneInfluencer", (global::AIVideoStudio.Core.Services.CaptureLook)global::AIVideoStudio.Core.Services.CaptureLook.PhoneInfluencer);
                        xamlUserType.AddEnumValue("PhoneSnapshot", (global::AIVideoStudio.Core.Services.CaptureLook)global::AIVideoStudio.Core.Services.CaptureLook.PhoneSnapshot);
                        xamlType = xamlUserType;
                    }
                    break;

                case 148:
                    {
                        // AIVideoStudio.App.Pages.StyleLibraryPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_148_StyleLibraryPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_148_StyleLibraryPage;
                        xamlUserType.AddMemberName("Cards");
                        xamlType = xamlUserType;
                    }
                    break;

                case 149:
                    {
                        // System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.Pages.StyleLibraryCard>
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<AIVideoStudio.App.Pages.StyleLibraryCard>"));
                        xamlUserType.StaticInitializer = StaticInitializer_149_ObservableCollection;
                        xamlUserType.CollectionAdd = VectorAdd_149_ObservableCollection;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 150:
                    {
                        // System.Collections.ObjectModel.Collection`1
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_150_Collection;
                        xamlUserType.StaticInitializer = StaticInitializer_150_Collection;
                        xamlUserType.CollectionAdd = VectorAdd_150_Collection;
                        xamlType = xamlUserType;
                    }
                    break;

                case 151:
                    {
                        // AIVideoStudio.App.Pages.StyleLibraryCard
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_151_StyleLibraryCard;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_151_StyleLibraryCard;
                        xamlUserType.AddMemberName("Style");
                        xamlUserType.AddMemberName("Item");
                        xamlUserType.AddMemberName("Board");
                        xamlUserType.AddMemberName("Public");
                        xamlUserType.AddMemberName("PublicItemOwner");
                        xamlUserType.AddMemberName("Published");
                        xamlUserType.AddMemberName("Name");
                        xamlUserType.AddMemberName("BatchStatus");
                        xamlUserType.AddMemberName("Subtitle");
                        xamlUserType.AddMemberName("ActionLabel");
                        xamlUserType.AddMemberName("StyleActionVisibility");
                        xamlUserType.AddMemberName("BoardActionVisibility");
                        xamlUserType.AddMemberName("ItemActionVisibility");
                        xamlUserType.AddMemberName("StyleActionLabel");
                        xamlUserType.AddMemberName("SecondVisibility");
                        xamlUserType.AddMemberName("FirstImage");
                        xamlUserType.AddMemberName("SecondImage");
                        xamlType = xamlUserType;
                    }
                    break;

                case 152:
                    {
                        // AIVideoStudio.Core.Services.StyleLibraryItem
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.StaticInitializer = StaticInitializer_152_StyleLibraryItem;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 153:
                    {
                        // AIVideoStudio.Core.Services.StyleLibraryBoard
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Object"));
                        xamlUserType.StaticInitializer = StaticInitializer_153_StyleLibraryBoard;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 154:
                    {
                        // AIVideoStudio.App.Pages.SubaccountsPage
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        xamlUserType.Activator = Activate_154_SubaccountsPage;
                        xamlUserType.SetIsLocalType();
                        xamlUserType.StaticInitializer = StaticInitializer_154_SubaccountsPage;
                        xamlUserType.AddMemberName("IsSessionValid");
                        xamlType = xamlUserType;
                    }
                    break;

                case 155:
                    {
                        // System.Byte
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.ValueType"));
                        xamlUserType.StaticInitializer = StaticInitializer_155_Byte;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 156:
                    {
                        // Microsoft.UI.Xaml.CornerRadius
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.ValueType"));
                        xamlUserType.StaticInitializer = StaticInitializer_156_CornerRadius;
                        xamlUserType.AddMemberName("TopLeft");
                        xamlUserType.AddMemberName("TopRight");
                        xamlUserType.AddMemberName("BottomRight");
                        xamlUserType.AddMemberName("BottomLeft");
                        xamlType = xamlUserType;
                    }
                    break;

                case 157:
                    {
                        // Microsoft.UI.Xaml.Media.RadialGradientBrush
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.Media.XamlCompositionBrushBase"));
                        xamlUserType.Activator = Activate_157_RadialGradientBrush;
                        xamlUserType.StaticInitializer = StaticInitializer_157_RadialGradientBrush;
                        xamlUserType.SetContentPropertyName("Microsoft.UI.Xaml.Media.RadialGradientBrush.GradientStops");
                        xamlUserType.AddMemberName("GradientStops");
                        xamlUserType.AddMemberName("RadiusX");
                        xamlUserType.AddMemberName("RadiusY");
                        xamlUserType.AddMemberName("Center");
                        xamlUserType.AddMemberName("GradientOrigin");
                        xamlUserType.AddMemberName("InterpolationSpace");
                        xamlUserType.AddMemberName("MappingMode");
                        xamlUserType.AddMemberName("SpreadMethod");
                        xamlType = xamlUserType;
                    }
                    break;

                case 158:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 159:
                    {
                        // Windows.Foundation.Collections.IObservableVector`1
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                        xamlUserType.StaticInitializer = StaticInitializer_159_IObservableVector;
                        xamlUserType.CollectionAdd = VectorAdd_159_IObservableVector;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;

                case 160:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 161:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 162:
                    {
                        // Microsoft.UI.Composition.CompositionColorSpace
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("System.Enum"));
                        xamlUserType.StaticInitializer = StaticInitializer_162_CompositionColorSpace;
                        xamlUserType.AddEnumValue("Auto", (global::Microsoft.UI.Composition.CompositionColorSpace)0);
                        xamlUserType.AddEnumValue("Hsl", (global::Microsoft.UI.Composition.CompositionColorSpace)1);
                        xamlUserType.AddEnumValue("Rgb", (global::Microsoft.UI.Composition.CompositionColorSpace)2);
                        xamlUserType.AddEnumValue("HslLinear", (global::Microsoft.UI.Composition.CompositionColorSpace)3);
                        xamlUserType.AddEnumValue("RgbLinear", (global::Microsoft.UI.Composition.CompositionColorSpace)4);
                        xamlType = xamlUserType;
                    }
                    break;

                case 163:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 164:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 165:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 166:
                    {
                        xamlType = new global::AIVideoStudio.App.XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 167:
                    {
                        // Microsoft.UI.Xaml.Controls.TreeViewNode
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType,
                            GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        xamlUserType.Activator = Activate_167_TreeViewNode;
                        xamlUserType.StaticInitializer = StaticInitializer_167_TreeViewNode;
                        xamlUserType.AddMemberName("Children");
                        xamlUserType.AddMemberName("Content");
                        xamlUserType.AddMemberName("Depth");
                        xamlUserType.AddMemberName("HasChildren");
                        xamlUserType.AddMemberName("HasUnrealizedChildren");
                        xamlUserType.AddMemberName("IsExpanded");
                        xamlUserType.AddMemberName("Parent");
                        xamlUserType.SetIsBindable();
                        xamlType = xamlUserType;
                    }
                    break;

                case 168:
                    {
                        // System.Collections.Generic.IList`1
                        var xamlUserType = new global::AIVideoStudio.App.XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                        xamlUserType.StaticInitializer = StaticInitializer_168_IList;
                        xamlUserType.CollectionAdd = VectorAdd_168_IList;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlType = xamlUserType;
                    }
                    break;
            }
            return xamlType;
        }
    }
}
#pragma warning restore 1591
