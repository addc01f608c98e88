namespace AIVideoStudio.Core.Services;

/// <summary>A billed batch request journaled before it was sent, kept until its outcome is known.</summary>
public sealed class UnresolvedBatch
{
    public string BatchId { get; set; } = "";
    public string Operation { get; set; } = "";
    public string Path { get; set; } = "";
    public string MutationKey { get; set; } = "";
    public int ExpectedPrice { get; set; }
    public string RequestSha256 { get; set; } = "";
    public string Scope { get; set; } = "";
    public DateTimeOffset RecordedAt { get; set; }
    /// <summary>The entry as the journal stored it, fields this version doesn't know included.</summary>
    public string OriginalJson { get; set; } = "";
}
