namespace AIVideoStudio.Core.Services;

/// <summary>What the cover step of a style may do now.</summary>
public static class StyleCoverDecision
{
    /// <summary>
    /// <see cref="Model"/> says whether the cover can stand for the style as it is: null without a
    /// cover, or for a cover record that does not carry its image's hash and so must be made again.
    /// </summary>
    public sealed record Decision(string State, bool? Model, StyleCover? Imported)
    {
        public bool CanGenerate => State != StyleCoverState.Running;
        public bool CanPublish => State == StyleCoverState.HasCover && Model == true;
    }

    public static Decision Evaluate(StyleLibraryStyle style) =>
        StyleCoverGenerationRegistry.For(style.StyleId) is not null ? new(StyleCoverState.Running, null, style.Cover)
        : style.Cover is { } cover ? new(StyleCoverState.HasCover, cover.Sha256.Length == 64 ? true : null, cover)
        : new(StyleCoverState.Pending, null, null);
}
