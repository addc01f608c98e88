namespace AIVideoStudio.Core.Services;

/// <summary>An OOTD video that could not be made; Reason is the stage that failed, as <see cref="OotdProviderFailureMapper"/> names it.</summary>
public sealed class OotdRenderFailure(string reason, string message, Exception? inner) : Exception(message, inner)
{
    public string Reason { get; } = reason;
}
