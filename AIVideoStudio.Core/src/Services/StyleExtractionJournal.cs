using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The pending <see cref="StyleExtractionSubmission"/> of each style, one JSON file per style under
/// <c>directory/&lt;session&gt;/</c>, so that a request whose answer was lost is confirmed again
/// under its own key instead of being submitted twice. A request holds at most
/// <c>maxPhotos</c> photos.
/// </summary>
public sealed class StyleExtractionJournal(string directory, string session, int maxPhotos)
{
    private string FileOf(string styleId) => Path.Combine(directory, Name(session), Name(styleId) + ".json");

    private static string Name(string value) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(value)))[..32];

    public async Task<StyleExtractionSubmission?> ReadAsync(string styleId, CancellationToken cancellationToken)
    {
        var path = FileOf(styleId);
        if (!File.Exists(path)) return null;
        try
        {
            await using var stream = File.OpenRead(path);
            var submission = await JsonSerializer.DeserializeAsync<StyleExtractionSubmission>(stream, CloudHttp.Json, cancellationToken);
            return submission?.StyleId == styleId ? submission : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public async Task WriteAsync(StyleExtractionSubmission submission, CancellationToken cancellationToken)
    {
        if (submission.PhotoIds.Length == 0 || submission.PhotoIds.Length > maxPhotos)
            throw new ArgumentException($"一次请求需 1 至 {maxPhotos} 张照片。", nameof(submission));
        var path = FileOf(submission.StyleId);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        await File.WriteAllTextAsync(temporary, JsonSerializer.Serialize(submission, CloudHttp.Json), cancellationToken);
        File.Move(temporary, path, overwrite: true);
    }

    /// <summary>Forgets the style's request, only when it is still the one with <paramref name="key"/>.</summary>
    public async Task ClearAsync(string styleId, string key, CancellationToken cancellationToken)
    {
        if ((await ReadAsync(styleId, cancellationToken))?.Key == key) File.Delete(FileOf(styleId));
    }
}
