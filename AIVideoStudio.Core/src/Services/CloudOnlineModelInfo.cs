namespace AIVideoStudio.Core.Services;

/// <summary>A voice model the cloud offers, with the audit record of its reference-upload support and its feature flags.</summary>
public sealed class CloudOnlineModelInfo
{
    public Dictionary<string, string?> VoiceReferenceUploadAudit { get; init; } = [];
    public Dictionary<string, object?>? SupportedVoiceFeatures { get; init; }
}
