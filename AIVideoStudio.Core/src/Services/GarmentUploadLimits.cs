namespace AIVideoStudio.Core.Services;

/// <summary>What the garment library accepts as an uploaded photo.</summary>
public static class GarmentUploadLimits
{
    public const long MaxImageBytes = 20L * 1024 * 1024;
    public const long MaxVideoBytes = 200L * 1024 * 1024;

    private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".webp"];

    /// <summary>Throws when the file is missing, of a kind the asset type does not take, empty or too large.</summary>
    public static void ValidateFile(string path, string assetType)
    {
        var file = new FileInfo(path);
        if (!file.Exists) throw new FileNotFoundException("找不到要上传的文件。", path);
        var video = assetType == "VIDEO";
        var extension = file.Extension.ToLowerInvariant();
        if (video ? extension != ".mp4" : !ImageExtensions.Contains(extension))
            throw new InvalidOperationException($"{file.Name} 不是支持的{(video ? "视频（MP4）" : "图片（JPG、PNG、WebP）")}。");
        if (file.Length == 0) throw new InvalidOperationException($"{file.Name} 是空文件。");
        var limit = video ? MaxVideoBytes : MaxImageBytes;
        if (file.Length > limit)
            throw new InvalidOperationException($"{file.Name} 超过 {limit / 1024 / 1024} MB，请压缩后再上传。");
    }
}
