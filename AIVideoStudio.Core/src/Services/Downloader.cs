namespace AIVideoStudio.Core.Services;

/// <summary>Downloads a file to disk through a ".part" file, reporting progress as a fraction (-1 while the size is unknown).</summary>
public static class Downloader
{
    public static async Task DownloadAsync(HttpClient http, Uri url, string path, IProgress<double>? progress,
        CancellationToken cancellationToken)
    {
        // GetFullPath gives a bare file name a directory to create.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var partial = path + ".part";
        // Ending this block closes the .part stream, so it can be renamed.
        using (var response = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
        {
            response.EnsureSuccessStatusCode();
            var total = response.Content.Headers.ContentLength;
            await using var source = await response.Content.ReadAsStreamAsync(cancellationToken);
            await using var target = File.Create(partial);
            var buffer = new byte[81920];
            long done = 0;
            // Starts at -1 when the length is unknown and stays there.
            progress?.Report(total > 0 ? 0 : -1);
            int read;
            while ((read = await source.ReadAsync(buffer, cancellationToken)) > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                done += read;
                if (total > 0) progress?.Report((double)done / total.Value);
            }
        }
        // The target is replaced only after the whole body has been written.
        File.Move(partial, path, overwrite: true);
    }
}
