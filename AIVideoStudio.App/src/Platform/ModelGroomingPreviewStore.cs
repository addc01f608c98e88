using AIVideoStudio.Core.Services;
using System.Security.Cryptography;
using System.Text.Json;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// 一个模特可拥有多张“妆发 + 衣装”预览图（与造型一致，是命名本地缓存图，可吸色/重绘）。
/// 文件写到模特命名缓存目录下，随资产库备份；世界池不备份。
/// </summary>
public static class ModelGroomingPreviewStore
{
    private static string Root =>
        Path.Combine(AppPaths.RootDirectory, "model-cache", "model-grooming-previews");

    private static string StateFile => Path.Combine(Root, "previews.json");
    private static readonly object Gate = new();

    public static IReadOnlyList<ModelGroomingPreview> List(string modelId)
    {
        if (string.IsNullOrWhiteSpace(modelId)) return [];
        lock (Gate)
            return Load().Values
                .Where(item => item.ModelId == modelId && (item.Remote || File.Exists(item.Path)))
                .OrderByDescending(item => item.CreatedAt)
                .ToArray();
    }

    public static IReadOnlyList<ModelGroomingPreview> ListAll()
    {
        lock (Gate)
            return Load().Values
                .Where(item => item.Remote || File.Exists(item.Path))
                .OrderByDescending(item => item.CreatedAt)
                .ToArray();
    }

    public static async Task SyncAsync(CloudModelLibraryClient client, LibraryModel model, Action<string>? log, CancellationToken cancellationToken = default)
    {
        var remote = await client.ListLooksAsync(model, cancellationToken);
        lock (Gate)
        {
            Directory.CreateDirectory(Root);
            var all = LoadStrict();
            var ids = remote.Select(x => x.PreviewId).ToHashSet(StringComparer.Ordinal);
            foreach (var item in remote)
            {
                var extension = ExtensionForMime(item.ImageMime);
                // Only the first 12 characters of the hash go into the file name, so a changed
                // image gets a new file instead of overwriting one that may still be read; a blank
                // hash gives "nohash".
                var imageHashPrefix = string.IsNullOrWhiteSpace(item.ImageSha256) ? "nohash" : item.ImageSha256[..Math.Min(12, item.ImageSha256.Length)];
                var target = Path.Combine(Root, $"preview-{item.PreviewId}-{imageHashPrefix}{extension}");
                // An existing file is reused only when the stored hash equals the remote one and
                // the file on disk still matches it; otherwise the record points at the new
                // hash-named path, which may not exist until EnsureImageAsync fetches it.
                if (all.TryGetValue(item.PreviewId, out var existing) && string.Equals(existing.Sha256, item.ImageSha256, StringComparison.OrdinalIgnoreCase) && MatchesContentHash(existing.Path, item.ImageSha256))
                    target = existing.Path;
                all[item.PreviewId] = new ModelGroomingPreview(item.PreviewId, model.ModelId, model.Name,
                    string.IsNullOrWhiteSpace(item.AssetId) ? null : item.AssetId,
                    string.IsNullOrWhiteSpace(item.StyleId) ? null : item.StyleId, item.StyleName ?? "", target,
                    item.ImageSha256, item.Description ?? "", item.CreatedAt, true, item.ImageMime, model.Scope);
            }
            // Only remote records of this model that the cloud no longer lists are dropped; local
            // records and other models' entries are kept. Their image files are left on disk.
            foreach (var key in all.Where(pair => pair.Value.ModelId == model.ModelId && pair.Value.Remote && !ids.Contains(pair.Key)).Select(pair => pair.Key).ToArray())
                all.Remove(key);
            SaveAll(all);
        }
        // 同步时不批量下原图，预览图由 EnsureImageAsync 按需取。
        log?.Invoke($"模特妆发图：已从云端同步 {remote.Count} 条元数据（{model.Name}，原图按需下载）。");
    }

