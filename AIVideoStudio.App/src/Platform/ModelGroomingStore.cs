/*
 * Keeps a per-model catalogue of board images in a JSON file keyed by asset id, with the board
 * files themselves copied into the same directory. Lookups read the file, drop entries whose board
 * is not usable, and return the newest by CreatedAt. Save and SyncAsync merge into the catalogue
 * under one lock and rewrite it whole. Remote entries arrive from SyncAsync as metadata only, and
 * their boards are fetched later by EnsureBoardAsync. MatchesHash checks each board against its
 * SHA-256 and records a hash it has confirmed in a ".sha256" file beside the image.
 */
using AIVideoStudio.Core.Services;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;

namespace AIVideoStudio.App.Platform;

public static class ModelGroomingStore
{
    /// <summary>
    /// Serializes the load, modify and SaveAll sequence so two writers cannot overwrite each
    /// other's changes; ResolveForShootAsync reads the catalogue without taking it.
    /// </summary>
    private static readonly object Gate = new();
    /// <summary>
    /// Recomputed on each access from AppPaths.RootDirectory, so it follows that value if it
    /// changes.
    /// </summary>
    private static string Root => Path.Combine(AppPaths.RootDirectory, "model-cache", "model-grooming");
    private static string StateFile => Path.Combine(Root, "model-grooming.json");

    public static IReadOnlyList<ModelGroomingAsset> List(string modelId)
    {
        if (string.IsNullOrWhiteSpace(modelId)) return Array.Empty<ModelGroomingAsset>();
        // Remote entries are listed even when their board file is absent, because the board can
        // still be downloaded; local entries need the file on disk.
        lock (Gate) return Load().Values.Where(asset => asset.ModelId == modelId && (asset.Remote || File.Exists(asset.BoardPath))).OrderByDescending(asset => asset.CreatedAt).ToArray();
    }

    public static ModelGroomingAsset? GetForStyle(string modelId, string styleId)
    {
        if (string.IsNullOrWhiteSpace(modelId) || string.IsNullOrWhiteSpace(styleId)) return null;
        // Unlike List, this requires the board file to exist, so remote entries whose board has
        // not been downloaded yet are skipped. The styleId is compared exactly, without the
        // trimming Save applies.
        lock (Gate) return Load().Values.Where(asset => asset.ModelId == modelId && string.Equals(asset.StyleId, styleId, StringComparison.Ordinal) && File.Exists(asset.BoardPath)).OrderByDescending(asset => asset.CreatedAt).FirstOrDefault();
    }

    public static ModelGroomingAsset? GetDefault(string modelId)
    {
        if (string.IsNullOrWhiteSpace(modelId)) return null;
        lock (Gate) return Load().Values.Where(asset => asset.ModelId == modelId && asset.IsDefault && File.Exists(asset.BoardPath)).OrderByDescending(asset => asset.CreatedAt).FirstOrDefault();
    }

    public static ModelGroomingAsset? Get(string assetId)
    {
        if (string.IsNullOrWhiteSpace(assetId)) return null;
        // Returns null both for an unknown id and for an entry whose board file is gone.
        lock (Gate) return Load().TryGetValue(assetId, out var asset) && File.Exists(asset.BoardPath) ? asset : null;
    }

