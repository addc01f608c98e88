namespace AIVideoStudio.Core.Services;

/// <summary>The outcome of an update check: a newer release, none, or a failure with its message.</summary>
public sealed record UpdateCheckResult(bool Succeeded, ClientRelease? Release, string Message)
{
    public bool HasUpdate => Succeeded && Release is not null;
}
