namespace AIVideoStudio.Core.Services;

/// <summary>The cover image of a style.</summary>
public sealed record StyleCover
{
    public string Sha256 { get; init; } = "";
    public string Mime { get; init; } = "image/png";
    public long UpdatedAt { get; init; }
}
