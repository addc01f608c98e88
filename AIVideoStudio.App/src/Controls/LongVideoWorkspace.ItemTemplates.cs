/*
 * Sets up this part of the workspace control. It holds shared brushes, two item templates built at
 * runtime from XAML strings, the delegates the control is given, and three observable collections
 * that are exposed as read-only properties for binding. The templates are parsed once for the type
 * and shared by every instance. The constructor hooks the segment collection so that later changes
 * to it reach a handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using AIVideoStudio.App.Pages;
using AIVideoStudio.App.Platform;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Controls;

public sealed partial class LongVideoWorkspace : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// These brushes are static, so one instance of each is shared across every workspace control.
    /// </summary>
    private static readonly SolidColorBrush TransparentBrush = new(Microsoft.UI.Colors.Transparent);
    private static readonly SolidColorBrush UnselectedStrokeBrush = new(Microsoft.UI.ColorHelper.FromArgb(100, 232, 238, 248));
    private static readonly SolidColorBrush SelectedStrokeBrush = new(Microsoft.UI.ColorHelper.FromArgb(255, 125, 196, 255));
    private static readonly SolidColorBrush UnselectedBackgroundBrush = new(Microsoft.UI.ColorHelper.FromArgb(168, 7, 13, 25));
    private static readonly SolidColorBrush SelectedBackgroundBrush = new(Microsoft.UI.ColorHelper.FromArgb(216, 10, 28, 52));

    /// <summary>
    /// Most fields use OneTime bindings, which are read once when an item is bound and do not
    /// follow later changes. Status and PlanEditedHint use the default binding mode, so they update
    /// when the item raises change notifications. IsSelected is TwoWay, so ticking the box writes
    /// back to the item. Each button's Tag is bound to the item itself.
    /// </summary>
    private const string SegmentItemTemplateXaml = """
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
            <Border ToolTipService.ToolTip="{Binding Reason, Mode=OneTime}">
                <StackPanel>
                    <CheckBox IsChecked="{Binding IsSelected, Mode=TwoWay}"
                              IsEnabled="{Binding CanSelect}" />
                    <TextBlock Text="{Binding Title, Mode=OneTime}" />
                    <TextBlock Text="{Binding Detail, Mode=OneTime}" />
                    <TextBlock Text="{Binding LookStatusLabel, Mode=OneTime}" />
                    <TextBlock Text="{Binding PlanEditedHint}"
                               Visibility="{Binding HasPlanEditedHint, Converter={StaticResource BoolToVisibility}}" />
                    <TextBlock Text="{Binding Status}" />
                    <HyperlinkButton Tag="{Binding Mode=OneTime}"
                                     Visibility="{Binding CanRetry, Converter={StaticResource BoolToVisibility}}" />
                    <HyperlinkButton Tag="{Binding Mode=OneTime}"
                                     Visibility="{Binding HasGeneratedVideo, Converter={StaticResource BoolToVisibility}}" />
                    <HyperlinkButton Tag="{Binding Mode=OneTime}"
                                     Visibility="{Binding CanRegenerate, Converter={StaticResource BoolToVisibility}}" />
                </StackPanel>
            </Border>
        </DataTemplate>
        """;

    /// <summary>
    /// The icon and the image both bind HasImages; the icon passes Invert as the converter
    /// parameter. Neither template defines its own resources, so BoolToVisibility is looked up by
    /// key.
    /// </summary>
    private const string SubjectItemTemplateXaml = """
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml"
                      xmlns:platform="using:AIVideoStudio.App.Platform">
            <Grid>
                <FontIcon Visibility="{Binding HasImages, Converter={StaticResource BoolToVisibility}, ConverterParameter=Invert}" />
                <Image platform:AsyncImage.Path="{Binding PreviewPath}"
                       Visibility="{Binding HasImages, Converter={StaticResource BoolToVisibility}}" />
                <StackPanel>
                    <TextBlock Text="{Binding DisplayLabel}" />
                    <TextBlock Text="{Binding Summary}" />
                    <Button Content="{Binding ActionLabel}"
                            Tag="{Binding Mode=OneTime}" />
                    <HyperlinkButton Tag="{Binding Mode=OneTime}" />
                </StackPanel>
            </Grid>
        </DataTemplate>
        """;

    /// <summary>
    /// These are parsed during type initialization. If either string fails to load, the first use
    /// of the class throws TypeInitializationException.
    /// </summary>
    private static readonly DataTemplate SegmentItemTemplate = LoadTemplate(SegmentItemTemplateXaml);
    private static readonly DataTemplate SubjectItemTemplate = LoadTemplate(SubjectItemTemplateXaml);

    private readonly EditorHeader.GetProductionIdDelegate getProductionId;
    private readonly EditorHeader.EnsureProductionSavedDelegate ensureProductionSaved;
    private readonly Func<Microsoft.UI.Xaml.Window?> getOwnerWindow;
    private readonly Action<string> showStatus;
    private readonly Action onSegmentSelectionChanged;
    private readonly Func<LongVideoRuleTemplate> getTemplate;
    private readonly Func<LongVideoContinuityPlan?> getPlan;
    private readonly DiagnosticsEventLog eventLog;
    /// <summary>
    /// These collections are readonly and are never replaced. Bindings to the matching properties
    /// therefore keep pointing at the same instances.
    /// </summary>
    private readonly ObservableCollection<LongVideoSegmentItem> segmentSelectionItems = [];
    private readonly ObservableCollection<LongVideoSubjectItem> supplementalSubjectItems = [];
    private readonly ObservableCollection<LongVideoReferenceImageItem> lookReferenceImageItems = [];
    private readonly List<Guid> selectedSegmentIdsBeforeModeEnter = [];

    public LongVideoWorkspace()
    {
        // InitializeComponent runs first so that the control's XAML is in place before any
        // collection events can fire.
        InitializeComponent();
        // The subscription is made while the collection is still empty, so every later add, remove
        // or reset reaches the handler.
        SegmentSelectionItems.CollectionChanged += OnSegmentSelectionItemsChanged;
    }

    /// <summary>
    /// This returns the field directly rather than a copy. Callers and bindings change the same
    /// collection that the handler watches.
    /// </summary>
    public ObservableCollection<LongVideoSegmentItem> SegmentSelectionItems => segmentSelectionItems;

    public ObservableCollection<LongVideoSubjectItem> SupplementalSubjectItems => supplementalSubjectItems;

    public ObservableCollection<LongVideoReferenceImageItem> LookReferenceImageItems => lookReferenceImageItems;

    public event PropertyChangedEventHandler? PropertyChanged;

    private static DataTemplate LoadTemplate(string xaml)
    {
        // XamlReader.Load returns an object, and the cast throws if the root element is not a
        // DataTemplate. Both strings above are rooted in one.
        return (DataTemplate)XamlReader.Load(xaml);
    }
}
