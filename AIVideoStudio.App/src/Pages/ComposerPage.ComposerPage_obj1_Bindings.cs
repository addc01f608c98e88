/*
 * Copies view-model property values onto the composer page's controls. Each Update_ViewModel_
 * method takes one value and a phase and tests the phase against a bit mask. On a match it writes
 * the value to one or more element fields through the XamlBindingSetters helpers, often first
 * passing it through a converter fetched by name with LookupConverter and cast to the target type.
 * The four methods that take an asset or a collection first re-point listeners on
 * bindingsTracking. The two asset methods pass their sub-properties on only for a non-null asset.
 * Many elements get different properties from different methods, so their full state comes from
 * several separate calls.
 */
#pragma warning disable 1591

namespace AIVideoStudio.App.Pages
{
    public sealed partial class ComposerPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        /// <summary>
        /// ComposerPage_obj1_Bindings.
        /// </summary>
        private partial class ComposerPage_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, IComposerPage_Bindings
        {
            // Update methods for each path node used in binding steps.
            private void Update_ViewModel_CostSceneText(string obj, int phase)
            {
                // The mask accepts phase bit 0 and bits 30 and 31. Any other phase value leaves
                // both the text and the visibility of obj27 as they were.
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Worked through the mask: phase 1 gives 1 & mask = 1, and phase 1 << 30 also
                    // gives a nonzero result, so both writes run. Phase 2 gives 0, and obj27 stays
                    // as it was. Because 1 << 31 is int.MinValue in C#, the mask itself is a
                    // negative int, and a phase holding only that bit is negative yet still passes
                    // the test.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj27, obj, null);
                    // The same cost text sets both the content and the visibility of obj27, so the
                    // block follows whether the text has content. The cast needs the
                    // "StringToVisibility" converter to return a Visibility; a null or any other
                    // type would throw here.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj27, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("StringToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            /// <summary>
            /// Assigning ButtonBase.Command makes obj25 run this async command when clicked and
            /// follow the command's CanExecute for its enabled state. A null command leaves the
            /// button with no action.
            /// </summary>
            private void Update_ViewModel_ImageSubmitCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
            {
                // This mask lacks bit 30, as does the one in
                // Update_ViewModel_RandomIdentityGenderOptions. A phase of exactly 1 << 30 gives 0
                // here, so obj25 keeps its old command. In that same phase its label from
                // SubmitButtonText and its tooltip from ReadinessMessage, whose masks include bit
                // 30, are refreshed.
                if ((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj25, obj, null);
                }
            }
            private void Update_ViewModel_SubmitButtonText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The same label goes to obj25 and obj248 through ContentControl.Content,
                    // which takes any object; a string is shown as text. obj25 also gets its
                    // command and tooltip from other methods, so its label, action and tooltip can
                    // change at different times.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj25, obj, null);
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj248, obj, null);
                }
            }
            /// <summary>
            /// The title is pushed to two text boxes, obj28 and obj252. Both must stay in this
            /// method, or one box would show an old title.
            /// </summary>
            private void Update_ViewModel_Title(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // TextBox.Text is written directly, with no converter, so a null title reaches
                    // the setter as null, and the same value goes to obj252 in the next call.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(this.obj28, obj, null);
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(this.obj252, obj, null);
                }
            }
            /// <summary>
            /// The int is handed to NumberBox.Value, which is a double, so a count of 4 shows as 4.
            /// </summary>
            private void Update_ViewModel_ImageGenerationCount(int obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_NumberBox_Value(this.obj29, obj);
                }
            }
            private void Update_ViewModel_ImageResolutionIndex(int obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // SelectedIndex takes the int as it is, with no range check against the items
                    // of obj30 at this point. In a WinUI Selector an index of -1 means no item is
                    // selected, so -1 from the view model clears the choice.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj30, obj);
                }
            }
            private void Update_ViewModel_PhotoLineSetIndex(int obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Same pattern as the resolution index, but writing obj31; the index is not
                    // checked against the items of obj31 here either.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj31, obj);
                }
            }
            /// <summary>
            /// One summary string feeds both the tooltip on obj33 and the visible text on obj34, so
            /// the two always match.
            /// </summary>
            private void Update_ViewModel_ImageAspectRatioSummary(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // ToolTipService accepts any object as a tooltip, so the summary string is
                    // used directly. No converter filters empty text on this path, so an empty or
                    // null summary is still assigned to obj33 while obj34 shows the same value.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj33, obj, default(object));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj34, obj, null);
                }
            }
            private void Update_ViewModel_ImageAspectRatioIndex(int obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // This index touches only obj35. The size of the preview obj37 changes only
                    // when the width and height methods run, not through this write.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj35, obj);
                }
            }
            private void Update_ViewModel_ShowImageAspectPreview(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The converter's result comes back as object, so the (Visibility)(object)
                    // cast unboxes it; a null or non-Visibility result throws. No parameter is
                    // passed here, unlike the "Invert" calls made later for paired elements.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj36, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            /// <summary>
            /// Width and height of obj37 come from two separate properties. A preview resized in
            /// only one axis updates only that side until the other property changes.
            /// </summary>
            private void Update_ViewModel_ImageAspectPreviewWidth(double obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // FrameworkElement.Width is a double, and double.NaN is the framework's Auto
                    // value, so a NaN from the view model lets layout size obj37 instead of fixing
                    // its width.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Width(this.obj37, obj);
                }
            }
            private void Update_ViewModel_ImageAspectPreviewHeight(double obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Height goes to the same obj37 that Width targets, and NaN likewise means
                    // Auto for this axis.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Height(this.obj37, obj);
                }
            }
            /// <summary>
            /// Two elements, obj38 and obj39, are shown or hidden together from this one flag.
            /// </summary>
            private void Update_ViewModel_ShowPhotoFramingSettings(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // LookupConverter is called once per element, not once per method call, so
                    // obj38 and obj39 each get their own lookup and conversion of the same bool.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj38, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj39, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            private void Update_ViewModel_PhotoShotMixSummary(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Plain text write to obj41; the shot-mix text is shown as the view model
                    // formatted it, with no converter on this path.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj41, obj, null);
                }
            }
            private void Update_ViewModel_ImageFramingMixSummary(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Same plain write for the framing-mix summary, targeting obj43.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj43, obj, null);
                }
            }
            /// <summary>
            /// obj151 gets its visibility here and its IsEnabled from
            /// Update_ViewModel_HasAnyBuyerShowPhotoBatch. It can be visible but disabled when a
            /// buyer-show batch exists.
            /// </summary>
            private void Update_ViewModel_IsPersonPhoto(bool obj, int phase)
            {
                // The bool handed to obj228's IsChecked converts implicitly to bool?, so this path
                // never gives the toggle a null. obj229 is checked from IsProductPhoto by a
                // separate method, so nothing here stops both toggles from being checked at once,
                // or both from being unchecked.
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // obj47, obj151 and obj152 share one visibility flag, and none of the three
                    // calls passes "Invert". Each element still gets its own converter lookup and
                    // conversion.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj47, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj151, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj152, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                    // The same flag also drives the checked state of toggle obj228, not only
                    // visibility.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj228, obj, null);
                }
            }
            /// <summary>
            /// The index drives four toggles through "IndexEquals", each with its own parameter "0"
            /// to "3". Index 2, for example, yields true only for obj51. The cast is to bool?, so a
            /// null converter result is allowed and passed through.
            /// </summary>
            private void Update_ViewModel_ImageIdentityModeIndex(int obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The parameters are strings, not ints, so the converter is handed "0", not 0.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj49, (bool?)LookupConverter("IndexEquals").Convert(obj, typeof(bool?), "0", default(string)), null);
                    // Every index change reruns the converter four times and rewrites all four
                    // toggles, including those whose state does not change. The calls differ only
                    // in the parameter string.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj50, (bool?)LookupConverter("IndexEquals").Convert(obj, typeof(bool?), "1", default(string)), null);
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj51, (bool?)LookupConverter("IndexEquals").Convert(obj, typeof(bool?), "2", default(string)), null);
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj52, (bool?)LookupConverter("IndexEquals").Convert(obj, typeof(bool?), "3", default(string)), null);
                }
            }
            /// <summary>
            /// obj51 is the same toggle that gets IsChecked from ImageIdentityModeIndex. This flag
            /// hides it without touching its checked state.
            /// </summary>
            private void Update_ViewModel_CanUsePhotographyIdentity(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj51, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            /// <summary>
            /// The same split applies to obj52: its checked state comes from the mode index and its
            /// visibility from this flag.
            /// </summary>
            private void Update_ViewModel_CanUseRandomIdentity(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj52, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            private void Update_ViewModel_IsImageIdentityRandom(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // obj53 follows only this flag. CanUseRandomIdentity, which sets obj52's
                    // visibility, is a separate input, so obj53 and obj52 can be shown or hidden
                    // independently.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj53, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            /// <summary>
            /// obj54 takes its item list here, its selected index from ImageOutfitIdentityIndex and
            /// its visibility from IsImageIdentityOutfit. A new list and a new index arrive through
            /// separate calls.
            /// </summary>
            private void Update_ViewModel_ImageOutfitIdentityChoices(global::System.Collections.Generic.IReadOnlyList<global::AIVideoStudio.App.ViewModels.ModelPhotoIdentityChoice> obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The list is assigned as it is. An IReadOnlyList raises no change events
                    // unless the object also implements INotifyCollectionChanged. In that case,
                    // edits to the same list object reach obj54 only when a new list comes through
                    // this method.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj54, obj, null);
                }
            }
            private void Update_ViewModel_ImageOutfitIdentityIndex(int obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The index is applied to obj54 even while IsImageIdentityOutfit keeps the
                    // element hidden, so a hidden list can still hold a selection.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj54, obj);
                }
            }
            private void Update_ViewModel_IsImageIdentityOutfit(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Hiding obj54 through this flag leaves its items and selected index
                    // untouched, so they are still there when it is shown again.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj54, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            private void Update_ViewModel_IsImageIdentitySpecified(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Only obj55 is affected. Nothing here ties this flag to the mode index that
                    // checks the four identity toggles, so the two inputs are updated
                    // independently.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj55, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            /// <summary>
            /// The child listeners are updated before the null check. A null asset still has its
            /// old property listeners re-pointed, while the three sub-properties below are skipped.
            /// Targets such as obj58 and obj59 then keep whatever values they last showed.
            /// </summary>
            private void Update_ViewModel_AppearanceImage(global::AIVideoStudio.App.ViewModels.MediaAssetViewModel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_ViewModel_AppearanceImage(obj);
                // Unlike the other methods, this one also requires a non-null object before it
                // looks at the phase. The sub-property reads would fail on null.
                if( obj != null && (phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0 )
                {
                    // The three sub-properties are pushed in this order: file flag, error text,
                    // error flag. Each writes to a different property, so the order does not
                    // change the final state.
                    this.Update_ViewModel_AppearanceImage_HasFile(obj.HasFile, phase);
                    this.Update_ViewModel_AppearanceImage_Errors(obj.Errors, phase);
                    // The flag is read from the same asset as the text just written. Within one
                    // call, the text and the visibility of obj59 and obj294 therefore come from
                    // the same asset state.
                    this.Update_ViewModel_AppearanceImage_HasErrors(obj.HasErrors, phase);
                }
            }
            private void Update_ViewModel_AppearanceImage_HasFile(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // On the path through Update_ViewModel_AppearanceImage, HasFile arrives with
                    // the phase passed through unchanged, so the same mask is tested a second time
                    // here.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj58, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            /// <summary>
            /// The error text goes to two blocks, obj59 and obj294.
            /// Update_ViewModel_AppearanceImage_HasErrors shows or hides the same two blocks, so
            /// text and visibility are set apart and must name the same targets.
            /// </summary>
            private void Update_ViewModel_AppearanceImage_Errors(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj59, obj, null);
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj294, obj, null);
                }
            }
            private void Update_ViewModel_AppearanceImage_HasErrors(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj59, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj294, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            /// <summary>
            /// An empty or null path hides obj60 through "StringToVisibility", and the same path is
            /// handed to the AsyncImage on obj61.
            /// </summary>
            private void Update_ViewModel_ImageIdentityPreviewPath(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj60, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("StringToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                    // The app's AsyncImage control receives the raw path string, including null or
                    // empty. The visibility of obj60 above is derived from the same string by a
                    // converter.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_AIVideoStudio_App_Platform_AsyncImage_Path(this.obj61, obj, null);
                }
            }
            /// <summary>
            /// This is the only mask here without bit 30. A phase carrying only bit 30 updates the
            /// selected gender index but not the options list.
            /// </summary>
            private void Update_ViewModel_RandomIdentityGenderOptions(global::System.Collections.Generic.IReadOnlyList<string> obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    // Assigning a new options list to obj62 does not set its index in this method.
                    // The index is written only by Update_ViewModel_RandomIdentityGenderIndex.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj62, obj, null);
                }
            }
            /// <summary>
            /// obj62 takes its options and its index from two methods. An index set against a list
            /// that has not been replaced yet points into the old list.
            /// </summary>
            private void Update_ViewModel_RandomIdentityGenderIndex(int obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj62, obj);
                }
            }
            private void Update_ViewModel_RandomIdentitySummary(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Plain text to obj63. No method here sets obj63's visibility from this text,
                    // so this path does not hide an empty summary.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj63, obj, null);
                }
            }
            private void Update_ViewModel_ShowPhotoPoseControls(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Each show-flag in this group drives one element through the plain converter
                    // call. obj65, obj67 and obj68 are not linked to each other in this code.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj65, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            private void Update_ViewModel_ShowPhotoFixedActions(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // obj67 is shown or hidden by this flag alone. The three slot pairs obj94 to
                    // obj107 are switched separately by the HasImageFixedAction1 to 3 methods.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj67, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            private void Update_ViewModel_ShowPhotoBackgroundInput(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The background-input element obj68 follows only this flag. Its label obj69
                    // is shown or hidden by HasPhotoBackground instead.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj68, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            private void Update_ViewModel_PhotoBackgroundLabel(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The label text goes to obj69, whose visibility comes from
                    // HasPhotoBackground, so this text is only seen while that flag shows obj69.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj69, obj, null);
                }
            }
            /// <summary>
            /// One flag shows or hides both the label obj69 and obj84. obj69 also takes its text
            /// from PhotoBackgroundLabel, so a label can hold text while hidden.
            /// </summary>
            private void Update_ViewModel_HasPhotoBackground(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj69, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj84, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            private void Update_ViewModel_HasPhotoStyleBackgrounds(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // obj70 is shown from this flag. The tiles of obj71 are filled by
                    // PhotoBackgroundTiles, so the flag and the collection's contents are separate
                    // inputs.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj70, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            /// <summary>
            /// Child listeners for the collection are updated before the phase check. They follow
            /// the new collection even when the phase skips the ItemsSource update.
            /// </summary>
            private void Update_ViewModel_PhotoBackgroundTiles(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.ViewModels.LocalImageItem> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_ViewModel_PhotoBackgroundTiles(obj);
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // ObservableCollection raises collection-change events, so after this
                    // assignment obj71 follows adds and removes on its own. This method needs to
                    // run again only when the whole collection object is replaced.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj71, obj, null);
                }
            }
            private void Update_ViewModel_PhotoStyleBackgroundLabel(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Label text for obj78; the style background paths go to obj79 in the next
                    // method.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj78, obj, null);
                }
            }
            private void Update_ViewModel_PhotoStyleBackgroundPaths(global::System.Collections.Generic.IReadOnlyList<string> obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The paths are assigned as a plain IReadOnlyList of strings, and each string
                    // becomes one item of obj79.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj79, obj, null);
                }
            }
            private void Update_ViewModel_PhotoBackgroundHelpText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Help text for obj85, written unchanged with no visibility logic on this
                    // path.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj85, obj, null);
                }
            }
            private void Update_ViewModel_PhotoFixedActionsSummary(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Summary text for obj86, written unchanged; the hint on obj89 comes from a
                    // separate property.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj86, obj, null);
                }
            }
            /// <summary>
            /// The plan summary both fills obj87 and decides its visibility, so an empty summary
            /// hides the block.
            /// </summary>
            private void Update_ViewModel_ImageFramingPlanSummary(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj87, obj, null);
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj87, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("StringToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            private void Update_ViewModel_ShowLibraryActionPreference(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // obj88's visibility follows this flag. The states of obj90, obj92 and obj93
                    // come from PreferLibraryActions whether or not obj88 is shown.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj88, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            private void Update_ViewModel_PhotoFixedActionsHint(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Hint text for obj89, unrelated in this code to the summary on obj86.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj89, obj, null);
                }
            }
            /// <summary>
            /// One flag sets the switch obj90 and enables both obj92 and obj93. Turning the
            /// preference off disables the count box and the category list together.
            /// </summary>
            private void Update_ViewModel_PreferLibraryActions(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // ToggleSwitch.IsOn and Control.IsEnabled both take a plain bool, so the flag
                    // goes through without a converter.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(this.obj90, obj);
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj92, obj);
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj93, obj);
                }
            }
            private void Update_ViewModel_PhotoFixedActionAllocationText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Allocation text for obj91, written unchanged.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj91, obj, null);
                }
            }
            /// <summary>
            /// obj92 gets its Maximum here and its Value from LibraryActionMatchCount. The two come
            /// from separate methods, so which value the box ends with depends on the order the two
            /// calls run in.
            /// </summary>
            private void Update_ViewModel_LibraryActionCapacityForUi(int obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_NumberBox_Maximum(this.obj92, obj);
                }
            }
            private void Update_ViewModel_LibraryActionMatchCount(int obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The int count is widened to double for NumberBox.Value; a count of 12, for
                    // example, is set as 12.0, the same way the capacity is widened for Maximum.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_NumberBox_Value(this.obj92, obj);
                }
            }
            /// <summary>
            /// obj93 is fed from four places: items here, selected index, tooltip from
            /// PhotoActionLibrarySummary, and IsEnabled from PreferLibraryActions.
            /// </summary>
            private void Update_ViewModel_ActionCategoryChoices(global::System.Collections.Generic.IReadOnlyList<string> obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The category names become the items of obj93 as strings. The selected index
                    // is written by Update_ViewModel_ActionCategoryIndex, not here.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj93, obj, null);
                }
            }
            private void Update_ViewModel_ActionCategoryIndex(int obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // An index of -1 clears the choice on obj93; nothing here checks the index
                    // against the list currently in obj93.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj93, obj);
                }
            }
            private void Update_ViewModel_PhotoActionLibrarySummary(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The library summary becomes the tooltip of the same obj93 whose items and
                    // index are set above. There is no converter, so an empty string is still
                    // assigned as the tooltip.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj93, obj, default(object));
                }
            }
            /// <summary>
            /// The "Invert" parameter makes obj94 the opposite of obj95. When slot 3 has an action,
            /// obj94 is hidden and obj95 shown, and the reverse when it has none. Slots 2 and 1
            /// follow the same pattern.
            /// </summary>
            private void Update_ViewModel_HasImageFixedAction3(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj94, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj95, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            private void Update_ViewModel_ImageFixedActionName3(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Slot 3 has three inputs: the flag that swaps obj94 and obj95, this name on
                    // obj98, and the preview path on obj99.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj98, obj, null);
                }
            }
            private void Update_ViewModel_ImageFixedActionPreview3(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The slot 3 preview path goes straight to the AsyncImage on obj99. An empty
                    // path is not filtered here, unlike ImageIdentityPreviewPath, which also hides
                    // its container through StringToVisibility.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_AIVideoStudio_App_Platform_AsyncImage_Path(this.obj99, obj, null);
                }
            }
            /// <summary>
            /// Slot 2 pairs obj100 (inverted) with obj101, in the same way as slot 3.
            /// </summary>
            private void Update_ViewModel_HasImageFixedAction2(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj100, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj101, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            private void Update_ViewModel_ImageFixedActionName2(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Name of the action in slot 2, written to obj104 unchanged.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj104, obj, null);
                }
            }
            private void Update_ViewModel_ImageFixedActionPreview2(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Preview path for slot 2 on obj105, passed through unfiltered like slot 3.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_AIVideoStudio_App_Platform_AsyncImage_Path(this.obj105, obj, null);
                }
            }
            /// <summary>
            /// Slot 1 pairs obj106 (inverted) with obj107.
            /// </summary>
            private void Update_ViewModel_HasImageFixedAction1(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj106, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj107, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            private void Update_ViewModel_ImageFixedActionName1(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Name of the action in slot 1, written to obj110 unchanged.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj110, obj, null);
                }
            }
            private void Update_ViewModel_ImageFixedActionPreview1(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Preview path for slot 1 on obj111, passed through unfiltered like the other
                    // slots.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_AIVideoStudio_App_Platform_AsyncImage_Path(this.obj111, obj, null);
                }
            }
            /// <summary>
            /// One flag has two opposite effects: obj112 is shown only when there is no batch, and
            /// obj151 is enabled only when there is no batch. The cast to bool needs "InverseBool"
            /// to return a bool; a null would throw. The buyer-show panel obj155 shows while there is one.
            /// </summary>
            private void Update_ViewModel_HasAnyBuyerShowPhotoBatch(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj112, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj151, (bool)(object)LookupConverter("InverseBool").Convert(obj, typeof(bool), default(object), default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj155, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            private void Update_ViewModel_HasBuyerShowPhotoBatchItems(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // obj113 follows whether the buyer-show batch has items. This is a separate
                    // flag from HasAnyBuyerShowPhotoBatch, so obj113 and obj155 are switched
                    // independently and can disagree.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj113, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            /// <summary>
            /// A reference batch shows obj114 and obj135 and hides obj133 and obj134 through
            /// "Invert". Exactly one of the two groups is visible at a time.
            /// </summary>
            private void Update_ViewModel_HasReferenceBatch(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj114, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj133, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj134, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj135, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            /// <summary>
            /// The variations text goes into a TextBox, obj115, so the user can edit the text as
            /// well as see it.
            /// </summary>
            private void Update_ViewModel_ReferenceBatchVariationsText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // TextBox.Text gets the variations text directly; no converter or empty check
                    // sits on this path.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(this.obj115, obj, null);
                }
            }
            private void Update_ViewModel_ReferenceBatchSelectionSummary(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Selection summary for obj116, written unchanged.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj116, obj, null);
                }
            }
            private void Update_ViewModel_ReferenceBatchSummary(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Batch summary for obj120, written unchanged.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj120, obj, null);
                }
            }
            private void Update_ViewModel_ReferenceBatchHint(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Hint text for obj121, written unchanged.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj121, obj, null);
                }
            }
            private void Update_ViewModel_CostStatusText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // One status string feeds both the tooltip of obj24 and the text of obj251, so
                    // both receive the same value in the same call.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj24, obj, default(object));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj251, obj, null);
                }
            }
            /// <summary>
            /// The submit button obj25 takes its command and content from the two methods above and its
            /// tooltip here: what the shoot still lacks, or what it will do.
            /// </summary>
            private void Update_ViewModel_ReadinessMessage(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj25, obj, default(object));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj250, obj, null);
                }
            }
            private void Update_ViewModel_CostTotalAmount(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The total arrives as a string, so any number formatting happens before this
                    // method; obj26 shows it unchanged.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj26, obj, null);
                }
            }
            /// <summary>
            /// The batch units fill both grids, obj122 beside the photography reference and obj211 in the
            /// clothing card; the collection is never replaced, only its items change.
            /// </summary>
            private void Update_ViewModel_PhotoBatchItems(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.Pages.PhotoBatchSelection> obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj122, obj, null);
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj211, obj, null);
                }
            }
            private void Update_ViewModel_PhotoBatchSummary(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The batch summary is copied to obj128 and obj217, the same pair of places
                    // that PhotoBatchItems fills with obj122 and obj211.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj128, obj, null);
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj217, obj, null);
                }
            }
            private void Update_ViewModel_CanRestartPhotoBatch(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // One flag enables both obj132 and obj221, so this path cannot enable one
                    // without the other.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj132, obj);
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj221, obj);
                }
            }
            private void Update_ViewModel_ReferenceBatchItems(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.ViewModels.ReferenceBatchItem> obj, int phase)
            {
                // Listeners follow the new collection before the phase test, as for
                // PhotoBackgroundTiles. obj135 also gets its visibility from HasReferenceBatch, so
                // its items and whether it shows come from two different methods.
                this.bindingsTracking.UpdateChildListeners_ViewModel_ReferenceBatchItems(obj);
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj135, obj, null);
                }
            }
            private void Update_ViewModel_StyleReferenceImages(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.ViewModels.LocalImageItem> obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Unlike PhotoBackgroundTiles, a collection of the same element type, no child
                    // listeners are re-pointed here. obj141 still follows adds and removes through
                    // the collection's own change events.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj141, obj, null);
                }
            }
            /// <summary>
            /// obj149 is the empty line of the reference preview: shown only while no reference is added.
            /// </summary>
            private void Update_ViewModel_HasStyleReferenceImages(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj149, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", default(string)));
                }
            }
            /// <summary>
            /// A style shoot disables adding photography references (obj153) and shows the way out of the
            /// style (obj154) and its makeup choice and label (obj156).
            /// </summary>
            private void Update_ViewModel_HasPhotoStyleReference(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The (bool)(object) cast unboxes the converter's result, so anything other
                    // than a boxed bool, including null, throws before obj153 is touched.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj153, (bool)(object)LookupConverter("InverseBool").Convert(obj, typeof(bool), default(object), default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj154, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj156, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            private void Update_ViewModel_PhotoStyleLabel(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Style label text for obj158, written unchanged.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj158, obj, null);
                }
            }
            /// <summary>
            /// The photos of the buyer-show batch whose poses the shots follow; each tile carries its path.
            /// </summary>
            private void Update_ViewModel_BuyerShowFixedActionPaths(global::System.String[] obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // A plain string array raises no change events, so obj161 shows the array as
                    // it was when assigned. Replacing elements in place does not reach the
                    // control; only a new array passed here does.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj161, obj, null);
                }
            }
            private void Update_ViewModel_BuyerShowStyling(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Styling text for obj166, written unchanged.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj166, obj, null);
                }
            }
            private void Update_ViewModel_ImageAccessorySourceIndex(int obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Selected source index on obj168. The element's visibility comes from
                    // ImageReplicatePose, so a hidden obj168 can still hold a selection.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj168, obj);
                }
            }
            /// <summary>
            /// One flag checks exactly one of the two pose choices, obj169 or obj170 through "InverseBool",
            /// and shows the accessory source choice obj168 only while the pose is replicated.
            /// </summary>
            private void Update_ViewModel_ImageReplicatePose(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj168, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj169, obj, null);
                    // The result is cast to bool?, so a null from the converter passes through;
                    // for a ToggleButton, a null IsChecked is the indeterminate state.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj170, (bool?)LookupConverter("InverseBool").Convert(obj, typeof(bool?), default(object), default(string)), null);
                }
            }
            /// <summary>
            /// A photo batch shows its gallery obj177 in place of the clothing gallery obj178.
            /// </summary>
            private void Update_ViewModel_HasPhotoBatch(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj177, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj178, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", default(string)));
                }
            }
            /// <summary>
            /// The outfit image's problem, as Update_ViewModel_AppearanceImage does for the appearance
            /// image: the listeners follow the asset, then its error text and flag are pushed.
            /// </summary>
            private void Update_ViewModel_Image(global::AIVideoStudio.App.ViewModels.MediaAssetViewModel obj, int phase)
            {
                // Unlike Update_ViewModel_AppearanceImage, no HasFile sub-property is pushed for
                // this asset, only its error text and error flag.
                this.bindingsTracking.UpdateChildListeners_ViewModel_Image(obj);
                if( obj != null && (phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0 )
                {
                    this.Update_ViewModel_Image_Errors(obj.Errors, phase);
                    this.Update_ViewModel_Image_HasErrors(obj.HasErrors, phase);
                }
            }
            private void Update_ViewModel_Image_Errors(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The error text is written to obj179 and obj209.
                    // Update_ViewModel_Image_HasErrors sets visibility on this same pair, so the
                    // two methods have to keep naming the same targets.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj179, obj, null);
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj209, obj, null);
                }
            }
            private void Update_ViewModel_Image_HasErrors(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj179, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj209, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            /// <summary>
            /// While a batch folder or catalog is listed, both progress panels show and their bars run;
            /// the count is in the text (PhotoBatchPreparationText).
            /// </summary>
            private void Update_ViewModel_IsPreparingPhotoBatch(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Both obj180 and obj181 share the flag. ProgressBar.IsIndeterminate takes the
                    // bool directly, so while it is true, obj185 and obj188 show continuous motion
                    // rather than a measured amount.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj180, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj181, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressBar_IsIndeterminate(this.obj185, obj);
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressBar_IsIndeterminate(this.obj188, obj);
                }
            }
            private void Update_ViewModel_ExtraImages(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.ViewModels.ExtraImageSlot> obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The slots collection becomes the items of obj182. obj182's visibility comes
                    // from AllExtraImagesReady, so the list can hold items while hidden.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj182, obj, null);
                }
            }
            /// <summary>
            /// The extra images' problem lines (obj182) show only while some image is missing or unusable.
            /// </summary>
            private void Update_ViewModel_AllExtraImagesReady(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj182, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "Invert", default(string)));
                }
            }
            private void Update_ViewModel_PhotoBatchPreparationText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The preparation text goes to three blocks. Only obj474 also takes its
                    // visibility from the text, through StringToVisibility; obj186 and obj189 get
                    // no visibility write here.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj186, obj, null);
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj189, obj, null);
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj474, obj, null);
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj474, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("StringToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), default(object), default(string)));
                }
            }
            private void Update_ViewModel_PhotoTextCompanions(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Companion text for obj199, written unchanged.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj199, obj, null);
                }
            }
            private void Update_ViewModel_ImageCountText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // The count text is copied to obj227 and obj430 in the same call, so both
                    // always get the same value.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj227, obj, null);
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj430, obj, null);
                }
            }
            private void Update_ViewModel_IsProductPhoto(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    // Same pattern as obj228 from IsPersonPhoto: the flag checks obj229 directly,
                    // without a converter, and the bool becomes bool?, so IsChecked never receives
                    // null here.
                    global::AIVideoStudio.App.Pages.ComposerPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj229, obj, null);
                }
            }
        };
    }
}
