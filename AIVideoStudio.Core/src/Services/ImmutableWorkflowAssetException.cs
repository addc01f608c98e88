namespace AIVideoStudio.Core.Services;

/// <summary>A file a confirmed workflow step was made from has moved or changed since, so it can't be used as confirmed.</summary>
public sealed class ImmutableWorkflowAssetException(string message) : Exception(message);
