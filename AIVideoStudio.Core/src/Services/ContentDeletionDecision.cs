namespace AIVideoStudio.Core.Services;

/// <summary>The user's answer when asked to delete content.</summary>
public enum ContentDeletionDecision
{
    Keep,
    Delete,
}
