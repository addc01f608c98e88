#pragma warning disable 1591

namespace AIVideoStudio.App.AIVideoStudio_App_XamlTypeInfo
{
    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Controls.Primitives;
    using global::Microsoft.UI.Xaml.Data;
    using global::Microsoft.UI.Xaml.Input;
    using global::Microsoft.UI.Xaml.Interop;
    using global::Microsoft.UI.Xaml.Media;
    using global::Microsoft.UI.Xaml.Media.Animation;
    using global::System;
    
    
    internal partial class XamlTypeInfoProvider
    {
        private Microsoft.UI.Xaml.Markup.IXamlMember CreateXamlMember(string longMemberName)
        {
            XamlMember xamlMember = default(XamlMember);
            switch (longMemberName)
            {
                case "Microsoft.UI.Xaml.Controls.XamlControlsResources.UseCompactResources":
                    XamlUserType localType0 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.XamlControlsResources");
                    xamlMember = new XamlMember(this,"UseCompactResources", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_0_XamlControlsResources_UseCompactResources;
                    xamlMember.Setter = set_0_XamlControlsResources_UseCompactResources;
                break;
                case "AIVideoStudio.App.Controls.HelpTip.Title":
                    XamlUserType localType1 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Controls.HelpTip");
                    xamlMember = new XamlMember(this,"Title", "String");
                    xamlMember.Getter = get_1_HelpTip_Title;
                    xamlMember.Setter = set_1_HelpTip_Title;
                break;
                case "AIVideoStudio.App.Controls.HelpTip.Body":
                    XamlUserType localType2 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Controls.HelpTip");
                    xamlMember = new XamlMember(this,"Body", "String");
                    xamlMember.Getter = get_2_HelpTip_Body;
                    xamlMember.Setter = set_2_HelpTip_Body;
                break;
                case "AIVideoStudio.App.Controls.HelpTip.ImagePath":
                    XamlUserType localType3 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Controls.HelpTip");
                    xamlMember = new XamlMember(this,"ImagePath", "String");
                    xamlMember.Getter = get_3_HelpTip_ImagePath;
                    xamlMember.Setter = set_3_HelpTip_ImagePath;
                break;
                case "AIVideoStudio.App.Controls.HelpTip.VideoPath":
                    XamlUserType localType4 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Controls.HelpTip");
                    xamlMember = new XamlMember(this,"VideoPath", "String");
                    xamlMember.Getter = get_4_HelpTip_VideoPath;
                    xamlMember.Setter = set_4_HelpTip_VideoPath;
                break;
                case "AIVideoStudio.App.Controls.HelpTip.Donts":
                    XamlUserType localType5 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Controls.HelpTip");
                    xamlMember = new XamlMember(this,"Donts", "String");
                    xamlMember.Getter = get_5_HelpTip_Donts;
                    xamlMember.Setter = set_5_HelpTip_Donts;
                break;
                case "AIVideoStudio.App.Platform.AsyncImage.MaxEdge":
                    XamlUserType localType6 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Platform.AsyncImage");
                    xamlMember = new XamlMember(this,"MaxEdge", "Int32");
                    xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                    xamlMember.SetIsAttachable();
                    xamlMember.Getter = get_6_AsyncImage_MaxEdge;
                    xamlMember.Setter = set_6_AsyncImage_MaxEdge;
                break;
                case "AIVideoStudio.App.Platform.AsyncImage.Path":
                    XamlUserType localType7 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Platform.AsyncImage");
                    xamlMember = new XamlMember(this,"Path", "String");
                    xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                    xamlMember.SetIsAttachable();
                    xamlMember.Getter = get_7_AsyncImage_Path;
                    xamlMember.Setter = set_7_AsyncImage_Path;
                break;
                case "AIVideoStudio.App.Platform.AsyncImage.ReleaseOffscreen":
                    XamlUserType localType8 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Platform.AsyncImage");
                    xamlMember = new XamlMember(this,"ReleaseOffscreen", "Boolean");
                    xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                    xamlMember.SetIsAttachable();
                    xamlMember.Getter = get_8_AsyncImage_ReleaseOffscreen;
                    xamlMember.Setter = set_8_AsyncImage_ReleaseOffscreen;
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.IsActive":
                    XamlUserType localType9 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new XamlMember(this,"IsActive", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_9_ProgressRing_IsActive;
                    xamlMember.Setter = set_9_ProgressRing_IsActive;
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.IsIndeterminate":
                    XamlUserType localType10 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new XamlMember(this,"IsIndeterminate", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_10_ProgressRing_IsIndeterminate;
                    xamlMember.Setter = set_10_ProgressRing_IsIndeterminate;
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.Maximum":
                    XamlUserType localType11 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new XamlMember(this,"Maximum", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_11_ProgressRing_Maximum;
                    xamlMember.Setter = set_11_ProgressRing_Maximum;
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.Minimum":
                    XamlUserType localType12 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new XamlMember(this,"Minimum", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_12_ProgressRing_Minimum;
                    xamlMember.Setter = set_12_ProgressRing_Minimum;
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.TemplateSettings":
                    XamlUserType localType13 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new XamlMember(this,"TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings");
                    xamlMember.Getter = get_13_ProgressRing_TemplateSettings;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.Value":
                    XamlUserType localType14 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new XamlMember(this,"Value", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_14_ProgressRing_Value;
                    xamlMember.Setter = set_14_ProgressRing_Value;
                break;
                case "AIVideoStudio.App.Controls.LongVideoWorkspace.Project":
                    XamlUserType localType15 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Controls.LongVideoWorkspace");
                    xamlMember = new XamlMember(this,"Project", "AIVideoStudio.App.Controls.LongVideoWorkspaceViewModel");
                    xamlMember.Getter = get_15_LongVideoWorkspace_Project;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Controls.LongVideoWorkspace.Settings":
                    XamlUserType localType16 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Controls.LongVideoWorkspace");
                    xamlMember = new XamlMember(this,"Settings", "AIVideoStudio.App.ViewModels.SettingsViewModel");
                    xamlMember.Getter = get_16_LongVideoWorkspace_Settings;
                    xamlMember.Setter = set_16_LongVideoWorkspace_Settings;
                break;
                case "AIVideoStudio.App.MainWindow.ViewModel":
                    XamlUserType localType17 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.MainWindow");
                    xamlMember = new XamlMember(this,"ViewModel", "AIVideoStudio.App.ViewModels.MainViewModel");
                    xamlMember.Getter = get_17_MainWindow_ViewModel;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.Content":
                    XamlUserType localType18 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new XamlMember(this,"Content", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_18_InfoBar_Content;
                    xamlMember.Setter = set_18_InfoBar_Content;
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.IsOpen":
                    XamlUserType localType19 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new XamlMember(this,"IsOpen", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_19_InfoBar_IsOpen;
                    xamlMember.Setter = set_19_InfoBar_IsOpen;
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.IsClosable":
                    XamlUserType localType20 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new XamlMember(this,"IsClosable", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_20_InfoBar_IsClosable;
                    xamlMember.Setter = set_20_InfoBar_IsClosable;
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.ActionButton":
                    XamlUserType localType21 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new XamlMember(this,"ActionButton", "Microsoft.UI.Xaml.Controls.Primitives.ButtonBase");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_21_InfoBar_ActionButton;
                    xamlMember.Setter = set_21_InfoBar_ActionButton;
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonCommand":
                    XamlUserType localType22 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new XamlMember(this,"CloseButtonCommand", "System.Windows.Input.ICommand");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_22_InfoBar_CloseButtonCommand;
                    xamlMember.Setter = set_22_InfoBar_CloseButtonCommand;
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonCommandParameter":
                    XamlUserType localType23 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new XamlMember(this,"CloseButtonCommandParameter", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_23_InfoBar_CloseButtonCommandParameter;
                    xamlMember.Setter = set_23_InfoBar_CloseButtonCommandParameter;
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonStyle":
                    XamlUserType localType24 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new XamlMember(this,"CloseButtonStyle", "Microsoft.UI.Xaml.Style");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_24_InfoBar_CloseButtonStyle;
                    xamlMember.Setter = set_24_InfoBar_CloseButtonStyle;
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.ContentTemplate":
                    XamlUserType localType25 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new XamlMember(this,"ContentTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_25_InfoBar_ContentTemplate;
                    xamlMember.Setter = set_25_InfoBar_ContentTemplate;
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.IconSource":
                    XamlUserType localType26 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new XamlMember(this,"IconSource", "Microsoft.UI.Xaml.Controls.IconSource");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_26_InfoBar_IconSource;
                    xamlMember.Setter = set_26_InfoBar_IconSource;
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.IsIconVisible":
                    XamlUserType localType27 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new XamlMember(this,"IsIconVisible", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_27_InfoBar_IsIconVisible;
                    xamlMember.Setter = set_27_InfoBar_IsIconVisible;
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.Message":
                    XamlUserType localType28 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new XamlMember(this,"Message", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_28_InfoBar_Message;
                    xamlMember.Setter = set_28_InfoBar_Message;
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.Severity":
                    XamlUserType localType29 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new XamlMember(this,"Severity", "Microsoft.UI.Xaml.Controls.InfoBarSeverity");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_29_InfoBar_Severity;
                    xamlMember.Setter = set_29_InfoBar_Severity;
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.TemplateSettings":
                    XamlUserType localType30 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new XamlMember(this,"TemplateSettings", "Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_30_InfoBar_TemplateSettings;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.Title":
                    XamlUserType localType31 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new XamlMember(this,"Title", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_31_InfoBar_Title;
                    xamlMember.Setter = set_31_InfoBar_Title;
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressBar.IsIndeterminate":
                    XamlUserType localType32 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                    xamlMember = new XamlMember(this,"IsIndeterminate", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_32_ProgressBar_IsIndeterminate;
                    xamlMember.Setter = set_32_ProgressBar_IsIndeterminate;
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowError":
                    XamlUserType localType33 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                    xamlMember = new XamlMember(this,"ShowError", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_33_ProgressBar_ShowError;
                    xamlMember.Setter = set_33_ProgressBar_ShowError;
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowPaused":
                    XamlUserType localType34 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                    xamlMember = new XamlMember(this,"ShowPaused", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_34_ProgressBar_ShowPaused;
                    xamlMember.Setter = set_34_ProgressBar_ShowPaused;
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressBar.TemplateSettings":
                    XamlUserType localType35 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                    xamlMember = new XamlMember(this,"TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings");
                    xamlMember.Getter = get_35_ProgressBar_TemplateSettings;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Header":
                    XamlUserType localType36 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"Header", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_36_NumberBox_Header;
                    xamlMember.Setter = set_36_NumberBox_Header;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Minimum":
                    XamlUserType localType37 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"Minimum", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_37_NumberBox_Minimum;
                    xamlMember.Setter = set_37_NumberBox_Minimum;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Maximum":
                    XamlUserType localType38 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"Maximum", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_38_NumberBox_Maximum;
                    xamlMember.Setter = set_38_NumberBox_Maximum;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.SpinButtonPlacementMode":
                    XamlUserType localType39 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"SpinButtonPlacementMode", "Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_39_NumberBox_SpinButtonPlacementMode;
                    xamlMember.Setter = set_39_NumberBox_SpinButtonPlacementMode;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Value":
                    XamlUserType localType40 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"Value", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_40_NumberBox_Value;
                    xamlMember.Setter = set_40_NumberBox_Value;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.AcceptsExpression":
                    XamlUserType localType41 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"AcceptsExpression", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_41_NumberBox_AcceptsExpression;
                    xamlMember.Setter = set_41_NumberBox_AcceptsExpression;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Description":
                    XamlUserType localType42 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"Description", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_42_NumberBox_Description;
                    xamlMember.Setter = set_42_NumberBox_Description;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.HeaderTemplate":
                    XamlUserType localType43 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_43_NumberBox_HeaderTemplate;
                    xamlMember.Setter = set_43_NumberBox_HeaderTemplate;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.IsWrapEnabled":
                    XamlUserType localType44 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"IsWrapEnabled", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_44_NumberBox_IsWrapEnabled;
                    xamlMember.Setter = set_44_NumberBox_IsWrapEnabled;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.LargeChange":
                    XamlUserType localType45 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"LargeChange", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_45_NumberBox_LargeChange;
                    xamlMember.Setter = set_45_NumberBox_LargeChange;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.NumberFormatter":
                    XamlUserType localType46 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"NumberFormatter", "Windows.Globalization.NumberFormatting.INumberFormatter2");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_46_NumberBox_NumberFormatter;
                    xamlMember.Setter = set_46_NumberBox_NumberFormatter;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.PlaceholderText":
                    XamlUserType localType47 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"PlaceholderText", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_47_NumberBox_PlaceholderText;
                    xamlMember.Setter = set_47_NumberBox_PlaceholderText;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.PreventKeyboardDisplayOnProgrammaticFocus":
                    XamlUserType localType48 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"PreventKeyboardDisplayOnProgrammaticFocus", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_48_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus;
                    xamlMember.Setter = set_48_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.SelectionFlyout":
                    XamlUserType localType49 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"SelectionFlyout", "Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_49_NumberBox_SelectionFlyout;
                    xamlMember.Setter = set_49_NumberBox_SelectionFlyout;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.SelectionHighlightColor":
                    XamlUserType localType50 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"SelectionHighlightColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_50_NumberBox_SelectionHighlightColor;
                    xamlMember.Setter = set_50_NumberBox_SelectionHighlightColor;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.SmallChange":
                    XamlUserType localType51 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"SmallChange", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_51_NumberBox_SmallChange;
                    xamlMember.Setter = set_51_NumberBox_SmallChange;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Text":
                    XamlUserType localType52 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"Text", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_52_NumberBox_Text;
                    xamlMember.Setter = set_52_NumberBox_Text;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.TextReadingOrder":
                    XamlUserType localType53 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"TextReadingOrder", "Microsoft.UI.Xaml.TextReadingOrder");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_53_NumberBox_TextReadingOrder;
                    xamlMember.Setter = set_53_NumberBox_TextReadingOrder;
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.ValidationMode":
                    XamlUserType localType54 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new XamlMember(this,"ValidationMode", "Microsoft.UI.Xaml.Controls.NumberBoxValidationMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_54_NumberBox_ValidationMode;
                    xamlMember.Setter = set_54_NumberBox_ValidationMode;
                break;
                case "AIVideoStudio.App.Pages.BatchPage.ViewModel":
                    XamlUserType localType55 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.BatchPage");
                    xamlMember = new XamlMember(this,"ViewModel", "AIVideoStudio.App.ViewModels.BatchViewModel");
                    xamlMember.Getter = get_55_BatchPage_ViewModel;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.Expander.IsExpanded":
                    XamlUserType localType56 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    xamlMember = new XamlMember(this,"IsExpanded", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_56_Expander_IsExpanded;
                    xamlMember.Setter = set_56_Expander_IsExpanded;
                break;
                case "Microsoft.UI.Xaml.Controls.Expander.Header":
                    XamlUserType localType57 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    xamlMember = new XamlMember(this,"Header", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_57_Expander_Header;
                    xamlMember.Setter = set_57_Expander_Header;
                break;
                case "Microsoft.UI.Xaml.Controls.Expander.ExpandDirection":
                    XamlUserType localType58 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    xamlMember = new XamlMember(this,"ExpandDirection", "Microsoft.UI.Xaml.Controls.ExpandDirection");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_58_Expander_ExpandDirection;
                    xamlMember.Setter = set_58_Expander_ExpandDirection;
                break;
                case "Microsoft.UI.Xaml.Controls.Expander.HeaderTemplate":
                    XamlUserType localType59 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    xamlMember = new XamlMember(this,"HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_59_Expander_HeaderTemplate;
                    xamlMember.Setter = set_59_Expander_HeaderTemplate;
                break;
                case "Microsoft.UI.Xaml.Controls.Expander.HeaderTemplateSelector":
                    XamlUserType localType60 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    xamlMember = new XamlMember(this,"HeaderTemplateSelector", "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_60_Expander_HeaderTemplateSelector;
                    xamlMember.Setter = set_60_Expander_HeaderTemplateSelector;
                break;
                case "Microsoft.UI.Xaml.Controls.Expander.TemplateSettings":
                    XamlUserType localType61 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    xamlMember = new XamlMember(this,"TemplateSettings", "Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings");
                    xamlMember.Getter = get_61_Expander_TemplateSettings;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Thickness.Left":
                    XamlUserType localType62 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                    xamlMember = new XamlMember(this,"Left", "Double");
                    xamlMember.Getter = get_62_Thickness_Left;
                    xamlMember.Setter = set_62_Thickness_Left;
                break;
                case "Microsoft.UI.Xaml.Thickness.Top":
                    XamlUserType localType63 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                    xamlMember = new XamlMember(this,"Top", "Double");
                    xamlMember.Getter = get_63_Thickness_Top;
                    xamlMember.Setter = set_63_Thickness_Top;
                break;
                case "Microsoft.UI.Xaml.Thickness.Right":
                    XamlUserType localType64 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                    xamlMember = new XamlMember(this,"Right", "Double");
                    xamlMember.Getter = get_64_Thickness_Right;
                    xamlMember.Setter = set_64_Thickness_Right;
                break;
                case "Microsoft.UI.Xaml.Thickness.Bottom":
                    XamlUserType localType65 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                    xamlMember = new XamlMember(this,"Bottom", "Double");
                    xamlMember.Getter = get_65_Thickness_Bottom;
                    xamlMember.Setter = set_65_Thickness_Bottom;
                break;
                case "AIVideoStudio.App.Pages.ComposerPage.LiveVideo":
                    XamlUserType localType66 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.ComposerPage");
                    xamlMember = new XamlMember(this,"LiveVideo", "AIVideoStudio.App.ViewModels.LiveVideoViewModel");
                    xamlMember.Getter = get_66_ComposerPage_LiveVideo;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.ComposerPage.ProductVideo":
                    XamlUserType localType67 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.ComposerPage");
                    xamlMember = new XamlMember(this,"ProductVideo", "AIVideoStudio.App.ViewModels.ProductVideoViewModel");
                    xamlMember.Getter = get_67_ComposerPage_ProductVideo;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.ComposerPage.ShootingSettings":
                    XamlUserType localType68 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.ComposerPage");
                    xamlMember = new XamlMember(this,"ShootingSettings", "AIVideoStudio.App.ViewModels.SettingsViewModel");
                    xamlMember.Getter = get_68_ComposerPage_ShootingSettings;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.ComposerPage.ViewModel":
                    XamlUserType localType69 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.ComposerPage");
                    xamlMember = new XamlMember(this,"ViewModel", "AIVideoStudio.App.ViewModels.ComposerViewModel");
                    xamlMember.Getter = get_69_ComposerPage_ViewModel;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate":
                    XamlUserType localType70 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new XamlMember(this,"ItemTemplate", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_70_ItemsRepeater_ItemTemplate;
                    xamlMember.Setter = set_70_ItemsRepeater_ItemTemplate;
                break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.Layout":
                    XamlUserType localType71 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new XamlMember(this,"Layout", "Microsoft.UI.Xaml.Controls.Layout");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_71_ItemsRepeater_Layout;
                    xamlMember.Setter = set_71_ItemsRepeater_Layout;
                break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.Background":
                    XamlUserType localType72 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new XamlMember(this,"Background", "Microsoft.UI.Xaml.Media.Brush");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_72_ItemsRepeater_Background;
                    xamlMember.Setter = set_72_ItemsRepeater_Background;
                break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.HorizontalCacheLength":
                    XamlUserType localType73 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new XamlMember(this,"HorizontalCacheLength", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_73_ItemsRepeater_HorizontalCacheLength;
                    xamlMember.Setter = set_73_ItemsRepeater_HorizontalCacheLength;
                break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTransitionProvider":
                    XamlUserType localType74 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new XamlMember(this,"ItemTransitionProvider", "Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_74_ItemsRepeater_ItemTransitionProvider;
                    xamlMember.Setter = set_74_ItemsRepeater_ItemTransitionProvider;
                break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemsSource":
                    XamlUserType localType75 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new XamlMember(this,"ItemsSource", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_75_ItemsRepeater_ItemsSource;
                    xamlMember.Setter = set_75_ItemsRepeater_ItemsSource;
                break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemsSourceView":
                    XamlUserType localType76 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new XamlMember(this,"ItemsSourceView", "Microsoft.UI.Xaml.Controls.ItemsSourceView");
                    xamlMember.Getter = get_76_ItemsRepeater_ItemsSourceView;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.VerticalCacheLength":
                    XamlUserType localType77 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new XamlMember(this,"VerticalCacheLength", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_77_ItemsRepeater_VerticalCacheLength;
                    xamlMember.Setter = set_77_ItemsRepeater_VerticalCacheLength;
                break;
                case "Microsoft.UI.Xaml.Controls.StackLayout.Spacing":
                    XamlUserType localType78 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.StackLayout");
                    xamlMember = new XamlMember(this,"Spacing", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_78_StackLayout_Spacing;
                    xamlMember.Setter = set_78_StackLayout_Spacing;
                break;
                case "Microsoft.UI.Xaml.Controls.StackLayout.Orientation":
                    XamlUserType localType79 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.StackLayout");
                    xamlMember = new XamlMember(this,"Orientation", "Microsoft.UI.Xaml.Controls.Orientation");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_79_StackLayout_Orientation;
                    xamlMember.Setter = set_79_StackLayout_Orientation;
                break;
                case "Microsoft.UI.Xaml.Controls.Layout.IndexBasedLayoutOrientation":
                    XamlUserType localType80 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Layout");
                    xamlMember = new XamlMember(this,"IndexBasedLayoutOrientation", "Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation");
                    xamlMember.Getter = get_80_Layout_IndexBasedLayoutOrientation;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.WebView2.CanGoBack":
                    XamlUserType localType81 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
                    xamlMember = new XamlMember(this,"CanGoBack", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_81_WebView2_CanGoBack;
                    xamlMember.Setter = set_81_WebView2_CanGoBack;
                break;
                case "Microsoft.UI.Xaml.Controls.WebView2.CanGoForward":
                    XamlUserType localType82 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
                    xamlMember = new XamlMember(this,"CanGoForward", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_82_WebView2_CanGoForward;
                    xamlMember.Setter = set_82_WebView2_CanGoForward;
                break;
                case "Microsoft.UI.Xaml.Controls.WebView2.CoreWebView2":
                    XamlUserType localType83 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
                    xamlMember = new XamlMember(this,"CoreWebView2", "Microsoft.Web.WebView2.Core.CoreWebView2");
                    xamlMember.Getter = get_83_WebView2_CoreWebView2;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.WebView2.DefaultBackgroundColor":
                    XamlUserType localType84 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
                    xamlMember = new XamlMember(this,"DefaultBackgroundColor", "Windows.UI.Color");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_84_WebView2_DefaultBackgroundColor;
                    xamlMember.Setter = set_84_WebView2_DefaultBackgroundColor;
                break;
                case "Microsoft.UI.Xaml.Controls.WebView2.Source":
                    XamlUserType localType85 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
                    xamlMember = new XamlMember(this,"Source", "System.Uri");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_85_WebView2_Source;
                    xamlMember.Setter = set_85_WebView2_Source;
                break;
                case "AIVideoStudio.App.Pages.HistoryPage.ViewModel":
                    XamlUserType localType86 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.HistoryPage");
                    xamlMember = new XamlMember(this,"ViewModel", "AIVideoStudio.App.ViewModels.MainViewModel");
                    xamlMember.Getter = get_86_HistoryPage_ViewModel;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.ModelLibraryPage.VisibleModels":
                    XamlUserType localType87 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.ModelLibraryPage");
                    xamlMember = new XamlMember(this,"VisibleModels", "System.Collections.ObjectModel.ObservableCollection`1<AIVideoStudio.App.Pages.ModelLibraryCard>");
                    xamlMember.Getter = get_87_ModelLibraryPage_VisibleModels;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.ModelLibraryCard.Model":
                    XamlUserType localType88 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.ModelLibraryCard");
                    xamlMember = new XamlMember(this,"Model", "AIVideoStudio.Core.Services.LibraryModel");
                    xamlMember.Getter = get_88_ModelLibraryCard_Model;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.ModelLibraryCard.Look":
                    XamlUserType localType89 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.ModelLibraryCard");
                    xamlMember = new XamlMember(this,"Look", "AIVideoStudio.App.Platform.ModelGroomingPreview");
                    xamlMember.Getter = get_89_ModelLibraryCard_Look;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.ModelLibraryCard.IsLook":
                    XamlUserType localType90 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.ModelLibraryCard");
                    xamlMember = new XamlMember(this,"IsLook", "Boolean");
                    xamlMember.Getter = get_90_ModelLibraryCard_IsLook;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.ModelLibraryCard.LookLoading":
                    XamlUserType localType91 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.ModelLibraryCard");
                    xamlMember = new XamlMember(this,"LookLoading", "Boolean");
                    xamlMember.Getter = get_91_ModelLibraryCard_LookLoading;
                    xamlMember.Setter = set_91_ModelLibraryCard_LookLoading;
                break;
                case "AIVideoStudio.App.Pages.ModelLibraryCard.PhotoLoading":
                    XamlUserType localType92 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.ModelLibraryCard");
                    xamlMember = new XamlMember(this,"PhotoLoading", "Boolean");
                    xamlMember.Getter = get_92_ModelLibraryCard_PhotoLoading;
                    xamlMember.Setter = set_92_ModelLibraryCard_PhotoLoading;
                break;
                case "AIVideoStudio.App.Pages.ModelLibraryCard.Name":
                    XamlUserType localType93 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.ModelLibraryCard");
                    xamlMember = new XamlMember(this,"Name", "String");
                    xamlMember.Getter = get_93_ModelLibraryCard_Name;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.ModelLibraryCard.GenderLabel":
                    XamlUserType localType94 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.ModelLibraryCard");
                    xamlMember = new XamlMember(this,"GenderLabel", "String");
                    xamlMember.Getter = get_94_ModelLibraryCard_GenderLabel;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.ModelLibraryCard.MenuVisibility":
                    XamlUserType localType95 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.ModelLibraryCard");
                    xamlMember = new XamlMember(this,"MenuVisibility", "Microsoft.UI.Xaml.Visibility");
                    xamlMember.Getter = get_95_ModelLibraryCard_MenuVisibility;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.ModelLibraryCard.Photo":
                    XamlUserType localType96 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.ModelLibraryCard");
                    xamlMember = new XamlMember(this,"Photo", "Microsoft.UI.Xaml.Media.ImageSource");
                    xamlMember.Getter = get_96_ModelLibraryCard_Photo;
                    xamlMember.Setter = set_96_ModelLibraryCard_Photo;
                break;
                case "AIVideoStudio.App.Pages.ModelLibraryPage.Selected":
                    XamlUserType localType97 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.ModelLibraryPage");
                    xamlMember = new XamlMember(this,"Selected", "AIVideoStudio.App.Pages.ModelLibraryCard");
                    xamlMember.Getter = get_97_ModelLibraryPage_Selected;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdPage.Scenes":
                    XamlUserType localType98 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdPage");
                    xamlMember = new XamlMember(this,"Scenes", "System.Collections.ObjectModel.ObservableCollection`1<AIVideoStudio.App.Pages.OotdSceneCard>");
                    xamlMember.Getter = get_98_OotdPage_Scenes;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.Number":
                    XamlUserType localType99 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"Number", "Int32");
                    xamlMember.Getter = get_99_OotdSceneCard_Number;
                    xamlMember.Setter = set_99_OotdSceneCard_Number;
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.VideoTaskId":
                    XamlUserType localType100 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"VideoTaskId", "String");
                    xamlMember.Getter = get_100_OotdSceneCard_VideoTaskId;
                    xamlMember.Setter = set_100_OotdSceneCard_VideoTaskId;
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.VideoUsageId":
                    XamlUserType localType101 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"VideoUsageId", "Int64");
                    xamlMember.Getter = get_101_OotdSceneCard_VideoUsageId;
                    xamlMember.Setter = set_101_OotdSceneCard_VideoUsageId;
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.VideoJobId":
                    XamlUserType localType102 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"VideoJobId", "String");
                    xamlMember.Getter = get_102_OotdSceneCard_VideoJobId;
                    xamlMember.Setter = set_102_OotdSceneCard_VideoJobId;
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.VideoLineId":
                    XamlUserType localType103 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"VideoLineId", "String");
                    xamlMember.Getter = get_103_OotdSceneCard_VideoLineId;
                    xamlMember.Setter = set_103_OotdSceneCard_VideoLineId;
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.VideoSeconds":
                    XamlUserType localType104 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"VideoSeconds", "Int32");
                    xamlMember.Getter = get_104_OotdSceneCard_VideoSeconds;
                    xamlMember.Setter = set_104_OotdSceneCard_VideoSeconds;
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.VideoTier":
                    XamlUserType localType105 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"VideoTier", "String");
                    xamlMember.Getter = get_105_OotdSceneCard_VideoTier;
                    xamlMember.Setter = set_105_OotdSceneCard_VideoTier;
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.CanResumeVideo":
                    XamlUserType localType106 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"CanResumeVideo", "Boolean");
                    xamlMember.Getter = get_106_OotdSceneCard_CanResumeVideo;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.NumberLabel":
                    XamlUserType localType107 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"NumberLabel", "String");
                    xamlMember.Getter = get_107_OotdSceneCard_NumberLabel;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.Persona":
                    XamlUserType localType108 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"Persona", "String");
                    xamlMember.Getter = get_108_OotdSceneCard_Persona;
                    xamlMember.Setter = set_108_OotdSceneCard_Persona;
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.Path":
                    XamlUserType localType109 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"Path", "String");
                    xamlMember.Getter = get_109_OotdSceneCard_Path;
                    xamlMember.Setter = set_109_OotdSceneCard_Path;
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.HasImage":
                    XamlUserType localType110 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"HasImage", "Boolean");
                    xamlMember.Getter = get_110_OotdSceneCard_HasImage;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.Status":
                    XamlUserType localType111 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"Status", "String");
                    xamlMember.Getter = get_111_OotdSceneCard_Status;
                    xamlMember.Setter = set_111_OotdSceneCard_Status;
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.VideoPath":
                    XamlUserType localType112 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"VideoPath", "String");
                    xamlMember.Getter = get_112_OotdSceneCard_VideoPath;
                    xamlMember.Setter = set_112_OotdSceneCard_VideoPath;
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.HasVideo":
                    XamlUserType localType113 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"HasVideo", "Boolean");
                    xamlMember.Getter = get_113_OotdSceneCard_HasVideo;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.IsSelected":
                    XamlUserType localType114 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"IsSelected", "Boolean");
                    xamlMember.Getter = get_114_OotdSceneCard_IsSelected;
                    xamlMember.Setter = set_114_OotdSceneCard_IsSelected;
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.VideoStatus":
                    XamlUserType localType115 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"VideoStatus", "String");
                    xamlMember.Getter = get_115_OotdSceneCard_VideoStatus;
                    xamlMember.Setter = set_115_OotdSceneCard_VideoStatus;
                break;
                case "AIVideoStudio.App.Pages.OotdSceneCard.HasVideoStatus":
                    XamlUserType localType116 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdSceneCard");
                    xamlMember = new XamlMember(this,"HasVideoStatus", "Boolean");
                    xamlMember.Getter = get_116_OotdSceneCard_HasVideoStatus;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdPage.Assets":
                    XamlUserType localType117 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdPage");
                    xamlMember = new XamlMember(this,"Assets", "System.Collections.ObjectModel.ObservableCollection`1<AIVideoStudio.App.Pages.OotdAssetItem>");
                    xamlMember.Getter = get_117_OotdPage_Assets;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdAssetItem.Path":
                    XamlUserType localType118 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdAssetItem");
                    xamlMember = new XamlMember(this,"Path", "String");
                    xamlMember.Getter = get_118_OotdAssetItem_Path;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdAssetItem.Name":
                    XamlUserType localType119 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdAssetItem");
                    xamlMember = new XamlMember(this,"Name", "String");
                    xamlMember.Getter = get_119_OotdAssetItem_Name;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdPage.AssetCountText":
                    XamlUserType localType120 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdPage");
                    xamlMember = new XamlMember(this,"AssetCountText", "String");
                    xamlMember.Getter = get_120_OotdPage_AssetCountText;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdPage.PreviewPath":
                    XamlUserType localType121 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdPage");
                    xamlMember = new XamlMember(this,"PreviewPath", "String");
                    xamlMember.Getter = get_121_OotdPage_PreviewPath;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdPage.HasPreview":
                    XamlUserType localType122 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdPage");
                    xamlMember = new XamlMember(this,"HasPreview", "Boolean");
                    xamlMember.Getter = get_122_OotdPage_HasPreview;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdPage.IdentityPhotoPath":
                    XamlUserType localType123 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdPage");
                    xamlMember = new XamlMember(this,"IdentityPhotoPath", "String");
                    xamlMember.Getter = get_123_OotdPage_IdentityPhotoPath;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdPage.IdentityLabel":
                    XamlUserType localType124 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdPage");
                    xamlMember = new XamlMember(this,"IdentityLabel", "String");
                    xamlMember.Getter = get_124_OotdPage_IdentityLabel;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdPage.HasIdentity":
                    XamlUserType localType125 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdPage");
                    xamlMember = new XamlMember(this,"HasIdentity", "Boolean");
                    xamlMember.Getter = get_125_OotdPage_HasIdentity;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdPage.HasIdentityOrOriginal":
                    XamlUserType localType126 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdPage");
                    xamlMember = new XamlMember(this,"HasIdentityOrOriginal", "Boolean");
                    xamlMember.Getter = get_126_OotdPage_HasIdentityOrOriginal;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdPage.CanKeepOriginal":
                    XamlUserType localType127 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdPage");
                    xamlMember = new XamlMember(this,"CanKeepOriginal", "Boolean");
                    xamlMember.Getter = get_127_OotdPage_CanKeepOriginal;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdPage.QuoteText":
                    XamlUserType localType128 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdPage");
                    xamlMember = new XamlMember(this,"QuoteText", "String");
                    xamlMember.Getter = get_128_OotdPage_QuoteText;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.OotdPage.QuoteDetail":
                    XamlUserType localType129 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.OotdPage");
                    xamlMember = new XamlMember(this,"QuoteDetail", "String");
                    xamlMember.Getter = get_129_OotdPage_QuoteDetail;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.SettingsPage.ViewModel":
                    XamlUserType localType130 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.SettingsPage");
                    xamlMember = new XamlMember(this,"ViewModel", "AIVideoStudio.App.ViewModels.SettingsViewModel");
                    xamlMember.Getter = get_130_SettingsPage_ViewModel;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.SettingsPage.FramingComposer":
                    XamlUserType localType131 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.SettingsPage");
                    xamlMember = new XamlMember(this,"FramingComposer", "AIVideoStudio.App.ViewModels.ComposerViewModel");
                    xamlMember.Getter = get_131_SettingsPage_FramingComposer;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsBackButtonVisible":
                    XamlUserType localType132 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"IsBackButtonVisible", "Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_132_NavigationView_IsBackButtonVisible;
                    xamlMember.Setter = set_132_NavigationView_IsBackButtonVisible;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsSettingsVisible":
                    XamlUserType localType133 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"IsSettingsVisible", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_133_NavigationView_IsSettingsVisible;
                    xamlMember.Setter = set_133_NavigationView_IsSettingsVisible;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneDisplayMode":
                    XamlUserType localType134 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"PaneDisplayMode", "Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_134_NavigationView_PaneDisplayMode;
                    xamlMember.Setter = set_134_NavigationView_PaneDisplayMode;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.OpenPaneLength":
                    XamlUserType localType135 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"OpenPaneLength", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_135_NavigationView_OpenPaneLength;
                    xamlMember.Setter = set_135_NavigationView_OpenPaneLength;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneToggleButtonVisible":
                    XamlUserType localType136 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"IsPaneToggleButtonVisible", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_136_NavigationView_IsPaneToggleButtonVisible;
                    xamlMember.Setter = set_136_NavigationView_IsPaneToggleButtonVisible;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneHeader":
                    XamlUserType localType137 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"PaneHeader", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_137_NavigationView_PaneHeader;
                    xamlMember.Setter = set_137_NavigationView_PaneHeader;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneFooter":
                    XamlUserType localType138 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"PaneFooter", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_138_NavigationView_PaneFooter;
                    xamlMember.Setter = set_138_NavigationView_PaneFooter;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItems":
                    XamlUserType localType139 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"MenuItems", "System.Collections.Generic.IList`1<Object>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_139_NavigationView_MenuItems;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.AlwaysShowHeader":
                    XamlUserType localType140 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"AlwaysShowHeader", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_140_NavigationView_AlwaysShowHeader;
                    xamlMember.Setter = set_140_NavigationView_AlwaysShowHeader;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.AutoSuggestBox":
                    XamlUserType localType141 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"AutoSuggestBox", "Microsoft.UI.Xaml.Controls.AutoSuggestBox");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_141_NavigationView_AutoSuggestBox;
                    xamlMember.Setter = set_141_NavigationView_AutoSuggestBox;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.CompactModeThresholdWidth":
                    XamlUserType localType142 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"CompactModeThresholdWidth", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_142_NavigationView_CompactModeThresholdWidth;
                    xamlMember.Setter = set_142_NavigationView_CompactModeThresholdWidth;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.CompactPaneLength":
                    XamlUserType localType143 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"CompactPaneLength", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_143_NavigationView_CompactPaneLength;
                    xamlMember.Setter = set_143_NavigationView_CompactPaneLength;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.ContentOverlay":
                    XamlUserType localType144 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"ContentOverlay", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_144_NavigationView_ContentOverlay;
                    xamlMember.Setter = set_144_NavigationView_ContentOverlay;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.DisplayMode":
                    XamlUserType localType145 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"DisplayMode", "Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_145_NavigationView_DisplayMode;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.ExpandedModeThresholdWidth":
                    XamlUserType localType146 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"ExpandedModeThresholdWidth", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_146_NavigationView_ExpandedModeThresholdWidth;
                    xamlMember.Setter = set_146_NavigationView_ExpandedModeThresholdWidth;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.FooterMenuItems":
                    XamlUserType localType147 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"FooterMenuItems", "System.Collections.Generic.IList`1<Object>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_147_NavigationView_FooterMenuItems;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.FooterMenuItemsSource":
                    XamlUserType localType148 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"FooterMenuItemsSource", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_148_NavigationView_FooterMenuItemsSource;
                    xamlMember.Setter = set_148_NavigationView_FooterMenuItemsSource;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.Header":
                    XamlUserType localType149 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"Header", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_149_NavigationView_Header;
                    xamlMember.Setter = set_149_NavigationView_Header;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.HeaderTemplate":
                    XamlUserType localType150 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_150_NavigationView_HeaderTemplate;
                    xamlMember.Setter = set_150_NavigationView_HeaderTemplate;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsBackEnabled":
                    XamlUserType localType151 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"IsBackEnabled", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_151_NavigationView_IsBackEnabled;
                    xamlMember.Setter = set_151_NavigationView_IsBackEnabled;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneOpen":
                    XamlUserType localType152 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"IsPaneOpen", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_152_NavigationView_IsPaneOpen;
                    xamlMember.Setter = set_152_NavigationView_IsPaneOpen;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneVisible":
                    XamlUserType localType153 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"IsPaneVisible", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_153_NavigationView_IsPaneVisible;
                    xamlMember.Setter = set_153_NavigationView_IsPaneVisible;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsTitleBarAutoPaddingEnabled":
                    XamlUserType localType154 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"IsTitleBarAutoPaddingEnabled", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_154_NavigationView_IsTitleBarAutoPaddingEnabled;
                    xamlMember.Setter = set_154_NavigationView_IsTitleBarAutoPaddingEnabled;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemContainerStyle":
                    XamlUserType localType155 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"MenuItemContainerStyle", "Microsoft.UI.Xaml.Style");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_155_NavigationView_MenuItemContainerStyle;
                    xamlMember.Setter = set_155_NavigationView_MenuItemContainerStyle;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemContainerStyleSelector":
                    XamlUserType localType156 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"MenuItemContainerStyleSelector", "Microsoft.UI.Xaml.Controls.StyleSelector");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_156_NavigationView_MenuItemContainerStyleSelector;
                    xamlMember.Setter = set_156_NavigationView_MenuItemContainerStyleSelector;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemTemplate":
                    XamlUserType localType157 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"MenuItemTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_157_NavigationView_MenuItemTemplate;
                    xamlMember.Setter = set_157_NavigationView_MenuItemTemplate;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemTemplateSelector":
                    XamlUserType localType158 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"MenuItemTemplateSelector", "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_158_NavigationView_MenuItemTemplateSelector;
                    xamlMember.Setter = set_158_NavigationView_MenuItemTemplateSelector;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemsSource":
                    XamlUserType localType159 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"MenuItemsSource", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_159_NavigationView_MenuItemsSource;
                    xamlMember.Setter = set_159_NavigationView_MenuItemsSource;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.OverflowLabelMode":
                    XamlUserType localType160 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"OverflowLabelMode", "Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_160_NavigationView_OverflowLabelMode;
                    xamlMember.Setter = set_160_NavigationView_OverflowLabelMode;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneCustomContent":
                    XamlUserType localType161 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"PaneCustomContent", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_161_NavigationView_PaneCustomContent;
                    xamlMember.Setter = set_161_NavigationView_PaneCustomContent;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneTitle":
                    XamlUserType localType162 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"PaneTitle", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_162_NavigationView_PaneTitle;
                    xamlMember.Setter = set_162_NavigationView_PaneTitle;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneToggleButtonStyle":
                    XamlUserType localType163 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"PaneToggleButtonStyle", "Microsoft.UI.Xaml.Style");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_163_NavigationView_PaneToggleButtonStyle;
                    xamlMember.Setter = set_163_NavigationView_PaneToggleButtonStyle;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.SelectedItem":
                    XamlUserType localType164 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"SelectedItem", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_164_NavigationView_SelectedItem;
                    xamlMember.Setter = set_164_NavigationView_SelectedItem;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.SelectionFollowsFocus":
                    XamlUserType localType165 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"SelectionFollowsFocus", "Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_165_NavigationView_SelectionFollowsFocus;
                    xamlMember.Setter = set_165_NavigationView_SelectionFollowsFocus;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.SettingsItem":
                    XamlUserType localType166 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"SettingsItem", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_166_NavigationView_SettingsItem;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.ShoulderNavigationEnabled":
                    XamlUserType localType167 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"ShoulderNavigationEnabled", "Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_167_NavigationView_ShoulderNavigationEnabled;
                    xamlMember.Setter = set_167_NavigationView_ShoulderNavigationEnabled;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.TemplateSettings":
                    XamlUserType localType168 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new XamlMember(this,"TemplateSettings", "Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_168_NavigationView_TemplateSettings;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItemBase.IsSelected":
                    XamlUserType localType169 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase");
                    xamlMember = new XamlMember(this,"IsSelected", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_169_NavigationViewItemBase_IsSelected;
                    xamlMember.Setter = set_169_NavigationViewItemBase_IsSelected;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.Icon":
                    XamlUserType localType170 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new XamlMember(this,"Icon", "Microsoft.UI.Xaml.Controls.IconElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_170_NavigationViewItem_Icon;
                    xamlMember.Setter = set_170_NavigationViewItem_Icon;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.CompactPaneLength":
                    XamlUserType localType171 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new XamlMember(this,"CompactPaneLength", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_171_NavigationViewItem_CompactPaneLength;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.HasUnrealizedChildren":
                    XamlUserType localType172 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new XamlMember(this,"HasUnrealizedChildren", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_172_NavigationViewItem_HasUnrealizedChildren;
                    xamlMember.Setter = set_172_NavigationViewItem_HasUnrealizedChildren;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.InfoBadge":
                    XamlUserType localType173 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new XamlMember(this,"InfoBadge", "Microsoft.UI.Xaml.Controls.InfoBadge");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_173_NavigationViewItem_InfoBadge;
                    xamlMember.Setter = set_173_NavigationViewItem_InfoBadge;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.IsChildSelected":
                    XamlUserType localType174 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new XamlMember(this,"IsChildSelected", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_174_NavigationViewItem_IsChildSelected;
                    xamlMember.Setter = set_174_NavigationViewItem_IsChildSelected;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.IsExpanded":
                    XamlUserType localType175 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new XamlMember(this,"IsExpanded", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_175_NavigationViewItem_IsExpanded;
                    xamlMember.Setter = set_175_NavigationViewItem_IsExpanded;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.MenuItems":
                    XamlUserType localType176 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new XamlMember(this,"MenuItems", "System.Collections.Generic.IList`1<Object>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_176_NavigationViewItem_MenuItems;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.MenuItemsSource":
                    XamlUserType localType177 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new XamlMember(this,"MenuItemsSource", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_177_NavigationViewItem_MenuItemsSource;
                    xamlMember.Setter = set_177_NavigationViewItem_MenuItemsSource;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.SelectsOnInvoked":
                    XamlUserType localType178 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new XamlMember(this,"SelectsOnInvoked", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_178_NavigationViewItem_SelectsOnInvoked;
                    xamlMember.Setter = set_178_NavigationViewItem_SelectsOnInvoked;
                break;
                case "AIVideoStudio.App.Pages.ShellPage.ViewModel":
                    XamlUserType localType179 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.ShellPage");
                    xamlMember = new XamlMember(this,"ViewModel", "AIVideoStudio.App.ViewModels.MainViewModel");
                    xamlMember.Getter = get_179_ShellPage_ViewModel;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem.GroupName":
                    XamlUserType localType180 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem");
                    xamlMember = new XamlMember(this,"GroupName", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_180_RadioMenuFlyoutItem_GroupName;
                    xamlMember.Setter = set_180_RadioMenuFlyoutItem_GroupName;
                break;
                case "Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem.IsChecked":
                    XamlUserType localType181 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem");
                    xamlMember = new XamlMember(this,"IsChecked", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_181_RadioMenuFlyoutItem_IsChecked;
                    xamlMember.Setter = set_181_RadioMenuFlyoutItem_IsChecked;
                break;
                case "Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem.AreCheckStatesEnabled":
                    XamlUserType localType182 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem");
                    xamlMember = new XamlMember(this,"AreCheckStatesEnabled", "Boolean");
                    xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.Controls.MenuFlyoutSubItem");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.SetIsAttachable();
                    xamlMember.Getter = get_182_RadioMenuFlyoutItem_AreCheckStatesEnabled;
                    xamlMember.Setter = set_182_RadioMenuFlyoutItem_AreCheckStatesEnabled;
                break;
                case "AIVideoStudio.App.Pages.StudioPage.TaskChips":
                    XamlUserType localType183 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StudioPage");
                    xamlMember = new XamlMember(this,"TaskChips", "System.Collections.ObjectModel.ObservableCollection`1<AIVideoStudio.App.Pages.StudioTaskChip>");
                    xamlMember.Getter = get_183_StudioPage_TaskChips;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StudioTaskChip.JobId":
                    XamlUserType localType184 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StudioTaskChip");
                    xamlMember = new XamlMember(this,"JobId", "String");
                    xamlMember.Getter = get_184_StudioTaskChip_JobId;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StudioTaskChip.Title":
                    XamlUserType localType185 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StudioTaskChip");
                    xamlMember = new XamlMember(this,"Title", "String");
                    xamlMember.Getter = get_185_StudioTaskChip_Title;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StudioTaskChip.Meta":
                    XamlUserType localType186 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StudioTaskChip");
                    xamlMember = new XamlMember(this,"Meta", "String");
                    xamlMember.Getter = get_186_StudioTaskChip_Meta;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StudioTaskChip.StatusText":
                    XamlUserType localType187 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StudioTaskChip");
                    xamlMember = new XamlMember(this,"StatusText", "String");
                    xamlMember.Getter = get_187_StudioTaskChip_StatusText;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StudioTaskChip.StatusBrush":
                    XamlUserType localType188 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StudioTaskChip");
                    xamlMember = new XamlMember(this,"StatusBrush", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                    xamlMember.Getter = get_188_StudioTaskChip_StatusBrush;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StudioTaskChip.IsSelected":
                    XamlUserType localType189 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StudioTaskChip");
                    xamlMember = new XamlMember(this,"IsSelected", "Boolean");
                    xamlMember.Getter = get_189_StudioTaskChip_IsSelected;
                    xamlMember.Setter = set_189_StudioTaskChip_IsSelected;
                break;
                case "AIVideoStudio.App.Pages.StudioTaskChip.ChipBackground":
                    XamlUserType localType190 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StudioTaskChip");
                    xamlMember = new XamlMember(this,"ChipBackground", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                    xamlMember.Getter = get_190_StudioTaskChip_ChipBackground;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StudioTaskChip.ChipBorderBrush":
                    XamlUserType localType191 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StudioTaskChip");
                    xamlMember = new XamlMember(this,"ChipBorderBrush", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                    xamlMember.Getter = get_191_StudioTaskChip_ChipBorderBrush;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StudioPage.ViewModel":
                    XamlUserType localType192 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StudioPage");
                    xamlMember = new XamlMember(this,"ViewModel", "AIVideoStudio.App.ViewModels.ComposerViewModel");
                    xamlMember.Getter = get_192_StudioPage_ViewModel;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StudioPage.Materials":
                    XamlUserType localType193 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StudioPage");
                    xamlMember = new XamlMember(this,"Materials", "System.Collections.ObjectModel.ObservableCollection`1<AIVideoStudio.App.ViewModels.StudioMaterialTile>");
                    xamlMember.Getter = get_193_StudioPage_Materials;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.ViewModels.StudioMaterialTile.Slot":
                    XamlUserType localType194 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioMaterialTile");
                    xamlMember = new XamlMember(this,"Slot", "AIVideoStudio.App.ViewModels.ExtraImageSlot");
                    xamlMember.Getter = get_194_StudioMaterialTile_Slot;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.ViewModels.StudioMaterialTile.Label":
                    XamlUserType localType195 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioMaterialTile");
                    xamlMember = new XamlMember(this,"Label", "String");
                    xamlMember.Getter = get_195_StudioMaterialTile_Label;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.ViewModels.StudioMaterialTile.ImageIndex":
                    XamlUserType localType196 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioMaterialTile");
                    xamlMember = new XamlMember(this,"ImageIndex", "Int32");
                    xamlMember.Getter = get_196_StudioMaterialTile_ImageIndex;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.ViewModels.StudioMaterialTile.HasImage":
                    XamlUserType localType197 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioMaterialTile");
                    xamlMember = new XamlMember(this,"HasImage", "Boolean");
                    xamlMember.Getter = get_197_StudioMaterialTile_HasImage;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.ViewModels.StudioMaterialTile.IsAdd":
                    XamlUserType localType198 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioMaterialTile");
                    xamlMember = new XamlMember(this,"IsAdd", "Boolean");
                    xamlMember.Getter = get_198_StudioMaterialTile_IsAdd;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.ViewModels.StudioMaterialTile.Path":
                    XamlUserType localType199 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioMaterialTile");
                    xamlMember = new XamlMember(this,"Path", "String");
                    xamlMember.Getter = get_199_StudioMaterialTile_Path;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.ViewModels.StudioMaterialTile.IsActive":
                    XamlUserType localType200 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioMaterialTile");
                    xamlMember = new XamlMember(this,"IsActive", "Boolean");
                    xamlMember.Getter = get_200_StudioMaterialTile_IsActive;
                    xamlMember.Setter = set_200_StudioMaterialTile_IsActive;
                break;
                case "AIVideoStudio.App.Pages.StudioPage.Styles":
                    XamlUserType localType201 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StudioPage");
                    xamlMember = new XamlMember(this,"Styles", "System.Collections.ObjectModel.ObservableCollection`1<AIVideoStudio.App.ViewModels.StudioStyleTile>");
                    xamlMember.Getter = get_201_StudioPage_Styles;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.Style":
                    XamlUserType localType202 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"Style", "AIVideoStudio.Core.Services.StyleLibraryStyle");
                    xamlMember.Getter = get_202_StudioStyleTile_Style;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.Public":
                    XamlUserType localType203 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"Public", "AIVideoStudio.Core.Services.PublicStyle");
                    xamlMember.Getter = get_203_StudioStyleTile_Public;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.Name":
                    XamlUserType localType204 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"Name", "String");
                    xamlMember.Getter = get_204_StudioStyleTile_Name;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.SortTimestamp":
                    XamlUserType localType205 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"SortTimestamp", "Int64");
                    xamlMember.Getter = get_205_StudioStyleTile_SortTimestamp;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.Summary":
                    XamlUserType localType206 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"Summary", "String");
                    xamlMember.Getter = get_206_StudioStyleTile_Summary;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.ThumbnailLoading":
                    XamlUserType localType207 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"ThumbnailLoading", "Boolean");
                    xamlMember.Getter = get_207_StudioStyleTile_ThumbnailLoading;
                    xamlMember.Setter = set_207_StudioStyleTile_ThumbnailLoading;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.ReferenceStyleId":
                    XamlUserType localType208 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"ReferenceStyleId", "String");
                    xamlMember.Getter = get_208_StudioStyleTile_ReferenceStyleId;
                    xamlMember.Setter = set_208_StudioStyleTile_ReferenceStyleId;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.Reference":
                    XamlUserType localType209 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"Reference", "AIVideoStudio.Core.Models.PhotoStyleReference");
                    xamlMember.Getter = get_209_StudioStyleTile_Reference;
                    xamlMember.Setter = set_209_StudioStyleTile_Reference;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.MakeupPath":
                    XamlUserType localType210 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"MakeupPath", "String");
                    xamlMember.Getter = get_210_StudioStyleTile_MakeupPath;
                    xamlMember.Setter = set_210_StudioStyleTile_MakeupPath;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.MakeupDescription":
                    XamlUserType localType211 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"MakeupDescription", "String");
                    xamlMember.Getter = get_211_StudioStyleTile_MakeupDescription;
                    xamlMember.Setter = set_211_StudioStyleTile_MakeupDescription;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.ReferencePath":
                    XamlUserType localType212 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"ReferencePath", "String");
                    xamlMember.Getter = get_212_StudioStyleTile_ReferencePath;
                    xamlMember.Setter = set_212_StudioStyleTile_ReferencePath;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.OriginalReferencePath":
                    XamlUserType localType213 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"OriginalReferencePath", "String");
                    xamlMember.Getter = get_213_StudioStyleTile_OriginalReferencePath;
                    xamlMember.Setter = set_213_StudioStyleTile_OriginalReferencePath;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.HalfBodyHeroCrop":
                    XamlUserType localType214 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"HalfBodyHeroCrop", "Boolean");
                    xamlMember.Getter = get_214_StudioStyleTile_HalfBodyHeroCrop;
                    xamlMember.Setter = set_214_StudioStyleTile_HalfBodyHeroCrop;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.BackgroundPath":
                    XamlUserType localType215 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"BackgroundPath", "String");
                    xamlMember.Getter = get_215_StudioStyleTile_BackgroundPath;
                    xamlMember.Setter = set_215_StudioStyleTile_BackgroundPath;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.BackgroundPaths":
                    XamlUserType localType216 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"BackgroundPaths", "System.Collections.Generic.IReadOnlyList`1<String>");
                    xamlMember.Getter = get_216_StudioStyleTile_BackgroundPaths;
                    xamlMember.Setter = set_216_StudioStyleTile_BackgroundPaths;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.FullBodyReferencePath":
                    XamlUserType localType217 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"FullBodyReferencePath", "String");
                    xamlMember.Getter = get_217_StudioStyleTile_FullBodyReferencePath;
                    xamlMember.Setter = set_217_StudioStyleTile_FullBodyReferencePath;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.BodyReferencePath":
                    XamlUserType localType218 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"BodyReferencePath", "String");
                    xamlMember.Getter = get_218_StudioStyleTile_BodyReferencePath;
                    xamlMember.Setter = set_218_StudioStyleTile_BodyReferencePath;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.BodyMetrics":
                    XamlUserType localType219 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"BodyMetrics", "AIVideoStudio.Core.Models.ShootBodyMetrics");
                    xamlMember.Getter = get_219_StudioStyleTile_BodyMetrics;
                    xamlMember.Setter = set_219_StudioStyleTile_BodyMetrics;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.CaptureEvidencePath":
                    XamlUserType localType220 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"CaptureEvidencePath", "String");
                    xamlMember.Getter = get_220_StudioStyleTile_CaptureEvidencePath;
                    xamlMember.Setter = set_220_StudioStyleTile_CaptureEvidencePath;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.ActionEvidencePaths":
                    XamlUserType localType221 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"ActionEvidencePaths", "System.Collections.Generic.IReadOnlyList`1<String>");
                    xamlMember.Getter = get_221_StudioStyleTile_ActionEvidencePaths;
                    xamlMember.Setter = set_221_StudioStyleTile_ActionEvidencePaths;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.BackgroundLabel":
                    XamlUserType localType222 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"BackgroundLabel", "String");
                    xamlMember.Getter = get_222_StudioStyleTile_BackgroundLabel;
                    xamlMember.Setter = set_222_StudioStyleTile_BackgroundLabel;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.SuggestedCapture":
                    XamlUserType localType223 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"SuggestedCapture", "System.Nullable`1<AIVideoStudio.Core.Services.CaptureLook>");
                    xamlMember.Getter = get_223_StudioStyleTile_SuggestedCapture;
                    xamlMember.Setter = set_223_StudioStyleTile_SuggestedCapture;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.SuggestedHeadless":
                    XamlUserType localType224 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"SuggestedHeadless", "Boolean");
                    xamlMember.Getter = get_224_StudioStyleTile_SuggestedHeadless;
                    xamlMember.Setter = set_224_StudioStyleTile_SuggestedHeadless;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.PreviewPath":
                    XamlUserType localType225 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"PreviewPath", "String");
                    xamlMember.Getter = get_225_StudioStyleTile_PreviewPath;
                    xamlMember.Setter = set_225_StudioStyleTile_PreviewPath;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.BackgroundPromptShown":
                    XamlUserType localType226 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"BackgroundPromptShown", "Boolean");
                    xamlMember.Getter = get_226_StudioStyleTile_BackgroundPromptShown;
                    xamlMember.Setter = set_226_StudioStyleTile_BackgroundPromptShown;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.HasReference":
                    XamlUserType localType227 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"HasReference", "Boolean");
                    xamlMember.Getter = get_227_StudioStyleTile_HasReference;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.ThumbnailPath":
                    XamlUserType localType228 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"ThumbnailPath", "String");
                    xamlMember.Getter = get_228_StudioStyleTile_ThumbnailPath;
                    xamlMember.Setter = set_228_StudioStyleTile_ThumbnailPath;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.IsSelected":
                    XamlUserType localType229 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"IsSelected", "Boolean");
                    xamlMember.Getter = get_229_StudioStyleTile_IsSelected;
                    xamlMember.Setter = set_229_StudioStyleTile_IsSelected;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.IsBusy":
                    XamlUserType localType230 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"IsBusy", "Boolean");
                    xamlMember.Getter = get_230_StudioStyleTile_IsBusy;
                    xamlMember.Setter = set_230_StudioStyleTile_IsBusy;
                break;
                case "AIVideoStudio.App.ViewModels.StudioStyleTile.NeedsBackgroundPrompt":
                    XamlUserType localType231 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.ViewModels.StudioStyleTile");
                    xamlMember = new XamlMember(this,"NeedsBackgroundPrompt", "Boolean");
                    xamlMember.Getter = get_231_StudioStyleTile_NeedsBackgroundPrompt;
                    xamlMember.Setter = set_231_StudioStyleTile_NeedsBackgroundPrompt;
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryPage.Cards":
                    XamlUserType localType232 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryPage");
                    xamlMember = new XamlMember(this,"Cards", "System.Collections.ObjectModel.ObservableCollection`1<AIVideoStudio.App.Pages.StyleLibraryCard>");
                    xamlMember.Getter = get_232_StyleLibraryPage_Cards;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryCard.Style":
                    XamlUserType localType233 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryCard");
                    xamlMember = new XamlMember(this,"Style", "AIVideoStudio.Core.Services.StyleLibraryStyle");
                    xamlMember.Getter = get_233_StyleLibraryCard_Style;
                    xamlMember.Setter = set_233_StyleLibraryCard_Style;
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryCard.Item":
                    XamlUserType localType234 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryCard");
                    xamlMember = new XamlMember(this,"Item", "AIVideoStudio.Core.Services.StyleLibraryItem");
                    xamlMember.Getter = get_234_StyleLibraryCard_Item;
                    xamlMember.Setter = set_234_StyleLibraryCard_Item;
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryCard.Board":
                    XamlUserType localType235 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryCard");
                    xamlMember = new XamlMember(this,"Board", "AIVideoStudio.Core.Services.StyleLibraryBoard");
                    xamlMember.Getter = get_235_StyleLibraryCard_Board;
                    xamlMember.Setter = set_235_StyleLibraryCard_Board;
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryCard.Public":
                    XamlUserType localType236 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryCard");
                    xamlMember = new XamlMember(this,"Public", "AIVideoStudio.Core.Services.PublicStyle");
                    xamlMember.Getter = get_236_StyleLibraryCard_Public;
                    xamlMember.Setter = set_236_StyleLibraryCard_Public;
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryCard.PublicItemOwner":
                    XamlUserType localType237 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryCard");
                    xamlMember = new XamlMember(this,"PublicItemOwner", "AIVideoStudio.Core.Services.PublicStyle");
                    xamlMember.Getter = get_237_StyleLibraryCard_PublicItemOwner;
                    xamlMember.Setter = set_237_StyleLibraryCard_PublicItemOwner;
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryCard.Published":
                    XamlUserType localType238 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryCard");
                    xamlMember = new XamlMember(this,"Published", "Boolean");
                    xamlMember.Getter = get_238_StyleLibraryCard_Published;
                    xamlMember.Setter = set_238_StyleLibraryCard_Published;
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryCard.Name":
                    XamlUserType localType239 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryCard");
                    xamlMember = new XamlMember(this,"Name", "String");
                    xamlMember.Getter = get_239_StyleLibraryCard_Name;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryCard.BatchStatus":
                    XamlUserType localType240 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryCard");
                    xamlMember = new XamlMember(this,"BatchStatus", "String");
                    xamlMember.Getter = get_240_StyleLibraryCard_BatchStatus;
                    xamlMember.Setter = set_240_StyleLibraryCard_BatchStatus;
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryCard.Subtitle":
                    XamlUserType localType241 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryCard");
                    xamlMember = new XamlMember(this,"Subtitle", "String");
                    xamlMember.Getter = get_241_StyleLibraryCard_Subtitle;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryCard.ActionLabel":
                    XamlUserType localType242 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryCard");
                    xamlMember = new XamlMember(this,"ActionLabel", "String");
                    xamlMember.Getter = get_242_StyleLibraryCard_ActionLabel;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryCard.StyleActionVisibility":
                    XamlUserType localType243 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryCard");
                    xamlMember = new XamlMember(this,"StyleActionVisibility", "Microsoft.UI.Xaml.Visibility");
                    xamlMember.Getter = get_243_StyleLibraryCard_StyleActionVisibility;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryCard.BoardActionVisibility":
                    XamlUserType localType244 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryCard");
                    xamlMember = new XamlMember(this,"BoardActionVisibility", "Microsoft.UI.Xaml.Visibility");
                    xamlMember.Getter = get_244_StyleLibraryCard_BoardActionVisibility;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryCard.ItemActionVisibility":
                    XamlUserType localType245 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryCard");
                    xamlMember = new XamlMember(this,"ItemActionVisibility", "Microsoft.UI.Xaml.Visibility");
                    xamlMember.Getter = get_245_StyleLibraryCard_ItemActionVisibility;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryCard.StyleActionLabel":
                    XamlUserType localType246 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryCard");
                    xamlMember = new XamlMember(this,"StyleActionLabel", "String");
                    xamlMember.Getter = get_246_StyleLibraryCard_StyleActionLabel;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryCard.SecondVisibility":
                    XamlUserType localType247 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryCard");
                    xamlMember = new XamlMember(this,"SecondVisibility", "Microsoft.UI.Xaml.Visibility");
                    xamlMember.Getter = get_247_StyleLibraryCard_SecondVisibility;
                    xamlMember.SetIsReadOnly();
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryCard.FirstImage":
                    XamlUserType localType248 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryCard");
                    xamlMember = new XamlMember(this,"FirstImage", "Microsoft.UI.Xaml.Media.ImageSource");
                    xamlMember.Getter = get_248_StyleLibraryCard_FirstImage;
                    xamlMember.Setter = set_248_StyleLibraryCard_FirstImage;
                break;
                case "AIVideoStudio.App.Pages.StyleLibraryCard.SecondImage":
                    XamlUserType localType249 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.StyleLibraryCard");
                    xamlMember = new XamlMember(this,"SecondImage", "Microsoft.UI.Xaml.Media.ImageSource");
                    xamlMember.Getter = get_249_StyleLibraryCard_SecondImage;
                    xamlMember.Setter = set_249_StyleLibraryCard_SecondImage;
                break;
                case "AIVideoStudio.App.Pages.SubaccountsPage.IsSessionValid":
                    XamlUserType localType250 = (XamlUserType)GetXamlTypeByName("AIVideoStudio.App.Pages.SubaccountsPage");
                    xamlMember = new XamlMember(this,"IsSessionValid", "Boolean");
                    xamlMember.Getter = get_250_SubaccountsPage_IsSessionValid;
                    xamlMember.SetIsReadOnly();
                break;
                case "Windows.UI.Color.A":
                    XamlUserType localType251 = (XamlUserType)GetXamlTypeByName("Windows.UI.Color");
                    xamlMember = new XamlMember(this,"A", "Byte");
                    xamlMember.Getter = get_251_Color_A;
                    xamlMember.Setter = set_251_Color_A;
                break;
                case "Windows.UI.Color.R":
                    XamlUserType localType252 = (XamlUserType)GetXamlTypeByName("Windows.UI.Color");
                    xamlMember = new XamlMember(this,"R", "Byte");
                    xamlMember.Getter = get_252_Color_R;
                    xamlMember.Setter = set_252_Color_R;
                break;
                case "Windows.UI.Color.G":
                    XamlUserType localType253 = (XamlUserType)GetXamlTypeByName("Windows.UI.Color");
                    xamlMember = new XamlMember(this,"G", "Byte");
                    xamlMember.Getter = get_253_Color_G;
                    xamlMember.Setter = set_253_Color_G;
                break;
                case "Windows.UI.Color.B":
                    XamlUserType localType254 = (XamlUserType)GetXamlTypeByName("Windows.UI.Color");
                    xamlMember = new XamlMember(this,"B", "Byte");
                    xamlMember.Getter = get_254_Color_B;
                    xamlMember.Setter = set_254_Color_B;
                break;
                case "Microsoft.UI.Xaml.CornerRadius.TopLeft":
                    XamlUserType localType255 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.CornerRadius");
                    xamlMember = new XamlMember(this,"TopLeft", "Double");
                    xamlMember.Getter = get_255_CornerRadius_TopLeft;
                    xamlMember.Setter = set_255_CornerRadius_TopLeft;
                break;
                case "Microsoft.UI.Xaml.CornerRadius.TopRight":
                    XamlUserType localType256 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.CornerRadius");
                    xamlMember = new XamlMember(this,"TopRight", "Double");
                    xamlMember.Getter = get_256_CornerRadius_TopRight;
                    xamlMember.Setter = set_256_CornerRadius_TopRight;
                break;
                case "Microsoft.UI.Xaml.CornerRadius.BottomRight":
                    XamlUserType localType257 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.CornerRadius");
                    xamlMember = new XamlMember(this,"BottomRight", "Double");
                    xamlMember.Getter = get_257_CornerRadius_BottomRight;
                    xamlMember.Setter = set_257_CornerRadius_BottomRight;
                break;
                case "Microsoft.UI.Xaml.CornerRadius.BottomLeft":
                    XamlUserType localType258 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.CornerRadius");
                    xamlMember = new XamlMember(this,"BottomLeft", "Double");
                    xamlMember.Getter = get_258_CornerRadius_BottomLeft;
                    xamlMember.Setter = set_258_CornerRadius_BottomLeft;
                break;
                case "Microsoft.UI.Xaml.Media.RadialGradientBrush.GradientStops":
                    XamlUserType localType259 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.RadialGradientBrush");
                    xamlMember = new XamlMember(this,"GradientStops", "Windows.Foundation.Collections.IObservableVector`1<Microsoft.UI.Xaml.Media.GradientStop>");
                    xamlMember.Getter = get_259_RadialGradientBrush_GradientStops;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Media.RadialGradientBrush.RadiusX":
                    XamlUserType localType260 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.RadialGradientBrush");
                    xamlMember = new XamlMember(this,"RadiusX", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_260_RadialGradientBrush_RadiusX;
                    xamlMember.Setter = set_260_RadialGradientBrush_RadiusX;
                break;
                case "Microsoft.UI.Xaml.Media.RadialGradientBrush.RadiusY":
                    XamlUserType localType261 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.RadialGradientBrush");
                    xamlMember = new XamlMember(this,"RadiusY", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_261_RadialGradientBrush_RadiusY;
                    xamlMember.Setter = set_261_RadialGradientBrush_RadiusY;
                break;
                case "Microsoft.UI.Xaml.Media.RadialGradientBrush.Center":
                    XamlUserType localType262 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.RadialGradientBrush");
                    xamlMember = new XamlMember(this,"Center", "Windows.Foundation.Point");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_262_RadialGradientBrush_Center;
                    xamlMember.Setter = set_262_RadialGradientBrush_Center;
                break;
                case "Microsoft.UI.Xaml.Media.RadialGradientBrush.GradientOrigin":
                    XamlUserType localType263 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.RadialGradientBrush");
                    xamlMember = new XamlMember(this,"GradientOrigin", "Windows.Foundation.Point");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_263_RadialGradientBrush_GradientOrigin;
                    xamlMember.Setter = set_263_RadialGradientBrush_GradientOrigin;
                break;
                case "Microsoft.UI.Xaml.Media.RadialGradientBrush.InterpolationSpace":
                    XamlUserType localType264 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.RadialGradientBrush");
                    xamlMember = new XamlMember(this,"InterpolationSpace", "Microsoft.UI.Composition.CompositionColorSpace");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_264_RadialGradientBrush_InterpolationSpace;
                    xamlMember.Setter = set_264_RadialGradientBrush_InterpolationSpace;
                break;
                case "Microsoft.UI.Xaml.Media.RadialGradientBrush.MappingMode":
                    XamlUserType localType265 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.RadialGradientBrush");
                    xamlMember = new XamlMember(this,"MappingMode", "Microsoft.UI.Xaml.Media.BrushMappingMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_265_RadialGradientBrush_MappingMode;
                    xamlMember.Setter = set_265_RadialGradientBrush_MappingMode;
                break;
                case "Microsoft.UI.Xaml.Media.RadialGradientBrush.SpreadMethod":
                    XamlUserType localType266 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.RadialGradientBrush");
                    xamlMember = new XamlMember(this,"SpreadMethod", "Microsoft.UI.Xaml.Media.GradientSpreadMethod");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_266_RadialGradientBrush_SpreadMethod;
                    xamlMember.Setter = set_266_RadialGradientBrush_SpreadMethod;
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Children":
                    XamlUserType localType267 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new XamlMember(this,"Children", "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>");
                    xamlMember.Getter = get_267_TreeViewNode_Children;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Content":
                    XamlUserType localType268 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new XamlMember(this,"Content", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_268_TreeViewNode_Content;
                    xamlMember.Setter = set_268_TreeViewNode_Content;
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Depth":
                    XamlUserType localType269 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new XamlMember(this,"Depth", "Int32");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_269_TreeViewNode_Depth;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasChildren":
                    XamlUserType localType270 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new XamlMember(this,"HasChildren", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_270_TreeViewNode_HasChildren;
                    xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasUnrealizedChildren":
                    XamlUserType localType271 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new XamlMember(this,"HasUnrealizedChildren", "Boolean");
                    xamlMember.Getter = get_271_TreeViewNode_HasUnrealizedChildren;
                    xamlMember.Setter = set_271_TreeViewNode_HasUnrealizedChildren;
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.IsExpanded":
                    XamlUserType localType272 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new XamlMember(this,"IsExpanded", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_272_TreeViewNode_IsExpanded;
                    xamlMember.Setter = set_272_TreeViewNode_IsExpanded;
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Parent":
                    XamlUserType localType273 = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new XamlMember(this,"Parent", "Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember.Getter = get_273_TreeViewNode_Parent;
                    xamlMember.SetIsReadOnly();
                break;
                }
            return xamlMember;
        }
    }
}
