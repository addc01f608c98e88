namespace AIVideoStudio.Core.Services;

/// <summary>A storyboard frame the cloud made; <see cref="Index"/> is its shot, from 0.</summary>
public sealed record ProductVideoImage(int Index, string? Url, string? ImageId, string CaptionCn = "");
