namespace AIVideoStudio.Core.Services;

/// <summary>A style photo handed to a creative direction as reference: its content hash and type, and where it lies.</summary>
public sealed record ShootReferenceImage(
    string? StyleId,
    string Sha256,
    string MediaType,
    string Path,
    string? PhotoId,
    string? Summary,
    string? Role);
