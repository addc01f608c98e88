namespace AIVideoStudio.Core.Services;

/// <summary>A product video project as the cloud shows it: its scripts, storyboard, video and prices.</summary>
public sealed record ProductVideoProjectView
{
    public string ProjectId { get; init; } = "";
    public string? Title { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public int DurationSeconds { get; init; }
    public List<ProductVideoScript> Scripts { get; init; } = [];
    public string? SelectedScriptId { get; init; }
    public ProductVideoPrices? Prices { get; init; }
    public ProductVideoStoryboard? Storyboard { get; init; }
    public ProductVideoRender? Video { get; init; }
}

public sealed record ProductVideoScript(string ScriptId, string Title, string Angle, string VideoSummaryCn, string SceneCn,
    List<ProductVideoShot> Shots);

/// <summary>Prices in cents: choosing a script, one storyboard frame, one second of video.</summary>
public sealed record ProductVideoPrices(int ScriptChooseCent, int ImageCent, int VideoPerSecondCent);

/// <summary>
/// The storyboard: its plan (frames, cost, whether a person photo is made first) and the frames made.
/// State is "", PLANNED, RUNNING, DONE or CANCELLED; Outdated: made from an older script or prompt.
/// </summary>
public sealed record ProductVideoStoryboard
{
    public string State { get; init; } = "";
    public int PlannedCount { get; init; }
    public int CostCent { get; init; }
    public string? Error { get; init; }
    public bool IdentityNeeded { get; init; }
    public bool IdentityProvided { get; init; }
    public string? IdentityUrl { get; init; }
    public bool Outdated { get; init; }
    public List<string> Captions { get; init; } = [];
    public List<ProductVideoImage> Images { get; init; } = [];
    public List<int> FailedIndexes { get; init; } = [];
}

/// <summary>The paid video: State is RUNNING, SUCCEEDED or FAILED; Url is relative to the cloud base.</summary>
public sealed record ProductVideoRender(string State, string? Url, string? Error, int Seconds);
