namespace AIVideoStudio.Core.Services;

/// <summary>A background plate extracted from one of a style's photos.</summary>
public sealed record StyleBackground
{
    public string BackgroundId { get; init; } = "";
    /// <summary>The photo it was extracted from.</summary>
    public string PhotoId { get; init; } = "";
    public string Sha256 { get; init; } = "";
    public string Mime { get; init; } = "image/png";
    /// <summary>indoor, outdoor, studio…</summary>
    public string? Type { get; init; }
    public int Width { get; init; }
    public int Height { get; init; }
    public bool Active { get; init; }
    public long CreatedAt { get; init; }
}
