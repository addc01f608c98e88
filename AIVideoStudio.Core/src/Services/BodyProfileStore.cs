using System.Security.Cryptography;
using System.Text.Json;
using AIVideoStudio.Core.Models;
using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Body proportions of reference photos, measured once per image content and kept in
/// cache/body-profiles.json under the data folder.
/// </summary>
public static class BodyProfileStore
{
    private static readonly object Gate = new();

    private static string FilePath => Path.Combine(AppPaths.RootDirectory, "cache", "body-profiles.json");

    /// <summary>
    /// The metrics of the one person in <paramref name="imagePath"/>; null when the photo shows no single
    /// person, cannot be read, or no face locator is available (<paramref name="faces"/> or <see cref="HeadCrop.Faces"/>).
    /// </summary>
    public static ShootBodyMetrics? Resolve(string imagePath, IFaceBoxLocator? faces)
    {
        if (!File.Exists(imagePath)) return null;
        var key = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(imagePath)));
        lock (Gate)
            if (Load().TryGetValue(key, out var known)) return known;
        if ((faces ?? HeadCrop.Faces) is not { } locator) return null;
        var boxes = locator.Locate(imagePath);
        using var codec = SKCodec.Create(imagePath);
        if (boxes.Count != 1 || codec is null || boxes[0].Height <= 0) return null;
        var face = boxes[0];
        var height = (double)codec.Info.Height;
        var metrics = new ShootBodyMetrics(Math.Round(face.Height / height, 4), Math.Round((height - face.Top) / face.Height, 2));
        lock (Gate)
        {
            var all = Load();
            all[key] = metrics;
            SettingsStore.WriteAtomic(FilePath, stream => JsonSerializer.Serialize(stream, all));
        }
        return metrics;
    }

    private static Dictionary<string, ShootBodyMetrics> Load()
    {
        try
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, ShootBodyMetrics>>(File.ReadAllText(FilePath)) ?? []
                : [];
        }
        catch (JsonException)
        {
            return [];
        }
    }
}
