namespace AIVideoStudio.Core.Services;

/// <summary>
/// An analysis or accessory-extraction request of a style, kept until the service has confirmed
/// it: <see cref="Key"/> is its idempotency key, so the same request is resent rather than a new one made.
/// </summary>
public sealed record StyleExtractionSubmission(string StyleId, string[] PhotoIds, string Key, int DepthVersion,
    int? ExpectedPriceCent, string? RetryFromJobId)
{
    public string BatchId => Key;
    public int? AnalysisPriceCent => ExpectedPriceCent;
}
