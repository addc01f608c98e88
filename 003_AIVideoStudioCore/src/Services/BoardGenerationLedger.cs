namespace AIVideoStudio.Core.Services;

/// <summary>Whether a board generation was already confirmed (and charged) by the user.</summary>
public static class BoardGenerationLedger
{
    /// <summary>
    /// A pending board request still standing for the same operation (the caller leaves failed ones
    /// out) was confirmed when it was sent; resuming it is not asked for again.
    /// </summary>
    public static bool Confirms(object? existing) => existing is not null;
}
