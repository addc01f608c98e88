namespace AIVideoStudio.Core.Services;

public sealed partial class CloudManagedJob
{
    /// <summary>Unix seconds of the cloud's last sync of the job; 0 before the first.</summary>
    public long UpdatedAt { get; set; }

    /// <summary>An address where the job's diagnostics can be read, when the cloud keeps them.</summary>
    public string? DiagnosticRef { get; set; }

    /// <summary>The job's input materials as the cloud recorded them, before they are archived as assets.</summary>
    public List<string> MaterialRefs { get; set; } = [];
}
