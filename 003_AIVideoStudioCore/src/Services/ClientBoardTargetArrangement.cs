namespace AIVideoStudio.Core.Services;

/// <summary>The target photos of a client board batch item, fetched from the upload store.</summary>
public static class ClientBoardTargetArrangement
{
    /// <summary>
    /// Downloads each object named on a line of <paramref name="targetList"/> (blank lines skipped)
    /// through the folder <paramref name="tempBase"/>, which the caller deletes, and keeps the files
    /// beside it as <c>&lt;tempBase&gt;.&lt;n&gt;.jpg</c> in list order. With
    /// <paramref name="dropDuplicates"/> a photo whose bytes an earlier line already gave is left out.
    /// </summary>
    public static async Task<string[]> DownloadAsync(string targetList, string tempBase, Func<string, Task<byte[]>> download,
        bool dropDuplicates)
    {
        var names = targetList.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (names.Length == 0) throw new InvalidOperationException("这个商品没有可用的目标图片。");
        Directory.CreateDirectory(tempBase);
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var files = new List<string>();
        foreach (var name in names)
        {
            var bytes = await download(name);
            if (bytes.Length == 0) throw new InvalidOperationException("目标图片下载为空：" + name);
            if (dropDuplicates && !seen.Add(Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(bytes)))) continue;
            var part = Path.Combine(tempBase, files.Count + ".part");
            await File.WriteAllBytesAsync(part, bytes);
            var target = $"{tempBase}.{files.Count}.jpg";
            File.Move(part, target, true);
            files.Add(target);
        }
        return [.. files];
    }
}
