namespace AIVideoStudio.App.View;

/// <summary>Whether a voice model's upload audit lets the user's own voice samples be uploaded to it.</summary>
public static class VoiceReferenceUploadCompatibility
{
    /// <summary>
    /// Ready once the audit passed; with <paramref name="in_"/> the whole proof must be there as well: the
    /// quality check, regression run and agent result, who answered and when, and every fingerprint and
    /// version it was audited against.
    /// </summary>
    public static bool IsReadyForCurrentUploadProof(string? status, string? qualityId, string? regressionFingerprint,
        string? agentResultId, string? auditRespondedAtUtc, string? auditResponderId, string? evidenceFingerprint,
        string? evidenceManifestFingerprint, string? auditedGameVersion, string? auditedSnapshotFingerprint,
        string? auditContentFingerprint, bool in_) =>
        status == "passed"
        && (!in_ || new[] { qualityId, regressionFingerprint, agentResultId, auditRespondedAtUtc, auditResponderId, evidenceFingerprint,
            evidenceManifestFingerprint, auditedGameVersion, auditedSnapshotFingerprint, auditContentFingerprint }
            .All(value => !string.IsNullOrWhiteSpace(value)));
}