    /// <summary>按需取一张妆发原图到本地缓存（校验 sha256）。本地已存在直接返回路径。</summary>
    public static async Task<string?> EnsureImageAsync(CloudModelLibraryClient client, LibraryModel model, ModelGroomingPreview preview, CancellationToken cancellationToken = default)
    {
        if (MatchesContentHash(preview.Path, preview.Sha256)) return preview.Path;
        if (!preview.Remote) return null;

        var mime = string.IsNullOrWhiteSpace(preview.ImageMime) ? "image/jpeg" : preview.ImageMime;
        var dto = new ModelGroomingLookRemote(preview.PreviewId, model.ModelId, preview.AssetId ?? "", preview.StyleId ?? "", preview.StyleName,
            preview.Sha256, mime, preview.Description, preview.CreatedAt);
        var source = await client.LookImageAsync(model, dto, cancellationToken);
        // The downloaded file is checked before anything is copied, so a stale cloud image never
        // reaches the cache.
        if (!MatchesContentHash(source, preview.Sha256))
            throw new InvalidDataException("云端妆发图与元数据 SHA256 不一致，已停止使用这张旧图。");
        var extension = Path.GetExtension(source);
        if (string.IsNullOrWhiteSpace(extension)) extension = ExtensionForMime(mime);
        var hashPrefix = string.IsNullOrWhiteSpace(preview.Sha256) ? "nohash" : preview.Sha256[..Math.Min(12, preview.Sha256.Length)];
        var target = Path.Combine(Root, $"preview-{preview.PreviewId}-{hashPrefix}{extension}");
        lock (Gate)
        {
            Directory.CreateDirectory(Root);
            if (!MatchesContentHash(target, preview.Sha256))
            {
                // Copying to a unique temp name and then moving it means a reader never sees a
                // half-written target, and two copies running at once never share a temp file.
                var temp = target + ".tmp-" + Guid.NewGuid().ToString("N");
                try
                {
                    File.Copy(source, temp, true);
                    if (!MatchesContentHash(temp, preview.Sha256))
                        throw new InvalidDataException("下载的妆发图 SHA256 校验失败，未写入缓存。");
                    File.Move(temp, target, true);
                    WriteHash(target, preview.Sha256);
                }
                finally
                {
                    // The temp file is deleted on every path, including a failed hash check; a
                    // failed delete is ignored so it cannot hide the real exception.
                    try { if (File.Exists(temp)) File.Delete(temp); } catch { /* ignore */ }
                }
            }
            var all = LoadStrict();
            // The index is updated only if the record still exists, so a preview removed during
            // the download is not brought back.
            if (all.TryGetValue(preview.PreviewId, out var record))
            {
                all[preview.PreviewId] = record with { Path = target, Sha256 = preview.Sha256, Remote = true };
                SaveAll(all);
            }
        }
        return target;
    }

    private static bool MatchesContentHash(string path, string expected)
    {
        if (!File.Exists(path)) return false;
        // A blank expected hash counts as a match whenever the file exists.
        if (string.IsNullOrWhiteSpace(expected)) return true;
        try
        {
            // The ".sha256" marker next to the file lets a later check skip rereading and hashing
            // the whole image; it is rewritten after a successful full check.
            var marker = path + ".sha256";
            if (File.Exists(marker) && string.Equals(File.ReadAllText(marker).Trim(), expected, StringComparison.OrdinalIgnoreCase))
                return true;
            var actual = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path)));
            if (!string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase)) return false;
            WriteHash(path, expected);
            return true;
        }
        catch { return false; }
    }

    /// <summary>
    /// 取一张妆发<b>缩略图</b>到本地缓存（云端优先）。
    /// 列表/候选这种大量图片的场景应调它而非 <see cref="EnsureImageAsync"/>。
    /// </summary>
    public static async Task<string?> EnsureThumbnailAsync(CloudModelLibraryClient client, LibraryModel model, ModelGroomingPreview preview, int maxEdge = 512, CancellationToken cancellationToken = default)
    {
        if (MatchesContentHash(preview.Path, preview.Sha256))
            return await ModelThumbnailCache.EnsureAsync(preview.Path, maxEdge, cancellationToken);

        if (!preview.Remote) return null;

        var mime = string.IsNullOrWhiteSpace(preview.ImageMime) ? "image/jpeg" : preview.ImageMime;
        var dto = new ModelGroomingLookRemote(preview.PreviewId, model.ModelId, preview.AssetId ?? "", preview.StyleId ?? "", preview.StyleName,
            preview.Sha256, mime, preview.Description, preview.CreatedAt);
        try
        {
            // Any failure other than cancellation returns null and leaves a placeholder; the full
            // image is deliberately not downloaded as a fallback.
            return await client.LookThumbnailAsync(model, dto, maxEdge, cancellationToken);
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            // 缩略图暂不可用时返回 null，列表保留占位；不回退下载原图。
            Services.Logger?.Write("妆发缩略图暂不可用，列表保留占位（不下载原图）：" + ex.Message);
            return null;
        }
    }

    private static string ExtensionForMime(string? mime)
    {
        // Matching is by substring, so "image/png" and "PNG" both give ".png"; anything unknown,
        // including null, falls back to ".jpg".
        if (mime?.Contains("png", StringComparison.OrdinalIgnoreCase) == true) return ".png";
        if (mime?.Contains("webp", StringComparison.OrdinalIgnoreCase) == true) return ".webp";
        return ".jpg";
    }

    public static ModelGroomingPreview Save(string modelId, string? assetId, string? styleId, string? styleName,
        string sourcePath, string? description, string? modelName = "", string? previewId = null, bool remote = false)
    {
        if (string.IsNullOrWhiteSpace(modelId)) throw new ArgumentException("缺少模特 ID。", nameof(modelId));
        if (!File.Exists(sourcePath)) throw new FileNotFoundException("预览图不存在。", sourcePath);
        lock (Gate)
        {
            Directory.CreateDirectory(Root);
            // With an explicit previewId, saving again replaces both the file and the record for
            // that id.
            var id = string.IsNullOrWhiteSpace(previewId) ? Guid.NewGuid().ToString("N") : previewId;
            var extension = Path.GetExtension(sourcePath);
            if (string.IsNullOrWhiteSpace(extension)) extension = ".jpg";
            var target = Path.Combine(Root, "preview-" + id + extension);
            File.Copy(sourcePath, target, true);
            var record = new ModelGroomingPreview(id, modelId, modelName ?? "",
                string.IsNullOrWhiteSpace(assetId) ? null : assetId,
                string.IsNullOrWhiteSpace(styleId) ? null : styleId, (styleName ?? "").Trim(),
                target, Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(target))), (description ?? "").Trim(),
                DateTimeOffset.UtcNow.ToUnixTimeSeconds(), remote, "image/jpeg", "PRIVATE");
            var all = LoadStrict();
            all[id] = record;
            SaveAll(all);
            return record;
        }
    }

    public static void Remove(string previewId)
    {
        if (string.IsNullOrWhiteSpace(previewId)) return;
        lock (Gate)
        {
            var all = LoadStrict();
            if (!all.Remove(previewId, out var item)) return;
            // The index entry is removed even when the file cannot be deleted, because the index
            // decides what is listed.
            try { if (File.Exists(item.Path)) File.Delete(item.Path); }
            catch { /* index is authoritative */ }
            SaveAll(all);
        }
    }

