namespace AIVideoStudio.Core.Services;

/// <summary>A style photo that can show the body: whether it frames the whole figure, and whether the style prefers it.</summary>
public sealed record BodyReferenceCandidate(string PhotoId, bool FullBody, bool Preferred);
