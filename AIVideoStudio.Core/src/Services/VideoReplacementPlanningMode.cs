namespace AIVideoStudio.Core.Services;

/// <summary>Whether the cloud plans how the materials replace the video's own, or follows the user's choices.</summary>
public enum VideoReplacementPlanningMode
{
    Automatic,
    Manual,
}
