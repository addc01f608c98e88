using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The outfit session a look board was generated from, kept on this machine under the board's
/// asset id (<c>board-archive/&lt;scope&gt;/&lt;asset&gt;.json</c> in the cache folder), so that
/// photographs of the board wear exactly its outfit. An archive whose board image changed no longer
/// matches and is not used.
/// </summary>
public sealed record StyleOutfitBoardArchive(
    string GarmentId,
    string LookId,
    string AssetId,
    string ImageSha256,
    string IdentityPath,
    StyleOutfitInputs Inputs,
    StyleOutfitSession Session,
    string OutfitHash)
{
    /// <summary>The inputs of <paramref name="count"/> photographs of this board: its outfit frozen, only the shots to plan.</summary>
    public StyleOutfitInputs CreatePhotoInputs(int count) => Inputs with
    {
        ShotCount = count,
        Frozen = Session with { Shots = [] },
        FrozenOutfitHash = OutfitHash,
        RequireOutfitPlan = false,
        RequireGroomingPlan = false,
        FramingPlan = Enumerable.Repeat(PhotoFraming.Auto, count).ToArray(),
        ShotStyleSourceIds = null,
    };

    private static string PathOf(string cacheRoot, string scope, string assetId) =>
        Path.Combine(cacheRoot, "board-archive", Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(scope)))[..24].ToLowerInvariant(),
            string.Concat(assetId.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)) + ".json");

    public static async Task SaveAsync(string cacheRoot, string scope, string garmentId, string lookId, string assetId,
        string imagePath, StyleOutfitPreparedSession prepared, CancellationToken cancellationToken)
    {
        var archive = new StyleOutfitBoardArchive(garmentId, lookId, assetId,
            Convert.ToHexString(SHA256.HashData(await File.ReadAllBytesAsync(imagePath, cancellationToken))),
            prepared.IdentityPath, prepared.Inputs, prepared.Session, prepared.OutfitHash);
        var path = PathOf(cacheRoot, scope, assetId);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        await File.WriteAllTextAsync(temporary, JsonSerializer.Serialize(archive, StyleOutfitAuthoring.JsonOptions), cancellationToken);
        File.Move(temporary, path, true);
    }

    /// <summary>The archive of the board at <paramref name="boardPath"/>; null when none was kept or the file is not that board.</summary>
    public static async Task<StyleOutfitBoardArchive?> LoadAsync(string cacheRoot, string scope, string assetId, string boardPath,
        CancellationToken cancellationToken)
    {
        var path = PathOf(cacheRoot, scope, assetId);
        if (string.IsNullOrWhiteSpace(assetId) || !File.Exists(path) || !File.Exists(boardPath)) return null;
        StyleOutfitBoardArchive? archive;
        try
        {
            archive = JsonSerializer.Deserialize<StyleOutfitBoardArchive>(
                await File.ReadAllTextAsync(path, cancellationToken), StyleOutfitAuthoring.JsonOptions);
        }
        catch (JsonException) { return null; }
        var sha = Convert.ToHexString(SHA256.HashData(await File.ReadAllBytesAsync(boardPath, cancellationToken)));
        return archive is not null && archive.ImageSha256.Equals(sha, StringComparison.OrdinalIgnoreCase) ? archive : null;
    }
}