#if false // second copy: the store checks its images with MatchesContentHash, which hashes the file
    /// <summary>
    /// Once no marker is present, a size equal to sourceLength is taken as a match and the expected
    /// hash is written as the marker without hashing the file.
    /// </summary>
    private static bool MatchesHash(string path, long sourceLength, string expected)
    {
        if (!File.Exists(path)) return false;
        var marker = path + ".sha256";
        try
        {
            if (File.Exists(marker) && string.Equals(File.ReadAllText(marker).Trim(), expected, StringComparison.OrdinalIgnoreCase))
                return true;
        }
        catch { /* recompute below */ }
        if (new FileInfo(path).Length != sourceLength) return false;
        WriteHash(path, expected);
        return true;
    }
#endif

    private static void WriteHash(string path, string hash)
    {
        // The marker only saves rehashing, so a failed write is ignored.
        try { File.WriteAllText(path + ".sha256", hash); }
        catch { /* optional acceleration */ }
    }

    private static Dictionary<string, ModelGroomingPreview> Load()
    {
        try { return LoadStrict(); }
        catch { return new(StringComparer.Ordinal); }
    }

    private static Dictionary<string, ModelGroomingPreview> LoadStrict()
    {
            // A missing index file gives an empty dictionary.
            if (!File.Exists(StateFile)) return new(StringComparer.Ordinal);
            var all = JsonSerializer.Deserialize<Dictionary<string, ModelGroomingPreview>>(File.ReadAllText(StateFile))
                      ?? new(StringComparer.Ordinal);
            // 旧索引缺 mime/scope 时给默认值，避免后续编辑路径无法区分 png/jpeg 与私有/公开。
            foreach (var key in all.Keys.ToArray())
            {
                var item = all[key];
                if (string.IsNullOrWhiteSpace(item.ImageMime) || string.IsNullOrWhiteSpace(item.ModelScope))
                    all[key] = item with
                    {
                        ImageMime = string.IsNullOrWhiteSpace(item.ImageMime) ? "image/jpeg" : item.ImageMime,
                        ModelScope = string.IsNullOrWhiteSpace(item.ModelScope) ? "PRIVATE" : item.ModelScope
                    };
            }
            return all;
    }

    private static void SaveAll(Dictionary<string, ModelGroomingPreview> all)
    {
        Directory.CreateDirectory(Root);
        // The index is written to a temp file and then moved over the old one, so a crash
        // mid-write leaves the previous index whole.
        var temp = StateFile + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));
        File.Move(temp, StateFile, true);
    }
}
