using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>A reference photo of a style, with the state of its analysis and accessory extraction.</summary>
public sealed record StyleLibraryPhoto
{
    public string PhotoId { get; init; } = "";
    public string Sha256 { get; init; } = "";
    public string Hash => Sha256;
    public string Mime { get; init; } = "image/jpeg";
    /// <summary>Accessory extraction: PENDING, QUEUED, PROCESSING, SUCCEEDED, FAILED…</summary>
    public string Status { get; init; } = "PENDING";
    public string? JobId { get; init; }
    public string? Error { get; init; }
    /// <summary>Style analysis: QUEUED, RUNNING, SUCCEEDED, FAILED…; null before any.</summary>
    public string? AnalysisStatus { get; init; }
    public string? AnalysisStage { get; init; }
    public string? AnalysisError { get; init; }
    public int? AnalysisElapsedSeconds { get; init; }
    public string Summary { get; init; } = "";
    public string? Caption { get; init; }
    public string? DifferenceSummary { get; init; }
    public JsonElement Traits { get; init; }
    public IReadOnlyList<string> AttributeLines { get; init; } = [];
    public string? AspectRatio { get; init; }
    /// <summary>Pixel size of the original, such as "1080×1440"; null for old data.</summary>
    public string? SourceSize { get; init; }
    public string? SourceJobId { get; init; }
    public int ProfileVersion { get; init; }
    public int PromptVersion { get; init; }
    public int? BeautyIntensity { get; init; }
    public int V4ValueCount { get; init; }
    public int V4UnknownCount { get; init; }
    public string[] V4SyntaxConflicts { get; init; } = [];
    /// <summary>full and/or half: which framings the photo may stand for.</summary>
    public IReadOnlyList<string> ReferenceScopes { get; init; } = [];
    /// <summary>The roles the user set; empty means the service's defaults.</summary>
    public IReadOnlyList<string> ReferenceRoles { get; init; } = [];
    /// <summary>The roles in force: the set ones, or the defaults less the ignored ones.</summary>
    public IReadOnlyList<string> EffectiveReferenceRoles { get; init; } = [];
    public IReadOnlyList<string> IgnoredReferenceRoles { get; init; } = [];
    public IReadOnlyList<string> AllowedBackgroundIds { get; init; } = [];
    /// <summary>The photo was set aside as a background source.</summary>
    public bool Discarded { get; init; }
    /// <summary>Inline previews (data: URLs), when the service sends them.</summary>
    public string? ImageDataUrl { get; init; }
    public string? ThumbnailDataUrl { get; init; }
    /// <summary>The hash of its small version, when the service has made one.</summary>
    public string? Thumb { get; init; }
    /// <summary>The accessories extracted from this photo.</summary>
    public IReadOnlyList<StyleLibraryItem> Items { get; init; } = [];
}
