using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

/// <summary>Which background references show people, remembered per image so that each is detected once.</summary>
public static class ReferenceBackgroundFaceCache
{
    /// <summary>
    /// The images that show at least one face. Each image's face count is kept in
    /// <paramref name="cacheDirectory"/> under a key of its path, size and write time, so only new or
    /// changed images go to <paramref name="detect"/>; <paramref name="detected"/> says how many did.
    /// </summary>
    public static IReadOnlyList<string> ClassifyWithFaces(Func<string, IReadOnlyList<FaceBox>> detect, string cacheDirectory,
        IReadOnlyList<string> images, out int detected)
    {
        Directory.CreateDirectory(cacheDirectory);
        detected = 0;
        var withFaces = new List<string>();
        foreach (var image in images)
        {
            var file = new FileInfo(image);
            var key = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{file.FullName}|{file.Length}|{file.LastWriteTimeUtc.Ticks}")));
            var entry = Path.Combine(cacheDirectory, key[..32] + ".faces");
            if (!File.Exists(entry) || !int.TryParse(File.ReadAllText(entry), NumberStyles.None, CultureInfo.InvariantCulture, out var faces))
            {
                faces = detect(image).Count;
                File.WriteAllText(entry, faces.ToString(CultureInfo.InvariantCulture));
                detected++;
            }
            if (faces > 0) withFaces.Add(image);
        }
        return withFaces;
    }
}
