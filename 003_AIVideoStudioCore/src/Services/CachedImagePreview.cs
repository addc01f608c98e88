namespace AIVideoStudio.Core.Services;

/// <summary>A preview decoded ahead of time, off the UI thread, waiting to be turned into an image source.</summary>
public sealed record CachedImagePreview(ImagePreview Preview);
