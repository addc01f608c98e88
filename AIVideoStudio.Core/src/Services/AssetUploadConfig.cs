namespace AIVideoStudio.Core.Services;

/// <summary>
/// Where to put one reference file: PUT to <see cref="UploadEndpoint"/> with <see cref="Headers"/>
/// and read it back from <see cref="DownloadUrl"/>; an OSS ticket is instead mirrored by the relay.
/// </summary>
public sealed record AssetUploadConfig(bool IsOss, string? UploadEndpoint, string DownloadUrl, string? FileName,
    Dictionary<string, string> Headers);
