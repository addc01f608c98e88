namespace AIVideoStudio.Core.Services;

/// <summary>Chooses the style photo that shows the body a shoot should follow.</summary>
public static class BodyReferenceSelector
{
    public sealed record Selection(BodyReferenceKind Kind, BodyReferenceCandidate? Candidate, string Reason);

    /// <summary>The photos that may stand for a framing (their reference scopes), less those set aside.</summary>
    public static IReadOnlyList<BodyReferenceCandidate> FromStylePhotos(IReadOnlyList<StyleLibraryPhoto> photos, IReadOnlyCollection<string>? preferredIds) =>
        photos.Where(photo => !photo.Discarded && photo.ReferenceScopes.Count > 0)
            .Select(photo => new BodyReferenceCandidate(photo.PhotoId, photo.ReferenceScopes.Contains("full"),
                preferredIds?.Contains(photo.PhotoId) == true))
            .ToList();

    /// <summary>A full-body photo, preferred ones first; else a half-body one; else none, the style shows no person.</summary>
    public static Selection Select(IReadOnlyList<BodyReferenceCandidate> candidates)
    {
        var ordered = candidates.OrderByDescending(candidate => candidate.Preferred).ToList();
        if (ordered.FirstOrDefault(candidate => candidate.FullBody) is { } full)
            return new(BodyReferenceKind.FullBody, full, "全身参考图");
        return ordered.FirstOrDefault() is { } half
            ? new(BodyReferenceKind.HalfBody, half, "只有半身参考图")
            : new(BodyReferenceKind.Headless, null, "参考图里没有人物");
    }
}
