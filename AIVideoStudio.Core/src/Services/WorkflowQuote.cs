using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The confirmed price of a talking-replica video: what the cloud quoted (its fingerprint and the
/// model it resolved), what it was quoted for, and the audit lines that say how it came about.
/// </summary>
public sealed class WorkflowQuote
{
    public sealed record PriceAuditEntry(string Kind, string Label, string Detail, string? QuoteInputDigest, NetworkQuality? Network, DateTimeOffset At);

    public string Fingerprint { get; init; } = "";
    public string? ResolvedModelName { get; init; }
    public string? TargetLanguage { get; init; }
    public string? OutputType { get; init; }
    public string ScriptText { get; set; } = "";
    public string TemplateId { get; set; } = "";
    public string? SourceVideoPath { get; set; }
    public string? SelectedVoiceId { get; set; }
    public string? SelectedModelName { get; set; }
    public string? SelectedExecutionBackend { get; set; }
    public Dictionary<string, string?> Inputs { get; set; } = [];
    public List<PriceAuditEntry> PriceAudit { get; init; } = [];

    public void AddPriceAuditEntry(string kind, string label, string detail, string? quoteInputDigest = null, NetworkQuality? networkSnapshot = null) =>
        PriceAudit.Add(new PriceAuditEntry(kind, label, detail, quoteInputDigest, networkSnapshot, DateTimeOffset.Now));

    public WorkflowQuote Clone() => JsonSerializer.Deserialize<WorkflowQuote>(JsonSerializer.SerializeToUtf8Bytes(this))!;
}
