namespace AIVideoStudio.Core.Services;

/// <summary>One exact image an outfit is prepared from: its id in the session, the SHA-256 of its bytes, the file, and the product view it shows when known.</summary>
public sealed record StyleOutfitImage(string Id, string Sha256, string Path, string? View);
