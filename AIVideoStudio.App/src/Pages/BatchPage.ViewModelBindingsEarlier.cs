/*
 * Connects the batch page's controls to a single BatchViewModel instance through bindings built in
 * code. ApplyViewModelBindings fetches the bool-to-visibility converter once and passes it, along
 * with a control, a dependency property and a property name, to Bind. Bind builds each binding
 * against that shared instance, so any change the ViewModel raises reaches every control bound to
 * it. Choice lists are read once, display values flow only to the UI, and editable values also
 * write back.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;

namespace AIVideoStudio.App.Pages;

public sealed partial class BatchPage : Page
{
    /// <summary>
    /// Created once per page and never replaced, because every binding captures this instance as
    /// its Source.
    /// </summary>
    private BatchViewModel ViewModel { get; } = new();

    /// <summary>把页面控件连到 ViewModel：选项列表单次绑定，显示项单向，可编辑项双向。</summary>
    private void ApplyViewModelBindings()
    {
        // One converter instance is shared by all the visibility bindings below. Page resources
        // are searched before application resources.
        var boolToVisibility = LookupConverter("BoolToVisibility");

        // ─── 图片任务：出图数 / 身份 / 服装 / 性别 ───
        Bind(ShotsPerModelBox, NumberBox.ValueProperty,
            nameof(BatchViewModel.ImageShotsPerModelValue), BindingMode.TwoWay);
        Bind(VideoIdentityCombo, Selector.SelectedIndexProperty,
            nameof(BatchViewModel.VideoIdentityIndex), BindingMode.TwoWay);
        Bind(PreserveOutfitCheck, ToggleButton.IsCheckedProperty,
            nameof(BatchViewModel.PreserveReferenceOutfit), BindingMode.TwoWay);
        Bind(IdentityModeCombo, Selector.SelectedIndexProperty,
            nameof(BatchViewModel.ImageIdentityModeIndex), BindingMode.TwoWay);
        Bind(RandomIdentityGenderCombo, Selector.SelectedIndexProperty,
            nameof(BatchViewModel.ImageRandomIdentityGenderIndex), BindingMode.TwoWay);

        // ─── 参考图 ───
        Bind(GroupCountText, UIElement.VisibilityProperty,
            nameof(BatchViewModel.ShowGroupCount), BindingMode.OneWay, boolToVisibility);
        // A OneWay binding with no converter, so the property's value is shown as it is.
        Bind(ReferenceImagesText, TextBlock.TextProperty,
            nameof(BatchViewModel.ReferenceImagesDisplay));
        Bind(ReferenceImagesList, ItemsControl.ItemsSourceProperty,
            nameof(BatchViewModel.ReferenceImages));
        Bind(ReferenceImagesList, UIElement.VisibilityProperty,
            nameof(BatchViewModel.HasReferenceImagesList), BindingMode.OneWay, boolToVisibility);
        Bind(ClearReferencesButton, UIElement.VisibilityProperty,
            nameof(BatchViewModel.HasReferenceImages), BindingMode.OneWay, boolToVisibility);

        // ─── 配饰来源 / 画幅 / 复刻姿态 ───
        Bind(AccessorySourceCombo, ItemsControl.ItemsSourceProperty,
            nameof(BatchViewModel.ImageAccessorySourceChoices), BindingMode.OneTime);
        Bind(AccessorySourceCombo, Selector.SelectedIndexProperty,
            nameof(BatchViewModel.ImageAccessorySourceIndex), BindingMode.TwoWay);
        // Visibility follows ImageReplicatePose, which the switch bound TwoWay further down also
        // edits. Turning that switch on therefore shows this combo, and turning it off hides it.
        Bind(AccessorySourceCombo, UIElement.VisibilityProperty,
            nameof(BatchViewModel.ImageReplicatePose), BindingMode.OneWay, boolToVisibility);
        // The choice list is read once when the binding is made, so later replacing the list on
        // the ViewModel does not reach the combo. The list is bound before the index, so the index
        // from the ViewModel points into items that are already there.
        Bind(AspectCombo, ItemsControl.ItemsSourceProperty,
            nameof(BatchViewModel.ImageAspectChoices), BindingMode.OneTime);
        Bind(AspectCombo, Selector.SelectedIndexProperty,
            nameof(BatchViewModel.ImageAspectIndex), BindingMode.TwoWay);
        Bind(AspectPreviewGrid, UIElement.VisibilityProperty,
            nameof(BatchViewModel.ShowImageAspectPreview), BindingMode.OneWay, boolToVisibility);
        // Width and height are bound without a converter, so the ViewModel supplies the numbers
        // the frame is sized to.
        Bind(AspectPreviewFrame, FrameworkElement.WidthProperty,
            nameof(BatchViewModel.ImageAspectPreviewWidth));
        Bind(AspectPreviewFrame, FrameworkElement.HeightProperty,
            nameof(BatchViewModel.ImageAspectPreviewHeight));
        Bind(ReplicatePoseSwitch, ToggleSwitch.IsOnProperty,
            nameof(BatchViewModel.ImageReplicatePose), BindingMode.TwoWay);

        // ─── 文件夹 / 成组 / 单图 ───
        Bind(PickDirectoryButton, ContentControl.ContentProperty,
            nameof(BatchViewModel.ImageDirectoryPickText));
        Bind(VideoGroupHintText, TextBlock.TextProperty,
            nameof(BatchViewModel.VideoGroupHint));
        // The same hint text feeds both the visible text block and the help tip's body, so the two
        // always show the same text.
        Bind(VideoGroupHelpTip, HelpTip.BodyProperty,
            nameof(BatchViewModel.VideoGroupHint));
        Bind(GroupTilesList, ItemsControl.ItemsSourceProperty,
            nameof(BatchViewModel.GroupTiles));
        Bind(GroupTilesList, UIElement.VisibilityProperty,
            nameof(BatchViewModel.HasGroupTiles), BindingMode.OneWay, boolToVisibility);
        Bind(GroupImagesNoteText, TextBlock.TextProperty,
            nameof(BatchViewModel.GroupImagesNote));
        Bind(GroupImagesNoteText, UIElement.VisibilityProperty,
            nameof(BatchViewModel.HasGroupImagesNote), BindingMode.OneWay, boolToVisibility);
        Bind(GroupDisplayText, TextBlock.TextProperty,
            nameof(BatchViewModel.GroupDisplay));
        Bind(GroupPickButton, ContentControl.ContentProperty,
            nameof(BatchViewModel.GroupPickButtonText));
        Bind(SingleImageTilesList, ItemsControl.ItemsSourceProperty,
            nameof(BatchViewModel.SingleImageTiles));
        Bind(SingleImageDisplayText, TextBlock.TextProperty,
            nameof(BatchViewModel.SingleImageDisplay));

        // ─── 生成模式 / 形态 / 视频景别 ───
        Bind(GenerationModePanel, UIElement.VisibilityProperty,
            nameof(BatchViewModel.ShowGenerationModeSwitch), BindingMode.OneWay, boolToVisibility);
        Bind(ModeHintText, TextBlock.TextProperty,
            nameof(BatchViewModel.ModeHint));
        Bind(ShapeCombo, ItemsControl.ItemsSourceProperty,
            nameof(BatchViewModel.Shapes), BindingMode.OneTime);
        // Binds the selected item rather than an index, so SelectedShape holds one of the objects
        // from Shapes.
        Bind(ShapeCombo, Selector.SelectedItemProperty,
            nameof(BatchViewModel.SelectedShape), BindingMode.TwoWay);
        // Builds the nested path "SelectedShape.Detail", so this text follows whichever shape is
        // selected. If SelectedShape has no value, the path yields no value.
        Bind(ShapeDetailText, TextBlock.TextProperty,
            nameof(BatchViewModel.SelectedShape) + "." + nameof(BatchShapeOption.Detail));
        Bind(VideoCaptureCombo, ItemsControl.ItemsSourceProperty,
            nameof(BatchViewModel.VideoCaptureChoices), BindingMode.OneTime);
        Bind(VideoCaptureCombo, Selector.SelectedIndexProperty,
            nameof(BatchViewModel.VideoCaptureIndex), BindingMode.TwoWay);
        // Needs no converter because IsVideoSingle feeds IsEnabled directly. Capture choices can
        // only be changed when IsVideoSingle is true.
        Bind(VideoCaptureCombo, Control.IsEnabledProperty,
            nameof(BatchViewModel.IsVideoSingle));
    }

    /// <summary>
    /// Defaults to OneWay with no converter, which fits plain display values. Callers pass TwoWay
    /// for editable controls and OneTime for choice lists.
    /// </summary>
    private void Bind(FrameworkElement target, DependencyProperty property, string path,
        BindingMode mode = BindingMode.OneWay, IValueConverter? converter = null)
    {
        // Source is set explicitly, so these bindings ignore the control's DataContext.
        target.SetBinding(property, new Binding
        {
            Source = ViewModel,
            Path = new PropertyPath(path),
            Mode = mode,
            Converter = converter,
        });
    }

    /// <summary>先查页面资源，再查应用资源。</summary>
    private IValueConverter LookupConverter(string key)
    {
        // A page-level resource with the same key overrides the application-wide one.
        if (Resources.TryGetValue(key, out var local))
            return (IValueConverter)local;
        // The direct cast means a resource under this key that is not an IValueConverter fails
        // here, when the bindings are being set up.
        return (IValueConverter)Application.Current.Resources[key];
    }
}
