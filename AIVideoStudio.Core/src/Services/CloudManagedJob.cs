namespace AIVideoStudio.Core.Services;

/// <summary>A generation job as the cloud keeps it for the account that ran it (and for its main account).</summary>
public sealed partial class CloudManagedJob
{
    /// <summary>A prompt that was sent to the upstream provider.</summary>
    public sealed record UpstreamPrompt(string? TaskId, string Prompt, bool Truncated, long CreatedAt, string Source);

    public string JobId { get; set; } = "";
    public string Title { get; set; } = "";
    /// <summary>"image", "video", "ootd", …</summary>
    public string? TaskKind { get; set; }
    /// <summary>"pending", "running", "completed" or "failed".</summary>
    public string Status { get; set; } = "";
    public string? Error { get; set; }
    public string? Prompt { get; set; }
    /// <summary>Unix seconds.</summary>
    public long CreatedAt { get; set; }
    public long? CompletedAt { get; set; }
    public int BilledCent { get; set; }
    public int AccountId { get; set; }
    public string? AccountEmail { get; set; }
    public int? SubaccountId { get; set; }
    public string? SubaccountName { get; set; }
    /// <summary>Run by the main account itself rather than one of its subaccounts.</summary>
    public bool IsMainIdentity { get; set; }
    /// <summary>Filled by the job's detail; a list page leaves it empty.</summary>
    public List<CloudJobAsset> Assets { get; set; } = [];
    public List<UpstreamPrompt> UpstreamPrompts { get; set; } = [];
}
