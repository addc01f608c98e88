namespace AIVideoStudio.Core.Services;

/// <summary>A file of a cloud job: an input the user gave or an output the job made.</summary>
public sealed class CloudJobAsset
{
    public string Id { get; set; } = "";
    /// <summary>"image", "video", "audio" or "avatar".</summary>
    public string Kind { get; set; } = "";
    /// <summary>What the file is to the job, as shown, such as "生成结果" or "模特参考".</summary>
    public string Role { get; set; } = "";
    /// <summary>"ready" once the file can be downloaded.</summary>
    public string Status { get; set; } = "";
    public string? Error { get; set; }
    public string FileName { get; set; } = "";
    public long Bytes { get; set; }
    /// <summary>Length of a video or audio file as the cloud recorded it.</summary>
    public double? Seconds { get; set; }
    public string? Url { get; set; }
    public string? DownloadUrl { get; set; }
    /// <summary>For a board output: the images it was composed of.</summary>
    public List<string> ImageAssetIds { get; set; } = [];
    /// <summary>Where the file was last downloaded to on this machine.</summary>
    public string? LocalPath { get; set; }
    /// <summary>Length measured from the downloaded file.</summary>
    public double? DurationSeconds { get; set; }
}
