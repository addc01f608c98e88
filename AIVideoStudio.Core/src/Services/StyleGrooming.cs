namespace AIVideoStudio.Core.Services;

/// <summary>The fixed hair-and-makeup board of a style, taken from one of its photos.</summary>
public sealed record StyleGrooming
{
    public string Sha256 { get; init; } = "";
    public string Mime { get; init; } = "image/png";
    public string PhotoId { get; init; } = "";
    public string Description { get; init; } = "";
    public long UpdatedAt { get; init; }
}
