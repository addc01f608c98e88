#pragma warning disable 1591

namespace AIVideoStudio.App.AIVideoStudio_App_XamlTypeInfo
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Runtime.CompilerServices;
    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Data;
    using global::Microsoft.UI.Xaml.Interop;
    using global::Microsoft.UI.Xaml.Markup;
    using global::Microsoft.UI.Xaml.Media;
    using global::Microsoft.UI.Xaml.Navigation;
    using global::System.CodeDom.Compiler;

    internal partial class XamlTypeInfoProvider
    {
        private List<IXamlMetadataProvider> OtherProviders
        {
            get
            {
                if (_otherProviders == null)
                {
                    List<IXamlMetadataProvider> otherProviders = new List<IXamlMetadataProvider>();
                    IXamlMetadataProvider xamlControlsXamlMetaDataProvider = new global::Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider();
                    otherProviders.Add(xamlControlsXamlMetaDataProvider);
                    _otherProviders = otherProviders;
                }

                return _otherProviders;
            }
        }


        private IXamlType CheckOtherMetadataProvidersForName(string typeName)
        {
            IXamlType returnValue = null;
            IXamlType backupReturnValue = null;
            foreach (IXamlMetadataProvider xmp in OtherProviders)
            {
                returnValue = xmp.GetXamlType(typeName);
                if (returnValue != null)
                {
                    if (returnValue.IsConstructible)
                    {
                        return returnValue;
                    }
                    else
                    {
                        // Keep the old metadata provider's XamlType in case none of them are constructible
                        backupReturnValue = returnValue;
                    }
                }
            }

            return backupReturnValue;
        }

        private IXamlType CheckOtherMetadataProvidersForType(Type type)
        {
            IXamlType returnValue = null;
            IXamlType backupReturnValue = null;
            foreach (IXamlMetadataProvider xmp in OtherProviders)
            {
                returnValue = xmp.GetXamlType(type);
                if (returnValue != null)
                {
                    if (returnValue.IsConstructible)
                    {
                        return returnValue;
                    }
                    else
                    {
                        // Keep the old metadata provider's XamlType in case none of them are constructible
                        backupReturnValue = returnValue;
                    }
                }
            }

            return backupReturnValue;
        }
#region Property Getters and Setters For Known Types
        private global::System.Object get_0_XamlControlsResources_UseCompactResources(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance).UseCompactResources;
        }

        private void set_0_XamlControlsResources_UseCompactResources(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance).UseCompactResources = (global::System.Boolean)Value;
        }
        private global::System.Object get_1_HelpTip_Title(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Controls.HelpTip)instance).Title;
        }

        private void set_1_HelpTip_Title(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Controls.HelpTip)instance).Title = (global::System.String)Value;
        }
        private global::System.Object get_2_HelpTip_Body(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Controls.HelpTip)instance).Body;
        }

        private void set_2_HelpTip_Body(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Controls.HelpTip)instance).Body = (global::System.String)Value;
        }
        private global::System.Object get_3_HelpTip_ImagePath(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Controls.HelpTip)instance).ImagePath;
        }

        private void set_3_HelpTip_ImagePath(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Controls.HelpTip)instance).ImagePath = (global::System.String)Value;
        }
        private global::System.Object get_4_HelpTip_VideoPath(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Controls.HelpTip)instance).VideoPath;
        }

        private void set_4_HelpTip_VideoPath(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Controls.HelpTip)instance).VideoPath = (global::System.String)Value;
        }
        private global::System.Object get_5_HelpTip_Donts(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Controls.HelpTip)instance).Donts;
        }

        private void set_5_HelpTip_Donts(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Controls.HelpTip)instance).Donts = (global::System.String)Value;
        }
        private global::System.Object get_6_AsyncImage_MaxEdge(global::System.Object instance)
        {
            return global::AIVideoStudio.App.Platform.AsyncImage.GetMaxEdge(
            (global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_6_AsyncImage_MaxEdge(global::System.Object instance, global::System.Object Value)
        {
            global::AIVideoStudio.App.Platform.AsyncImage.SetMaxEdge(
            (global::Microsoft.UI.Xaml.DependencyObject)instance, (global::System.Int32)Value );
        }
        private global::System.Object get_7_AsyncImage_Path(global::System.Object instance)
        {
            return global::AIVideoStudio.App.Platform.AsyncImage.GetPath(
            (global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_7_AsyncImage_Path(global::System.Object instance, global::System.Object Value)
        {
            global::AIVideoStudio.App.Platform.AsyncImage.SetPath(
            (global::Microsoft.UI.Xaml.DependencyObject)instance, (global::System.String)Value );
        }
        private global::System.Object get_8_AsyncImage_ReleaseOffscreen(global::System.Object instance)
        {
            return global::AIVideoStudio.App.Platform.AsyncImage.GetReleaseOffscreen(
            (global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_8_AsyncImage_ReleaseOffscreen(global::System.Object instance, global::System.Object Value)
        {
            global::AIVideoStudio.App.Platform.AsyncImage.SetReleaseOffscreen(
            (global::Microsoft.UI.Xaml.DependencyObject)instance, (global::System.Boolean)Value );
        }
        private global::System.Object get_9_ProgressRing_IsActive(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive;
        }

        private void set_9_ProgressRing_IsActive(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive = (global::System.Boolean)Value;
        }
        private global::System.Object get_10_ProgressRing_IsIndeterminate(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate;
        }

        private void set_10_ProgressRing_IsIndeterminate(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate = (global::System.Boolean)Value;
        }
        private global::System.Object get_11_ProgressRing_Maximum(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum;
        }

        private void set_11_ProgressRing_Maximum(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum = (global::System.Double)Value;
        }
        private global::System.Object get_12_ProgressRing_Minimum(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum;
        }

        private void set_12_ProgressRing_Minimum(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum = (global::System.Double)Value;
        }
        private global::System.Object get_13_ProgressRing_TemplateSettings(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).TemplateSettings;
        }
        private global::System.Object get_14_ProgressRing_Value(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value;
        }

        private void set_14_ProgressRing_Value(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value = (global::System.Double)Value;
        }
        private global::System.Object get_15_LongVideoWorkspace_Project(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Controls.LongVideoWorkspace)instance).Project;
        }
        private global::System.Object get_16_LongVideoWorkspace_Settings(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Controls.LongVideoWorkspace)instance).Settings;
        }

        private void set_16_LongVideoWorkspace_Settings(global::System.Object instance, global::System.Object Value)
        {
            ((global::AIVideoStudio.App.Controls.LongVideoWorkspace)instance).Settings = (global::AIVideoStudio.App.ViewModels.SettingsViewModel)Value;
        }
        private global::System.Object get_17_MainWindow_ViewModel(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.MainWindow)instance).ViewModel;
        }
        private global::System.Object get_18_InfoBar_Content(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Content;
        }

        private void set_18_InfoBar_Content(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Content = (global::System.Object)Value;
        }
        private global::System.Object get_19_InfoBar_IsOpen(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsOpen;
        }

        private void set_19_InfoBar_IsOpen(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsOpen = (global::System.Boolean)Value;
        }
        private global::System.Object get_20_InfoBar_IsClosable(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsClosable;
        }

        private void set_20_InfoBar_IsClosable(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsClosable = (global::System.Boolean)Value;
        }
        private global::System.Object get_21_InfoBar_ActionButton(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ActionButton;
        }

        private void set_21_InfoBar_ActionButton(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ActionButton = (global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)Value;
        }
        private global::System.Object get_22_InfoBar_CloseButtonCommand(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommand;
        }

        private void set_22_InfoBar_CloseButtonCommand(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private global::System.Object get_23_InfoBar_CloseButtonCommandParameter(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommandParameter;
        }

        private void set_23_InfoBar_CloseButtonCommandParameter(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommandParameter = (global::System.Object)Value;
        }
        private global::System.Object get_24_InfoBar_CloseButtonStyle(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonStyle;
        }

        private void set_24_InfoBar_CloseButtonStyle(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        private global::System.Object get_25_InfoBar_ContentTemplate(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ContentTemplate;
        }

        private void set_25_InfoBar_ContentTemplate(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ContentTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private global::System.Object get_26_InfoBar_IconSource(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IconSource;
        }

        private void set_26_InfoBar_IconSource(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IconSource = (global::Microsoft.UI.Xaml.Controls.IconSource)Value;
        }
        private global::System.Object get_27_InfoBar_IsIconVisible(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsIconVisible;
        }

        private void set_27_InfoBar_IsIconVisible(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsIconVisible = (global::System.Boolean)Value;
        }
        private global::System.Object get_28_InfoBar_Message(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Message;
        }

        private void set_28_InfoBar_Message(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Message = (global::System.String)Value;
        }
        private global::System.Object get_29_InfoBar_Severity(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Severity;
        }

        private void set_29_InfoBar_Severity(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Severity = (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity)Value;
        }
        private global::System.Object get_30_InfoBar_TemplateSettings(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).TemplateSettings;
        }
        private global::System.Object get_31_InfoBar_Title(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Title;
        }

        private void set_31_InfoBar_Title(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Title = (global::System.String)Value;
        }
        private global::System.Object get_32_ProgressBar_IsIndeterminate(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).IsIndeterminate;
        }

        private void set_32_ProgressBar_IsIndeterminate(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).IsIndeterminate = (global::System.Boolean)Value;
        }
        private global::System.Object get_33_ProgressBar_ShowError(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowError;
        }

        private void set_33_ProgressBar_ShowError(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowError = (global::System.Boolean)Value;
        }
        private global::System.Object get_34_ProgressBar_ShowPaused(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowPaused;
        }

        private void set_34_ProgressBar_ShowPaused(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowPaused = (global::System.Boolean)Value;
        }
        private global::System.Object get_35_ProgressBar_TemplateSettings(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).TemplateSettings;
        }
        private global::System.Object get_36_NumberBox_Header(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Header;
        }

        private void set_36_NumberBox_Header(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Header = (global::System.Object)Value;
        }
        private global::System.Object get_37_NumberBox_Minimum(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Minimum;
        }

        private void set_37_NumberBox_Minimum(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Minimum = (global::System.Double)Value;
        }
        private global::System.Object get_38_NumberBox_Maximum(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Maximum;
        }

        private void set_38_NumberBox_Maximum(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Maximum = (global::System.Double)Value;
        }
        private global::System.Object get_39_NumberBox_SpinButtonPlacementMode(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SpinButtonPlacementMode;
        }

        private void set_39_NumberBox_SpinButtonPlacementMode(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SpinButtonPlacementMode = (global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode)Value;
        }
        private global::System.Object get_40_NumberBox_Value(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Value;
        }

        private void set_40_NumberBox_Value(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Value = (global::System.Double)Value;
        }
        private global::System.Object get_41_NumberBox_AcceptsExpression(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).AcceptsExpression;
        }

        private void set_41_NumberBox_AcceptsExpression(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).AcceptsExpression = (global::System.Boolean)Value;
        }
        private global::System.Object get_42_NumberBox_Description(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Description;
        }

        private void set_42_NumberBox_Description(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Description = (global::System.Object)Value;
        }
        private global::System.Object get_43_NumberBox_HeaderTemplate(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).HeaderTemplate;
        }

        private void set_43_NumberBox_HeaderTemplate(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private global::System.Object get_44_NumberBox_IsWrapEnabled(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).IsWrapEnabled;
        }

        private void set_44_NumberBox_IsWrapEnabled(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).IsWrapEnabled = (global::System.Boolean)Value;
        }
        private global::System.Object get_45_NumberBox_LargeChange(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).LargeChange;
        }

        private void set_45_NumberBox_LargeChange(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).LargeChange = (global::System.Double)Value;
        }
        private global::System.Object get_46_NumberBox_NumberFormatter(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).NumberFormatter;
        }

        private void set_46_NumberBox_NumberFormatter(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).NumberFormatter = (global::Windows.Globalization.NumberFormatting.INumberFormatter2)Value;
        }
        private global::System.Object get_47_NumberBox_PlaceholderText(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PlaceholderText;
        }

        private void set_47_NumberBox_PlaceholderText(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PlaceholderText = (global::System.String)Value;
        }
        private global::System.Object get_48_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PreventKeyboardDisplayOnProgrammaticFocus;
        }

        private void set_48_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PreventKeyboardDisplayOnProgrammaticFocus = (global::System.Boolean)Value;
        }
        private global::System.Object get_49_NumberBox_SelectionFlyout(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionFlyout;
        }

        private void set_49_NumberBox_SelectionFlyout(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionFlyout = (global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase)Value;
        }
        private global::System.Object get_50_NumberBox_SelectionHighlightColor(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionHighlightColor;
        }

        private void set_50_NumberBox_SelectionHighlightColor(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionHighlightColor = (global::Microsoft.UI.Xaml.Media.SolidColorBrush)Value;
        }
        private global::System.Object get_51_NumberBox_SmallChange(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SmallChange;
        }

        private void set_51_NumberBox_SmallChange(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SmallChange = (global::System.Double)Value;
        }
        private global::System.Object get_52_NumberBox_Text(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Text;
        }

        private void set_52_NumberBox_Text(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Text = (global::System.String)Value;
        }
        private global::System.Object get_53_NumberBox_TextReadingOrder(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).TextReadingOrder;
        }

        private void set_53_NumberBox_TextReadingOrder(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).TextReadingOrder = (global::Microsoft.UI.Xaml.TextReadingOrder)Value;
        }
        private global::System.Object get_54_NumberBox_ValidationMode(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).ValidationMode;
        }

        private void set_54_NumberBox_ValidationMode(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).ValidationMode = (global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode)Value;
        }
        private global::System.Object get_55_BatchPage_ViewModel(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.BatchPage)instance).ViewModel;
        }
        private global::System.Object get_56_Expander_IsExpanded(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).IsExpanded;
        }

        private void set_56_Expander_IsExpanded(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).IsExpanded = (global::System.Boolean)Value;
        }
        private global::System.Object get_57_Expander_Header(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).Header;
        }

        private void set_57_Expander_Header(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).Header = (global::System.Object)Value;
        }
        private global::System.Object get_58_Expander_ExpandDirection(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).ExpandDirection;
        }

        private void set_58_Expander_ExpandDirection(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).ExpandDirection = (global::Microsoft.UI.Xaml.Controls.ExpandDirection)Value;
        }
        private global::System.Object get_59_Expander_HeaderTemplate(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplate;
        }

        private void set_59_Expander_HeaderTemplate(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private global::System.Object get_60_Expander_HeaderTemplateSelector(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplateSelector;
        }

        private void set_60_Expander_HeaderTemplateSelector(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector)Value;
        }
        private global::System.Object get_61_Expander_TemplateSettings(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).TemplateSettings;
        }
        private global::System.Object get_62_Thickness_Left(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Left;
        }

        private void set_62_Thickness_Left(global::System.Object instance, global::System.Object Value)
        {
global::Microsoft.UI.Xaml.Thickness unboxedValue = (global::Microsoft.UI.Xaml.Thickness)instance;
            unboxedValue.Left = (global::System.Double)Value;
        }
        private global::System.Object get_63_Thickness_Top(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Top;
        }

        private void set_63_Thickness_Top(global::System.Object instance, global::System.Object Value)
        {
global::Microsoft.UI.Xaml.Thickness unboxedValue = (global::Microsoft.UI.Xaml.Thickness)instance;
            unboxedValue.Top = (global::System.Double)Value;
        }
        private global::System.Object get_64_Thickness_Right(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Right;
        }

        private void set_64_Thickness_Right(global::System.Object instance, global::System.Object Value)
        {
global::Microsoft.UI.Xaml.Thickness unboxedValue = (global::Microsoft.UI.Xaml.Thickness)instance;
            unboxedValue.Right = (global::System.Double)Value;
        }
        private global::System.Object get_65_Thickness_Bottom(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Bottom;
        }

        private void set_65_Thickness_Bottom(global::System.Object instance, global::System.Object Value)
        {
global::Microsoft.UI.Xaml.Thickness unboxedValue = (global::Microsoft.UI.Xaml.Thickness)instance;
            unboxedValue.Bottom = (global::System.Double)Value;
        }
        private global::System.Object get_66_ComposerPage_LiveVideo(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.ComposerPage)instance).LiveVideo;
        }
        private global::System.Object get_67_ComposerPage_ProductVideo(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.ComposerPage)instance).ProductVideo;
        }
        private global::System.Object get_68_ComposerPage_ShootingSettings(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.ComposerPage)instance).ShootingSettings;
        }
        private global::System.Object get_69_ComposerPage_ViewModel(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.ComposerPage)instance).ViewModel;
        }
        private global::System.Object get_70_ItemsRepeater_ItemTemplate(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTemplate;
        }

        private void set_70_ItemsRepeater_ItemTemplate(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTemplate = (global::System.Object)Value;
        }
        private global::System.Object get_71_ItemsRepeater_Layout(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Layout;
        }

        private void set_71_ItemsRepeater_Layout(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Layout = (global::Microsoft.UI.Xaml.Controls.Layout)Value;
        }
        private global::System.Object get_72_ItemsRepeater_Background(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Background;
        }

        private void set_72_ItemsRepeater_Background(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Background = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private global::System.Object get_73_ItemsRepeater_HorizontalCacheLength(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).HorizontalCacheLength;
        }

        private void set_73_ItemsRepeater_HorizontalCacheLength(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).HorizontalCacheLength = (global::System.Double)Value;
        }
        private global::System.Object get_74_ItemsRepeater_ItemTransitionProvider(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTransitionProvider;
        }

        private void set_74_ItemsRepeater_ItemTransitionProvider(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTransitionProvider = (global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider)Value;
        }
        private global::System.Object get_75_ItemsRepeater_ItemsSource(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemsSource;
        }

        private void set_75_ItemsRepeater_ItemsSource(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemsSource = (global::System.Object)Value;
        }
        private global::System.Object get_76_ItemsRepeater_ItemsSourceView(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemsSourceView;
        }
        private global::System.Object get_77_ItemsRepeater_VerticalCacheLength(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).VerticalCacheLength;
        }

        private void set_77_ItemsRepeater_VerticalCacheLength(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).VerticalCacheLength = (global::System.Double)Value;
        }
        private global::System.Object get_78_StackLayout_Spacing(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.StackLayout)instance).Spacing;
        }

        private void set_78_StackLayout_Spacing(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.StackLayout)instance).Spacing = (global::System.Double)Value;
        }
        private global::System.Object get_79_StackLayout_Orientation(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.StackLayout)instance).Orientation;
        }

        private void set_79_StackLayout_Orientation(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.StackLayout)instance).Orientation = (global::Microsoft.UI.Xaml.Controls.Orientation)Value;
        }
        private global::System.Object get_80_Layout_IndexBasedLayoutOrientation(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Layout)instance).IndexBasedLayoutOrientation;
        }
        private global::System.Object get_81_WebView2_CanGoBack(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.WebView2)instance).CanGoBack;
        }

        private void set_81_WebView2_CanGoBack(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.WebView2)instance).CanGoBack = (global::System.Boolean)Value;
        }
        private global::System.Object get_82_WebView2_CanGoForward(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.WebView2)instance).CanGoForward;
        }

        private void set_82_WebView2_CanGoForward(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.WebView2)instance).CanGoForward = (global::System.Boolean)Value;
        }
        private global::System.Object get_83_WebView2_CoreWebView2(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.WebView2)instance).CoreWebView2;
        }
        private global::System.Object get_84_WebView2_DefaultBackgroundColor(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.WebView2)instance).DefaultBackgroundColor;
        }

        private void set_84_WebView2_DefaultBackgroundColor(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.WebView2)instance).DefaultBackgroundColor = (global::Windows.UI.Color)Value;
        }
        private global::System.Object get_85_WebView2_Source(global::System.Object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.WebView2)instance).Source;
        }

        private void set_85_WebView2_Source(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.WebView2)instance).Source = (global::System.Uri)Value;
        }
        private global::System.Object get_86_HistoryPage_ViewModel(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.HistoryPage)instance).ViewModel;
        }
        private global::System.Object get_87_ModelLibraryPage_VisibleModels(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.ModelLibraryPage)instance).VisibleModels;
        }
        private global::System.Object get_88_ModelLibraryCard_Model(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.ModelLibraryCard)instance).Model;
        }
        private global::System.Object get_89_ModelLibraryCard_Look(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.ModelLibraryCard)instance).Look;
        }
        private global::System.Object get_90_ModelLibraryCard_IsLook(global::System.Object instance)
        {
            return ((global::AIVideoStudio.App.Pages.ModelLibraryCard)instance).IsLook;
        }
#endregion
    }
}

#pragma warning restore 1591
