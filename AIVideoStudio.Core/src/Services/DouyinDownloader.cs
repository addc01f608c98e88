namespace AIVideoStudio.Core.Services;

/// <summary>
/// Saves a sniffed video URL as an mp4 in the downloads folder, sending the page's Referer, cookies
/// and user agent; the file is written under a .part name and renamed once it is complete.
/// </summary>
public sealed class DouyinDownloader(HttpClient http, Action<string>? log)
{
    public async Task<string> DownloadAsync(string url, string directory, string fileStem,
        IReadOnlyDictionary<string, string> headers, IProgress<double>? progress, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        // Without validation, so cookie and user-agent strings go through as given.
        foreach (var (name, value) in headers) request.Headers.TryAddWithoutValidation(name, value);
        // Returns once the headers arrive, so the body is streamed to disk rather than buffered.
        using var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"视频下载失败：{(int)response.StatusCode} {response.ReasonPhrase}", null, response.StatusCode);
        // A text or JSON body is a web page, such as a login wall, not video. A missing content
        // type is let through.
        if (response.Content.Headers.ContentType?.MediaType is { } type && (type.StartsWith("text/") || type.Contains("json")))
            throw new InvalidDataException("视频地址返回的是网页而不是视频（可能需要先在内置浏览器里登录）。");
        Directory.CreateDirectory(directory);
        var path = FreePath(directory, SafeStem(fileStem));
        var part = path + ".part";
        var total = response.Content.Headers.ContentLength;
        long received = 0;
        try
        {
            await using (var input = await response.Content.ReadAsStreamAsync(cancellationToken))
            await using (var output = File.Create(part))
            {
                var buffer = new byte[81920];
                int read;
                while ((read = await input.ReadAsync(buffer, cancellationToken)) > 0)
                {
                    await output.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                    received += read;
                    // Progress is reported only when the length is known and is capped at 1 if
                    // more arrives than announced.
                    if (total > 0) progress?.Report(Math.Min(1, received / (double)total));
                }
            }
            // An empty body fails, so no zero-byte mp4 is left behind.
            if (received == 0) throw new InvalidDataException("视频地址没有返回内容。");
            // Without overwrite, this throws if the target appeared meanwhile, and the catch then
            // removes the .part file.
            File.Move(part, path);
        }
        catch
        {
            File.Delete(part);
            throw;
        }
        log?.Invoke($"视频已保存：{path}（{received} 字节）");
        return path;
    }

    /// <summary>The stem without characters Windows refuses in file names, at most 80 characters; "video" when nothing is left.</summary>
    private static string SafeStem(string stem)
    {
        // The Windows characters are added explicitly because other platforms report only a few
        // invalid characters.
        var invalid = Path.GetInvalidFileNameChars().Concat(['\\', '/', ':', '*', '?', '"', '<', '>', '|']).ToHashSet();
        var cleaned = new string(stem.Select(ch => invalid.Contains(ch) || char.IsControl(ch) ? '_' : ch).ToArray()).Trim(' ', '.', '_');
        // Trailing spaces and dots are trimmed again after cutting to 80. The leading trim means
        // the cut can never leave the stem empty.
        return cleaned.Length == 0 ? "video" : cleaned[..Math.Min(cleaned.Length, 80)].TrimEnd(' ', '.');
    }

    private static string FreePath(string directory, string stem)
    {
        var path = Path.Combine(directory, stem + ".mp4");
        // Gives clip.mp4, then clip (2).mp4, clip (3).mp4 and so on.
        for (var index = 2; File.Exists(path); index++) path = Path.Combine(directory, $"{stem} ({index}).mp4");
        return path;
    }
}
