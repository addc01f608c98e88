namespace AIVideoStudio.Core.Services;

/// <summary>
/// An AI portrait (AI 模特) job of the account as the cloud reports it. Status runs QUEUED → GENERATING →
/// SUCCEEDED or FAILED; a digital human stops at AWAITING_BODY after its head-shoulder stage. ABANDONED
/// marks a job whose wait this device gave up.
/// </summary>
public sealed partial record ModelPortraitJob
{
    public string JobId { get; init; } = "";
    public string Status { get; init; } = "";
    public string? Stage { get; init; }
    public string? Error { get; init; }
    public string? Name { get; init; }
    public string Gender { get; init; } = "FEMALE";
    /// <summary>"preserve" keeps the face of the uploaded photo; "new" designs a new person from it.</summary>
    public string IdentityMode { get; init; } = "preserve";
    public bool PortraitAuthorized { get; init; }
    public string? AppearancePrompt { get; init; }
    public long CreatedAt { get; init; }
    public bool Saved { get; init; }
    public bool IsDigitalHuman { get; init; }
    /// <summary>What a digital-human job was asked to make.</summary>
    public DigitalHumanSpec? DigitalHuman { get; init; }
    public PortraitImage? Result { get; init; }
    public PortraitImage? HeadResult { get; init; }

    /// <summary>Any status other than a final one counts as still running, so an unknown one is never resubmitted.</summary>
    public bool IsPending => Status is not ("SUCCEEDED" or "FAILED" or "AWAITING_BODY" or "ABANDONED");

    /// <summary>A digital human whose body stage failed after its head was made can retry the body alone.</summary>
    public bool CanRetryDigitalHumanBody => IsDigitalHuman && Status == "FAILED" && HeadResult is not null;

    public sealed record PortraitImage(string Sha256, string Mime);
}
