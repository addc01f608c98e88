namespace AIVideoStudio.Core.Services;

/// <summary>The materials a talking-video command is started from.</summary>
public sealed record VideoWorkflowInput(string VideoPath, MediaInfo? Metadata, IReadOnlyList<string> PersonImages, IReadOnlyList<string> Images, string Theme);
