namespace AIVideoStudio.Core.Services;

public sealed partial record ModelPortraitJob
{
    /// <summary>A digital human that reuses an existing head-shoulder result and makes only the full body.</summary>
    public bool BodyOnly { get; init; }

    /// <summary>A digital human whose head-shoulder stage is done can go on to its body stage.</summary>
    public bool CanStartDigitalHumanBody => IsDigitalHuman && Status == "AWAITING_BODY" && HeadResult is not null;
}
