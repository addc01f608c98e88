namespace AIVideoStudio.Core.Services;

/// <summary>
/// Checks a file the user picked before any of it is extracted and sent to the cloud: a plain
/// local file, not too large, whose header is an audio or video container.
/// </summary>
public static class FastCloudFileSecurity
{
    public sealed record Inspection(string Path, string? Problem);

    private const long MaximumBytes = 4L * 1024 * 1024 * 1024;

    public static async Task<Inspection> InspectAsync(string path, CancellationToken cancellationToken)
    {
        var file = new FileInfo(path);
        if (!file.Exists) return new Inspection(path, "文件不存在。");
        if (file.LinkTarget is not null || file.Attributes.HasFlag(FileAttributes.ReparsePoint))
            return new Inspection(path, "不能使用快捷方式或链接文件，请选择原文件。");
        if (file.Length > MaximumBytes) return new Inspection(path, "文件超过 4 GB，请先剪短。");
        var header = new byte[12];
        await using (var stream = file.OpenRead())
            await stream.ReadAtLeastAsync(header, header.Length, throwOnEndOfStream: false, cancellationToken);
        return new Inspection(path, IsMediaContainer(header) ? null : "不是可识别的音频或视频文件。");
    }

    /// <summary>Throws <see cref="FastCloudFileRejectedException"/> when the inspection found a problem.</summary>
    public static void StopIfUnsafe(Inspection inspection)
    {
        if (inspection.Problem is { } problem) throw new FastCloudFileRejectedException(problem);
    }

    private static bool IsMediaContainer(byte[] h) =>
        Ascii(h, 4, "ftyp")                                                    // MP4, MOV, M4A
        || h[0] == 0x1A && h[1] == 0x45 && h[2] == 0xDF && h[3] == 0xA3        // MKV, WebM
        || Ascii(h, 0, "RIFF") && (Ascii(h, 8, "AVI ") || Ascii(h, 8, "WAVE"))
        || Ascii(h, 0, "ID3") || h[0] == 0xFF && (h[1] & 0xE0) == 0xE0         // MP3, AAC
        || Ascii(h, 0, "fLaC") || Ascii(h, 0, "OggS")
        || h[0] == 0x30 && h[1] == 0x26 && h[2] == 0xB2 && h[3] == 0x75;      // WMV, WMA

    private static bool Ascii(byte[] bytes, int at, string text) =>
        text.Select((c, i) => bytes[at + i] == c).All(match => match);
}
