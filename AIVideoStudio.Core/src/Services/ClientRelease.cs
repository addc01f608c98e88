namespace AIVideoStudio.Core.Services;

/// <summary>A published client version, as the cloud's release list gives it.</summary>
public sealed class ClientRelease
{
    public string Version { get; init; } = "";
    public string DownloadUrl { get; init; } = "";
    public long SizeBytes { get; init; }
    /// <summary>SHA-256 of the setup file, hex.</summary>
    public string? Sha256 { get; init; }
    public string? Notes { get; init; }

    public string SizeDisplay => SizeBytes > 0 ? $"{SizeBytes / 1048576d:F1} MB" : "大小未知";
}
