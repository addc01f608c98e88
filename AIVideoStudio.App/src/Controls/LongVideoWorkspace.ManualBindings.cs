/*
 * Keeps this workspace control's visible state in step with its project and settings view models
 * by copying values into named elements in code, without XAML bindings. Nothing is wired until the
 * Loading event runs InitializeBindings. After that, assigning Project or raising PropertyChanged
 * for Project or Settings moves the change subscription to the current object and reapplies its
 * values. Every project property change reapplies the whole project snapshot, while settings
 * changes are narrowed to the resolution index, which is pushed into the combo box and read back
 * from it. Click handlers forward to request methods on the project or raise the workspace's own
 * request events for the host.
 */
using AIVideoStudio.App.Pages;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System;
using System.ComponentModel;
using Windows.Storage.Pickers;
using static AIVideoStudio.App.Services;

namespace AIVideoStudio.App.Controls;

public sealed partial class LongVideoWorkspace : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Starts as null despite its type; ApplyProjectValues tolerates that, but the click handlers
    /// dereference it, so a project must be assigned before the user can click.
    /// </summary>
    private LongVideoWorkspaceViewModel _project = null!;

    /// <summary>
    /// Stored only through SetLaneDetectionServiceFactory; passing null clears it.
    /// </summary>
    private Func<ILongVideoAiVideoService>? _laneDetectionServiceFactory;

    /// <summary>
    /// Set once at loading and never reset. It also gates the combo box handler, so selection
    /// changes before loading never write into Settings.
    /// </summary>
    private bool _bindingsInitialized;
    /// <summary>
    /// The object whose PropertyChanged is currently hooked, kept so the handler can be detached
    /// when Project is replaced and the old view model stops driving this control.
    /// </summary>
    private INotifyPropertyChanged? _trackedProject;
    private INotifyPropertyChanged? _trackedSettings;

    public LongVideoWorkspace()
    {
        InitializeComponent();
        // Listens to its own notifications so that assigning Project leads straight to rebinding.
        PropertyChanged += Workspace_PropertyChanged;
        ResolutionComboBox.SelectionChanged += ResolutionComboBox_SelectionChanged;
        // Loading can fire again when the control re-enters the tree; the flag in
        // InitializeBindings makes repeats do nothing.
        Loading += (_, _) => InitializeBindings();
    }

    public void SetLaneDetectionServiceFactory(Func<ILongVideoAiVideoService>? factory)
        => _laneDetectionServiceFactory = factory;

    public LongVideoWorkspaceViewModel Project
    {
        get => _project;
        // Raises the notification even when the same instance is assigned, which re-subscribes and
        // reapplies every value.
        set
        {
            _project = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Project)));
        }
    }

    /// <summary>
    /// The setter raises no notification, so a replacement after loading is picked up only when a
    /// Settings change notification is raised.
    /// </summary>
    public SettingsViewModel Settings { get; set; } = null!;
    public event Action? RequestEditReviewComposition;
    public event Action? RequestOpenFinalOutput;
    public event Action? RequestClearSelection;
    public event PropertyChangedEventHandler? PropertyChanged;

    private void InitializeBindings()
    {
        if (_bindingsInitialized)
            return;

        // The flag is set before applying settings, so the combo box SelectionChanged raised by
        // ApplySettingsValues writes the same index back into Settings.
        _bindingsInitialized = true;
        UpdateProjectBindings();
        UpdateSettingsBindings();
    }

    private void Workspace_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (!_bindingsInitialized)
            return;

        switch (e.PropertyName)
        {
            // A null or empty property name means every property may have changed, so both sides
            // are refreshed.
            case null or "":
                UpdateProjectBindings();
                UpdateSettingsBindings();
                break;
            case nameof(Project):
                UpdateProjectBindings();
                break;
            case nameof(Settings):
                UpdateSettingsBindings();
                break;
        }
    }

    private void UpdateProjectBindings()
    {
        // Detaching before attaching keeps exactly one subscription, even when the same project is
        // assigned twice.
        if (_trackedProject is not null)
            _trackedProject.PropertyChanged -= Project_PropertyChanged;

        _trackedProject = Project as INotifyPropertyChanged;

        if (_trackedProject is not null)
            _trackedProject.PropertyChanged += Project_PropertyChanged;

        ApplyProjectValues();
    }

    private void Project_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        => ApplyProjectValues();

    /// <summary>
    /// Copies every displayed value, whatever property changed. Null strings become empty text, and
    /// a null project leaves the controls as they are.
    /// </summary>
    private void ApplyProjectValues()
    {
        var project = Project;
        if (project is null)
            return;

        // The element shown when something is absent gets the "Invert" parameter while its
        // counterpart does not, so each pair is fed opposite readings of the same flag; with
        // HasPlan false, EmptyPlanPanel takes the inverted result and PlanPanel the plain one.
        EmptyPlanPanel.Visibility = ToVisibility(project.HasPlan, "Invert");
        PlanPanel.Visibility = ToVisibility(project.HasPlan);
        PlanContentGrid.Visibility = ToVisibility(project.HasPlan);

        AnalysisIdentityText.Text = project.AnalysisIdentityLabel ?? string.Empty;
        IdentityWarningBorder.Visibility = ToVisibility(project.HasIdentityWarning);
        MissingLookBorder.Visibility = ToVisibility(project.HasMissingLook);
        GenerationStatusText.Text = project.GenerationStatus ?? string.Empty;
        // List sources are reassigned on every refresh, including when the collection instance has
        // not changed.
        SegmentsList.ItemsSource = project.Segments;
        LookWarningTextBlock.Text = project.LookWarningText ?? string.Empty;
        IdentityWarningTextBlock.Text = project.IdentityWarningText ?? string.Empty;
        PlanSummaryText.Text = project.PlanSummary ?? string.Empty;

        ReferenceVideoDurationText.Text = project.ReferenceVideoDurationLabel ?? string.Empty;
        FooterReferenceVideoDurationText.Text = project.ReferenceVideoDurationLabel ?? string.Empty;
        ImageCountText.Text = project.ImageCountLabel ?? string.Empty;
        PanelImageCountText.Text = project.ImageCountLabel ?? string.Empty;

        ImagesReadyDot.Visibility = ToVisibility(project.HasImages);
        ImagesMissingDot.Visibility = ToVisibility(project.HasImages, "Invert");

        ReferenceVideoReadyDot.Visibility = ToVisibility(project.HasReferenceVideo);
        ReferenceVideoMissingDot.Visibility = ToVisibility(project.HasReferenceVideo, "Invert");
        ReferenceVideoDropGrid.Visibility = ToVisibility(project.HasReferenceVideo, "Invert");
        ReferenceVideoActionsPanel.Visibility = ToVisibility(project.HasReferenceVideo);
        RemoveReferenceVideoButton.Visibility = ToVisibility(project.HasReferenceVideo);
        EmptyReferenceVideoGrid.Visibility = ToVisibility(project.HasReferenceVideo, "Invert");
        ReferenceVideoInfoGrid.Visibility = ToVisibility(project.HasReferenceVideo);
        OpenReferenceVideoButton.Visibility = ToVisibility(project.HasReferenceVideo);

        AnalysisSummaryText.Text = project.AnalysisSummary ?? string.Empty;
        AnalysisBadgeTextBlock.Text = project.AnalysisBadgeText ?? string.Empty;
        EditNarrationButton.IsEnabled = project.CanEditNarration;
        NarrationSummaryText.Text = project.NarrationSummary ?? string.Empty;
        AccessoriesText.Text = project.AccessoriesLabel ?? string.Empty;

        OpenFinalOutputButton.Visibility = ToVisibility(project.HasFinalOutput);
        // The tooltip is set whether or not the button is visible, so it is already current when
        // HasFinalOutput turns true.
        ToolTipService.SetToolTip(OpenFinalOutputButton, project.FinalOutputLabel);

        SelectionBorder.Visibility = ToVisibility(project.HasSelection);
        NoSelectionPanel.Visibility = ToVisibility(project.HasSelection, "Invert");

        BackgroundActionButton.Content = project.BackgroundActionLabel;
        RemoveBackgroundLink.Visibility = ToVisibility(project.HasBackground);
        BackgroundPlaceholderIcon.Visibility = ToVisibility(project.HasBackground, "Invert");
        BackgroundImage.Visibility = ToVisibility(project.HasBackground);
        BackgroundSummaryText.Text = project.BackgroundSummary ?? string.Empty;
        // The path is handed to AsyncImage instead of setting the image source here; a null path
        // is passed through unchanged.
        AsyncImage.SetPath(BackgroundImage, project.BackgroundImagePath);

        SubjectsSummaryText.Text = project.SubjectsSummary ?? string.Empty;
        SubjectsSummaryText.Visibility = ToVisibility(project.HasSubjects, "Invert");
        SubjectsList.ItemsSource = project.Subjects;

        IdentityActionButton.Content = project.IdentityActionLabel;
        ClearIdentityLink.Visibility = ToVisibility(project.HasIdentity);
        IdentityPlaceholderIcon.Visibility = ToVisibility(project.HasIdentity, "Invert");
        IdentityImage.Visibility = ToVisibility(project.HasIdentity);
        IdentitySummaryText.Text = project.IdentitySummary ?? string.Empty;
        AsyncImage.SetPath(IdentityImage, project.IdentityImagePath);

        ImagesList.ItemsSource = project.Images;
        SelectedImageRoleText.Text = project.SelectedImageRole ?? string.Empty;
        AsyncImage.SetPath(SelectedImage, project.SelectedImagePath);

        ReferenceVideoNameText.Text = project.ReferenceVideoLabel ?? string.Empty;
        ReferenceVideoMetaText.Text = project.ReferenceVideoMetaLabel ?? string.Empty;

        // Both IsActive and Visibility follow IsBusy, so the ring neither spins hidden nor stands
        // visible while idle.
        BusyRing.IsActive = project.IsBusy;
        BusyRing.Visibility = ToVisibility(project.IsBusy);

        AnalyzeButton.Content = project.AnalyzeButtonText;
        AnalyzeButton.IsEnabled = project.CanAnalyze;
        GenerateButton.Content = project.GenerateButtonText;
        GenerateButton.IsEnabled = project.CanGenerate;
        SegmentCountText.Text = project.SegmentCountLabel ?? string.Empty;
    }

    private void UpdateSettingsBindings()
    {
        if (_trackedSettings is not null)
            _trackedSettings.PropertyChanged -= Settings_PropertyChanged;

        _trackedSettings = Settings as INotifyPropertyChanged;

        if (_trackedSettings is not null)
            _trackedSettings.PropertyChanged += Settings_PropertyChanged;

        ApplySettingsValues();
    }

    /// <summary>
    /// Only the resolution index is shown from settings, so other property names are ignored; a
    /// null or empty name still refreshes.
    /// </summary>
    private void Settings_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(SettingsViewModel.VideoResolutionIndex))
            ApplySettingsValues();
    }

    private void ApplySettingsValues()
    {
        if (Settings is null)
            return;

        // Setting SelectedIndex raises SelectionChanged only when the index differs, and the
        // handler then writes the same value back. The resulting settings notification reapplies
        // an equal index, so the loop stops there.
        ResolutionComboBox.SelectedIndex = Settings.VideoResolutionIndex;
    }

    private void ResolutionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Before loading, or with no settings object, user selections are not stored anywhere.
        if (_bindingsInitialized && Settings is not null)
            Settings.VideoResolutionIndex = ResolutionComboBox.SelectedIndex;
    }

    /// <summary>
    /// Looks up the "BoolToVisibility" converter in the control's own resources first and falls
    /// back to the application resources, so a local definition overrides the app-wide one. The
    /// parameter goes to the converter unchanged.
    /// </summary>
    private Visibility ToVisibility(bool value, string? parameter = null)
    {
        object? converter = null;
        if (!Resources.TryGetValue("BoolToVisibility", out converter))
            Application.Current.Resources.TryGetValue("BoolToVisibility", out converter);

        return (Visibility)((IValueConverter)converter!).Convert(value, typeof(Visibility), parameter!, null!);
    }

    /// <summary>
    /// Each of these handlers only forwards to the matching request method on the current project;
    /// the view model decides what the action does.
    /// </summary>
    private void AnalyzeVideo_Click(object sender, RoutedEventArgs e)
        => Project.RequestAnalyze();

    private void BrowseImage_Click(object sender, RoutedEventArgs e)
        => Project.RequestBrowseImage();

    private void SuppressImage_Click(object sender, RoutedEventArgs e)
        => Project.RequestSuppressImage();

    private void BrowseVideo_Click(object sender, RoutedEventArgs e)
        => Project.RequestBrowseVideo();

    private void RemoveVideo_Click(object sender, RoutedEventArgs e)
        => Project.RequestRemoveVideo();

    private void OpenVideo_Click(object sender, RoutedEventArgs e)
        => Project.RequestPreviewVideo();

    private void BrowseBackground_Click(object sender, RoutedEventArgs e)
        => Project.RequestBrowseBackground();

    private void GenerateBackground_Click(object sender, RoutedEventArgs e)
        => Project.RequestGenerateBackground();

    private void RemoveBackground_Click(object sender, RoutedEventArgs e)
        => Project.RequestRemoveBackground();

    private void BrowseOfficialIdentity_Click(object sender, RoutedEventArgs e)
        => Project.RequestBrowseOfficialIdentity();

    private void PreviewOfficialIdentity_Click(object sender, RoutedEventArgs e)
        => Project.RequestPreviewOfficialIdentity();

    private void ClearOfficialIdentity_Click(object sender, RoutedEventArgs e)
        => Project.RequestClearOfficialIdentity();

    private void BrowseReferenceVideo_Click(object sender, RoutedEventArgs e)
        => Project.RequestBrowseReferenceVideo();

    private void OpenReferenceVideo_Click(object sender, RoutedEventArgs e)
        => Project.RequestOpenReferenceVideo();

    private void RemoveReferenceVideo_Click(object sender, RoutedEventArgs e)
        => Project.RequestRemoveReferenceVideo();

    private void MockIdentity_Click(object sender, RoutedEventArgs e)
        => Project.RequestMockModeratedIdentity();

    private void Generate_Click(object sender, RoutedEventArgs e)
        => Project.RequestGenerate();

    /// <summary>
    /// These three actions are raised as events for the host instead of going to the project; when
    /// no host has subscribed, a click does nothing.
    /// </summary>
    private void OpenFinalOutput_Click(object sender, RoutedEventArgs e)
        => RequestOpenFinalOutput?.Invoke();

    private void ClearSelection_Click(object sender, RoutedEventArgs e)
        => RequestClearSelection?.Invoke();

    private void EditReviewComposition_Click(object sender, RoutedEventArgs e)
        => RequestEditReviewComposition?.Invoke();
}
