namespace AIVideoStudio.Core.Services;

/// <summary>A generation the cloud accepted, known by its job id until it finishes.</summary>
public sealed record CloudGeneration(string JobId);
