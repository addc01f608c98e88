namespace AIVideoStudio.Core.Services;

/// <summary>What a confirmed talking-replica video is made with: its template, inputs, voice, model and the quote it was confirmed at.</summary>
public sealed class WorkflowTemplateSnapshot
{
    public string TemplateId { get; init; } = "";
    public string? WorkflowMode { get; init; }
    public Dictionary<string, string?> Inputs { get; init; } = [];
    public string? SelectedVoiceId { get; init; }
    public string? TargetLanguage { get; init; }
    public string AudioSource { get; init; } = "";
    public string? SelectedModelName { get; init; }
    public string? SelectedExecutionBackend { get; init; }
    public string? OutputType { get; init; }
    public WorkflowQuote? Quote { get; init; }
}
