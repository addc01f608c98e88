using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

/// <summary>
/// One product video on the page's rail: a local draft until its scripts are made, then a cloud
/// project. <see cref="Inputs"/> is null for a project this machine has no input record of.
/// </summary>
public sealed partial class ProductVideoSession : ObservableObject
{
    public string Key { get; init; } = Guid.NewGuid().ToString("N");
    public DateTimeOffset CreatedAt { get; init; } = DateTimeOffset.Now;
    public ProductVideoInputs? Inputs { get; set; }
    /// <summary>The finished video once downloaded.</summary>
    public string? LocalVideoPath { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasProject), nameof(Badge))]
    private string? _projectId;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsRunning), nameof(CanDelete), nameof(Title), nameof(Badge))]
    private ProductVideoProjectView? _view;

    public bool HasProject => ProjectId is not null;
    public bool IsRunning => View?.Storyboard?.State == "RUNNING" || View?.Video?.State == "RUNNING";
    /// <summary>The cloud refuses to delete a project while it is making something.</summary>
    public bool CanDelete => !IsRunning;
    public string Title => !string.IsNullOrWhiteSpace(View?.Title) ? View.Title
        : !string.IsNullOrWhiteSpace(Inputs?.Theme) ? Inputs.Theme : "新项目";
    public string Badge => IsRunning ? "生成中" : View?.Video?.State == "SUCCEEDED" ? "已成片" : HasProject ? "" : "草稿";
    public string Subtitle => CreatedAt.ToLocalTime().ToString("MM-dd HH:mm");

    /// <summary>Tells the rail card that the title may have changed with the inputs.</summary>
    public void RefreshTitle() => OnPropertyChanged(nameof(Title));
}

/// <summary>What a product video is made from, kept on this machine for its session.</summary>
public sealed record ProductVideoInputs
{
    public string Theme { get; init; } = "";
    public string Scene { get; init; } = "";
    public int ScriptStyleIndex { get; init; }
    public int VideoModeIndex { get; init; }
    public int DurationIndex { get; init; } = 1;
    public bool ReplicateReference { get; init; }
    public bool UseFirstFrame { get; init; } = true;
    public int FirstFrameFaceIndex { get; init; }
    public int IdentityModeIndex { get; init; }
    public string? IdentityPhotoPath { get; init; }
    public string? ReferenceVideoPath { get; init; }
    public string? BackgroundPath { get; init; }
    public string VideoResolution { get; init; } = "720p";
    public List<string> ProductImages { get; init; } = [];
    public List<string> MaterialPaths { get; init; } = [];
}
