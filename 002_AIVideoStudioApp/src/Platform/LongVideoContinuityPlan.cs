namespace AIVideoStudio.App.Platform;

/// <summary>How a long video's segments join; the workspace only holds a source of one.</summary>
public sealed class LongVideoContinuityPlan;
