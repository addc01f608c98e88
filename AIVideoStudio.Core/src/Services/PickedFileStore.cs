using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Local copies of picked files that the system gave no usable path for (cloud placeholders,
/// phones, the photo gallery): the picker's stream is copied under the data folder and that copy
/// is used instead.
/// </summary>
public static class PickedFileStore
{
    /// <summary>The file types the app's pickers offer; a copy keeps its type, so only these are taken.</summary>
    private static readonly HashSet<string> Extensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".jpg", ".jpeg", ".png", ".bmp", ".webp",
        ".mp4", ".mov", ".avi", ".m4v", ".mkv", ".webm",
        ".wav", ".mp3", ".m4a", ".ogg", ".oga", ".flac", ".aac", ".amr",
        ".txt", ".md", ".csv", ".docx", ".xlsx", ".xlsm", ".pptx", ".pdf", ".zip",
    };

    /// <summary>
    /// Copies <paramref name="stream"/> to RootDirectory/picked-files, named by its content so that
    /// picking the same file again reuses the copy.
    /// </summary>
    public static bool TryImportStream(string root, Stream stream, string fileType,
        [NotNullWhen(true)] out string? provided, [NotNullWhen(false)] out string? failure)
    {
        provided = null;
        if (!Extensions.Contains(fileType))
        {
            failure = $"不支持的文件类型（{fileType}）。";
            return false;
        }

        var directory = Directory.CreateDirectory(Path.Combine(root, "picked-files")).FullName;
        var temp = Path.Combine(directory, "~" + Guid.NewGuid().ToString("N") + ".part");
        try
        {
            using (var copy = File.Create(temp)) stream.CopyTo(copy);
            if (new FileInfo(temp).Length == 0)
            {
                failure = "文件是空的，可能还没有下载到本机。";
                return false;
            }
            byte[] hash;
            using (var read = File.OpenRead(temp)) hash = SHA256.HashData(read);
            provided = Path.Combine(directory, Convert.ToHexString(hash)[..32] + fileType.ToLowerInvariant());
            File.Move(temp, provided, overwrite: true);
            failure = null;
            return true;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            provided = null;
            failure = "无法复制到本地：" + error.Message;
            return false;
        }
        finally
        {
            File.Delete(temp);
        }
    }
}