    public static ModelGroomingAsset? FindEquivalent(string modelId, string? styleId, string boardPath, string description)
    {
        // Uses the same match as the de-duplication in Save. The hash is computed before taking
        // the lock by reading the whole file, and the matched entry's own board file is not
        // checked for existence.
        if (string.IsNullOrWhiteSpace(modelId) || !File.Exists(boardPath)) return null;
        // A blank style becomes null so it matches entries saved without a style.
        var normalizedStyle = string.IsNullOrWhiteSpace(styleId) ? null : styleId.Trim();
        var normalizedDescription = (description ?? "").Trim();
        // Convert.ToHexString gives uppercase hex; the comparison below ignores case, so lowercase
        // hashes from the cloud still match.
        var hash = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(boardPath)));
        lock (Gate)
            return Load().Values
                .Where(asset => asset.ModelId == modelId
                    && string.Equals(asset.StyleId, normalizedStyle, StringComparison.Ordinal)
                    && string.Equals(asset.Sha256, hash, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(asset.Description, normalizedDescription, StringComparison.Ordinal))
                .OrderByDescending(asset => asset.CreatedAt).FirstOrDefault();
    }

    public static ModelGroomingAsset Save(string modelId, string? styleId, string styleName, string boardPath, string description, string? sourceCropPath, bool isDefault, string? assetId = null, bool remote = false)
    {
        // Both checks run before the lock, so invalid input never touches the catalogue.
        if (string.IsNullOrWhiteSpace(modelId)) throw new ArgumentException("缺少模特 ID。", nameof(modelId));
        if (!File.Exists(boardPath)) throw new FileNotFoundException("妆发色板不存在。", boardPath);
        lock (Gate)
        {
            Directory.CreateDirectory(Root);
            var normalizedStyle = string.IsNullOrWhiteSpace(styleId) ? null : styleId.Trim();
            var normalizedDescription = (description ?? "").Trim();
            var hash = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(boardPath)));
            // throwOnError makes a corrupt catalogue abort the save instead of being replaced by a
            // file holding only this asset.
            var all = Load(throwOnError: true);
            // 同模特 + 同造型 + 同内容已存在 → 视为同一份，更新而非新增，避免反复保存生成重复条目。
            ModelGroomingAsset? existing = null;
            if (!string.IsNullOrWhiteSpace(assetId)) all.TryGetValue(assetId, out existing);
            // An explicit assetId is reused as the match only when it belongs to the same model;
            // otherwise the content match below decides.
            if (existing is not null && existing.ModelId != modelId) existing = null;
            existing ??= all.Values
                .Where(asset => asset.ModelId == modelId
                    && string.Equals(asset.StyleId, normalizedStyle, StringComparison.Ordinal)
                    && string.Equals(asset.Sha256, hash, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(asset.Description, normalizedDescription, StringComparison.Ordinal))
                .OrderByDescending(asset => asset.CreatedAt).FirstOrDefault();
            // The id is the given assetId if one was passed, else the matched entry's id, else a
            // new 32-hex-digit GUID.
            var id = !string.IsNullOrWhiteSpace(assetId) ? assetId!
                : existing?.AssetId;
            if (string.IsNullOrWhiteSpace(id)) id = Guid.NewGuid().ToString("N");
            var extension = Path.GetExtension(boardPath);
            if (string.IsNullOrWhiteSpace(extension)) extension = ".png";
            // For example, id "7f3a" with board "look.jpg" gives "board-7f3a.jpg" inside Root.
            var destinationBoard = Path.Combine(Root, $"board-{id}{extension}");
            // Re-saving a board that already sits at its stored path would otherwise copy the file
            // onto itself.
            if (!SamePath(boardPath, destinationBoard)) File.Copy(boardPath, destinationBoard, true);
            // Keeps the earlier source crop when no new readable one is given.
            var destinationSource = existing?.SourceCropPath ?? "";
            if (!string.IsNullOrWhiteSpace(sourceCropPath) && File.Exists(sourceCropPath))
            {
                var sourceExtension = Path.GetExtension(sourceCropPath);
                if (string.IsNullOrWhiteSpace(sourceExtension)) sourceExtension = ".jpg";
                destinationSource = Path.Combine(Root, $"source-{id}{sourceExtension}");
                if (!SamePath(sourceCropPath, destinationSource)) File.Copy(sourceCropPath, destinationSource, true);
            }
            // Clears the default flag on this model's other entries first, so the asset written
            // below is the model's only default.
            if (isDefault)
                foreach (var key in all.Where(pair => pair.Value.ModelId == modelId && pair.Value.IsDefault).Select(pair => pair.Key).ToArray())
                    all[key] = all[key] with { IsDefault = false };
            // CreatedAt is kept from the matched entry so updates do not reorder lists, and the
            // Remote flag stays set once any save had it.
            var asset = new ModelGroomingAsset(id, modelId, normalizedStyle, (styleName ?? "").Trim(), destinationBoard,
                hash, normalizedDescription, existing?.CreatedAt ?? DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                isDefault, destinationSource, remote || (existing?.Remote ?? false), "image/png");
            all[id] = asset;
            SaveAll(all);
            return asset;
        }
    }

    /// <summary>
    /// Compares resolved absolute paths without regard to case, so relative and absolute forms of
    /// one file count as equal.
    /// </summary>
    private static bool SamePath(string left, string right) => string.Equals(Path.GetFullPath(left), Path.GetFullPath(right), StringComparison.OrdinalIgnoreCase);

    public static void Remove(string assetId)
    {
        if (string.IsNullOrWhiteSpace(assetId)) return;
        lock (Gate)
        {
            var all = Load(throwOnError: true);
            // An unknown id returns without rewriting the catalogue.
            if (!all.Remove(assetId, out var asset)) return;
            // File deletion failures are ignored; the entry is removed from the catalogue anyway.
            try { if (File.Exists(asset.BoardPath)) File.Delete(asset.BoardPath); } catch { }
            try { if (!string.IsNullOrWhiteSpace(asset.SourceCropPath) && File.Exists(asset.SourceCropPath)) File.Delete(asset.SourceCropPath); } catch { }
            SaveAll(all);
        }
    }

    /// <summary>
    /// Every entry of the model is rewritten with IsDefault true only for assetId; if assetId is
    /// not one of them, the model ends up with no default.
    /// </summary>
    public static void SetDefault(string modelId, string assetId)
    {
        lock (Gate)
        {
            var all = Load(throwOnError: true);
            foreach (var key in all.Where(pair => pair.Value.ModelId == modelId).Select(pair => pair.Key).ToArray())
                all[key] = all[key] with { IsDefault = pairIsDefault(key, assetId) };
            SaveAll(all);
        }
        static bool pairIsDefault(string key, string target) => key == target;
    }

    public static async Task SyncAsync(CloudModelLibraryClient client, LibraryModel model, Action<string>? log, CancellationToken cancellationToken = default)
    {
        // PUBLIC models are not synced. The remote list is fetched before taking the lock, since a
        // lock block cannot span an await.
        if (model.Scope == "PUBLIC") return;
        var remote = await client.ListGroomingAsync(model, cancellationToken);
        lock (Gate)
        {
            Directory.CreateDirectory(Root);
            var existing = Load(throwOnError: true);
            var remoteIds = remote.Select(x => x.AssetId).ToHashSet(StringComparer.Ordinal);
            foreach (var item in remote)
            {
                var source = existing.TryGetValue(item.AssetId, out var current) ? current : null;
                // A local source crop is carried over only if the file still exists; cloud items
                // bring none.
                var localSource = source is not null && !string.IsNullOrWhiteSpace(source.SourceCropPath) && File.Exists(source.SourceCropPath) ? source.SourceCropPath : "";
                // The extension is derived from the MIME text: png, then webp, otherwise jpg.
                var ext = item.BoardMime.Contains("png", StringComparison.OrdinalIgnoreCase) ? ".png" : item.BoardMime.Contains("webp", StringComparison.OrdinalIgnoreCase) ? ".webp" : ".jpg";
                // The current board is reused only if its stored hash equals the cloud hash and
                // the file really hashes to it.
                var boardUsable = source is not null && string.Equals(source.Sha256, item.BoardSha256, StringComparison.OrdinalIgnoreCase) && MatchesHash(source.BoardPath, item.BoardSha256);
                var shortHash = string.IsNullOrWhiteSpace(item.BoardSha256) ? "nohash" : item.BoardSha256[..Math.Min(12, item.BoardSha256.Length)];
                // Otherwise the path names where EnsureBoardAsync will store the download, e.g.
                // asset "42" with hash "ABCDEF0123456789…" gives "board-42-ABCDEF012345.png".
                var boardPath = boardUsable && source is not null ? source.BoardPath : Path.Combine(Root, $"board-{item.AssetId}-{shortHash}{ext}");
                existing[item.AssetId] = new ModelGroomingAsset(item.AssetId, model.ModelId,
                    string.IsNullOrWhiteSpace(item.StyleId) ? null : item.StyleId, item.StyleName ?? "",
                    boardPath, item.BoardSha256, item.Description ?? "", item.CreatedAt, item.IsDefault, localSource, true, item.BoardMime);
            }
            // Drops this model's remote entries that the cloud no longer lists; local-only entries
            // are kept.
            foreach (var missing in existing.Where(pair => pair.Value.ModelId == model.ModelId && pair.Value.Remote && !remoteIds.Contains(pair.Key)).Select(pair => pair.Key).ToArray())
                existing.Remove(missing);
            SaveAll(existing);
        }
        log?.Invoke($"模特妆发：已从云端同步 {remote.Count} 条资产元数据（{model.Name}，色板按需下载）。");
    }

    public static async Task<ModelGroomingAsset?> ResolveForShootAsync(CloudModelLibraryClient? client, LibraryModel? model, string? modelId, string? styleId, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(modelId)) return null;
        // The style match is tried first, then the newest default, so a style with no entry falls
        // back to the default board.
        var all = Load().Values.Where(asset => asset.ModelId == modelId && (asset.Remote || File.Exists(asset.BoardPath))).ToArray();
        var asset = all.Where(item => !string.IsNullOrWhiteSpace(styleId) && string.Equals(item.StyleId, styleId, StringComparison.Ordinal)).OrderByDescending(item => item.CreatedAt).FirstOrDefault()
            ?? all.Where(item => item.IsDefault).OrderByDescending(item => item.CreatedAt).FirstOrDefault();
        if (asset is null) return null;
        // A verified local board is returned as is; otherwise only a remote entry with a client
        // and model can be downloaded.
        if (MatchesHash(asset.BoardPath, asset.Sha256)) return asset;
        if (client is null || model is null || !asset.Remote) return null;
        var path = await EnsureBoardAsync(client, model, asset, cancellationToken);
        // Returns a copy pointing at the downloaded file; EnsureBoardAsync has already stored that
        // path in the catalogue.
        return string.IsNullOrWhiteSpace(path) ? null : asset with { BoardPath = path, Remote = true };
    }
    public static async Task<string> EnsureBoardAsync(CloudModelLibraryClient client, LibraryModel model, ModelGroomingAsset asset, CancellationToken cancellationToken)
    {
        // Returns null for a local entry with no valid board, so callers must check the result.
        if (MatchesHash(asset.BoardPath, asset.Sha256)) return asset.BoardPath;
        if (!asset.Remote) return null!;
        var boardMime = string.IsNullOrWhiteSpace(asset.BoardMime) ? "image/png" : asset.BoardMime;
        var remote = new ModelGroomingRemote(
            AssetId: asset.AssetId,
            ModelStableId: model.ModelId,
            StyleId: asset.StyleId ?? "",
            StyleName: asset.StyleName,
            BoardSha256: asset.Sha256,
            BoardMime: boardMime,
            Description: asset.Description,
            IsDefault: asset.IsDefault,
            CreatedAt: asset.CreatedAt,
            UpdatedAt: asset.CreatedAt);
        var downloaded = await client.GroomingBoardAsync(model, remote, cancellationToken);
        // The download is verified before anything is copied into the store.
        if (!MatchesHash(downloaded, asset.Sha256))
            throw new InvalidDataException("云端妆发色板与元数据 SHA256 不一致，已停止使用这张旧图。");
        // 以「assetId + SHA256」命名并整图落盘后再切换路径，避免资产覆盖出现新老图混算。
        var extension = Path.GetExtension(downloaded);
        if (string.IsNullOrWhiteSpace(extension))
            extension = boardMime.Contains("png", StringComparison.OrdinalIgnoreCase) ? ".png" : ".jpg";
        var shortHash = string.IsNullOrWhiteSpace(asset.Sha256) ? "nohash" : asset.Sha256[..Math.Min(12, asset.Sha256.Length)];
        var destination = Path.Combine(Root, $"board-{asset.AssetId}-{shortHash}{extension}");
        lock (Gate)
        {
            Directory.CreateDirectory(Root);
            if (!MatchesHash(destination, asset.Sha256))
            {
                // Copying to a unique temp name, verifying it, then moving it into place means the
                // destination only ever holds a fully verified image.
                var temp = destination + ".tmp-" + Guid.NewGuid().ToString("N");
                try
                {
                    File.Copy(downloaded, temp, true);
                    if (!MatchesHash(temp, asset.Sha256))
                        throw new InvalidDataException("下载的妆发色板 SHA256 校验失败，未写入缓存。");
                    File.Move(temp, destination, true);
                    // 哈希随文件旁的标记文件缓存，避免前台按钮反复整图 SHA256。
                    try { File.WriteAllText(destination + ".sha256", asset.Sha256); } catch { }
                }
                finally
                {
                    // Removes the temp file if the copy or the check failed.
                    try { if (File.Exists(temp)) File.Delete(temp); } catch { }
                }
            }
            // Read without throwOnError: if the catalogue is unreadable the entry is not found and
            // nothing is saved, so the file is not overwritten.
            var all = Load();
            if (all.TryGetValue(asset.AssetId, out var current))
            {
                // Only updates an entry that still exists, so an asset removed during the download
                // is not brought back.
                all[asset.AssetId] = current with { BoardPath = destination, Sha256 = asset.Sha256, Remote = true };
                SaveAll(all);
            }
        }
        return destination;
    }

    private static bool MatchesHash(string path, string expected)
    {
        // A missing file never matches, while an empty expected hash accepts any existing file.
        if (!File.Exists(path)) return false;
        if (string.IsNullOrWhiteSpace(expected)) return true;
        try
        {
            var marker = path + ".sha256";
            // 标记文件缓存哈希，避免前台 UI 每次都整图 SHA256 重算。
            if (File.Exists(marker) && string.Equals(File.ReadAllText(marker).Trim(), expected, StringComparison.OrdinalIgnoreCase))
                return true;
            // Full hash, used when the marker is missing or differs; a match then writes the
            // marker so the next call can skip the hash.
            var actual = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path)));
            if (!string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase)) return false;
            File.WriteAllText(marker, expected);
            return true;
        }
        catch { return false; }
    }

    private static Dictionary<string, ModelGroomingAsset> Load(bool throwOnError = false)
    {
        try
        {
            if (!File.Exists(StateFile)) return new(StringComparer.Ordinal);
            // An unreadable or corrupt state file is treated as an empty store for reading; callers
            // about to save over it load with throwOnError, so they fail instead of wiping it.
            var loaded = JsonSerializer.Deserialize<Dictionary<string, ModelGroomingAsset>>(File.ReadAllText(StateFile)) ?? new(StringComparer.Ordinal);
            foreach (var key in loaded.Keys.ToArray())
            {
                var asset = loaded[key];
                // Entries stored with a blank BoardMime are given "image/png" on load.
                if (string.IsNullOrWhiteSpace(asset.BoardMime)) loaded[key] = asset with { BoardMime = "image/png" };
            }
            return loaded;
        }
        catch when (!throwOnError) { return new(StringComparer.Ordinal); }
    }

    private static void SaveAll(Dictionary<string, ModelGroomingAsset> all)
    {
        Directory.CreateDirectory(Root);
        // Writes to a temp file and moves it over the catalogue, so a failed write leaves the
        // previous file intact; the fixed temp name relies on callers holding Gate.
        var temp = StateFile + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));
        File.Move(temp, StateFile, true);
    }
}
