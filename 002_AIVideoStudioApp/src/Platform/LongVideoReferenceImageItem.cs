namespace AIVideoStudio.App.Platform;

/// <summary>A look reference image listed in the long-video workspace.</summary>
public sealed class LongVideoReferenceImageItem;
