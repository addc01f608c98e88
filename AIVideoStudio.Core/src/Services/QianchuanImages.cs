namespace AIVideoStudio.Core.Services;

/// <summary>Downloads a product's original images, numbered in the order they are asked for.</summary>
public static class QianchuanImages
{
    public sealed record Download(string Path);

    /// <summary>Saves <paramref name="url"/> as <paramref name="directory"/>/NN.ext; null when the download fails or is not an image.</summary>
    public static async Task<Download?> DownloadAsync(HttpClient http, string directory, string url, int index, CancellationToken ct)
    {
        try
        {
            using var response = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
            var type = response.Content.Headers.ContentType?.MediaType ?? "";
            if (!response.IsSuccessStatusCode || !type.StartsWith("image/", StringComparison.OrdinalIgnoreCase)) return null;
            var extension = type.ToLowerInvariant() switch
            {
                "image/png" => ".png",
                "image/webp" => ".webp",
                "image/gif" => ".gif",
                _ => ".jpg",
            };
            Directory.CreateDirectory(directory);
            var path = System.IO.Path.Combine(directory, index.ToString("00") + extension);
            await using (var file = File.Create(path))
                await response.Content.CopyToAsync(file, ct);
            return new Download(path);
        }
        catch (HttpRequestException)
        {
            return null;
        }
    }
}
