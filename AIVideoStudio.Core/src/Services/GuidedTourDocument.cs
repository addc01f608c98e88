namespace AIVideoStudio.Core.Services;

/// <summary>One identity's guide state: whether the first-run invitation was dismissed, and each tour's progress.</summary>
public sealed class GuidedTourDocument
{
    public bool InvitationDismissed { get; set; }
    public Dictionary<string, GuidedTourProgress> Tours { get; set; } = [];
}
