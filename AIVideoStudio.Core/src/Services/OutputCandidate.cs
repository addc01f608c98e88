namespace AIVideoStudio.Core.Services;

/// <summary>A generated file offered for a style: the job that made it, the style, the local file and its extension.</summary>
public sealed record OutputCandidate(string JobId, string StyleId, string Path, string Extension);
