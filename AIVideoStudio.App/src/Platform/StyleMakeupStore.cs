/*
 * Keeps one makeup asset per style id: a rendered board image, a copy of the source crop and a
 * description, all recorded in a JSON state file. Save renders and copies files, Remove deletes
 * them, and SyncAsync reconciles the local record with the style's cloud grooming data by
 * uploading or downloading. File and state changes happen under one lock, and a semaphore lets
 * only one sync run at a time. Get tolerates a broken state file, while writers use LoadOrThrow so
 * an unreadable file is not overwritten.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

/// <summary>本地 source of truth：key = style.id。</summary>
public sealed record StyleMakeupAsset(
    string StyleId,
    string PhotoId,
    string Path,
    string Sha256,
    long CreatedAt,
    string Description = "",
    string SourceCropPath = "");

public static class StyleMakeupStore
{
    private static readonly object Gate = new();
    /// <summary>
    /// SyncAsync awaits network calls and cannot hold a lock across them, so it uses this async
    /// gate instead.
    /// </summary>
    private static readonly SemaphoreSlim SyncGate = new(1, 1);

    private static string Root => Path.Combine(AppPaths.RootDirectory, "style-library-cache", "style-makeup");
    private static string StateFile => Path.Combine(Root, "style-makeup.json");

    public static StyleMakeupAsset? Get(string styleId)
    {
        if (string.IsNullOrWhiteSpace(styleId)) return null;
        lock (Gate)
        {
            // An entry counts only if its image exists and it either has a source crop path or is
            // a board- file with a description. Otherwise callers get null, while the record stays
            // in the file.
            return Load().TryGetValue(styleId, out var asset) &&
                   File.Exists(asset.Path) &&
                   (!string.IsNullOrWhiteSpace(asset.SourceCropPath) ||
                    Path.GetFileName(asset.Path).StartsWith("board-", StringComparison.OrdinalIgnoreCase) &&
                    !string.IsNullOrWhiteSpace(asset.Description))
                ? asset : null;
        }
    }

    /// <summary>保存妆发色板 PNG、原裁图和描述。</summary>
    public static StyleMakeupAsset Save(string styleId, string photoId, string cropPath,
        string? description = null, string? boardCropPath = null)
    {
        if (string.IsNullOrWhiteSpace(styleId)) throw new ArgumentException("缺少风格 id。", nameof(styleId));
        if (!File.Exists(cropPath)) throw new FileNotFoundException("妆容裁图不存在。", cropPath);
        lock (Gate)
        {
            Directory.CreateDirectory(Root);
            // The first 16 hex chars of the SHA-256 of the style id give a stable, filesystem-safe
            // name, so saving the same style again overwrites its files.
            var h = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(styleId))).Substring(0, 16);
            var ext = System.IO.Path.GetExtension(cropPath);
            if (string.IsNullOrWhiteSpace(ext)) ext = ".jpg";
            var png = System.IO.Path.Combine(Root, $"board-{h}.png");
            // 生成色板 PNG
            var boardSource = !string.IsNullOrWhiteSpace(boardCropPath) && File.Exists(boardCropPath)
                ? boardCropPath! : cropPath;
            // Uses the separate board crop when it is given and present, otherwise the main crop.
            // A null result aborts before any file copy or state change.
            if (StyleMakeupBoard.Render(boardSource, png, null, cropPath, description) is null)
                throw new InvalidOperationException("妆发色板生成失败，未保存。");
            var sourceDst = Path.Combine(Root, $"source-{h}{ext}");
            File.Copy(cropPath, sourceDst, overwrite: true);
            var asset = new StyleMakeupAsset(styleId, photoId, png,
                Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(png))),
                DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                (description ?? "").Trim(), sourceDst);
            var all = LoadOrThrow(); all[styleId] = asset; SaveAll(all);
            return asset;
        }
    }

    public static void Remove(string styleId)
    {
        if (string.IsNullOrWhiteSpace(styleId)) return;
        lock (Gate)
        {
            var all = LoadOrThrow();
            if (!all.Remove(styleId, out var asset)) return;
            // File deletions are best effort; the entry leaves the state even if a file cannot be
            // deleted.
            try { if (File.Exists(asset.Path)) File.Delete(asset.Path); } catch { }
            try { if (!string.IsNullOrWhiteSpace(asset.SourceCropPath) && File.Exists(asset.SourceCropPath)) File.Delete(asset.SourceCropPath); } catch { }
            SaveAll(all);
        }
    }

    /// <summary>与云端风格同步妆发：本地有、云端无则上传；云端不同则拉取到本地。</summary>
    public static async Task<StyleMakeupAsset?> SyncAsync(CloudStyleLibraryClient client,
        StyleLibraryStyle style, Action<string>? log = null, CancellationToken ct = default)
    {
        await SyncGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
        var styleId = style.StyleId;
        var local = Get(styleId);
        var cloud = style.Grooming;
        // 本地有、云端无 → 上传云端
        if (cloud is null)
        {
            // With no cloud data, an upload happens only when a local asset with a description
            // exists; either way the local asset is returned.
            if (local is null || string.IsNullOrWhiteSpace(local.Description)) return local;
            // Prefers the photo the asset was made from, else the style's first photo. A hash that
            // is not 64 characters skips the upload.
            var photo0 = style.Photos.FirstOrDefault(p => p.PhotoId == local.PhotoId) ?? style.Photos.FirstOrDefault();
            if (photo0 is null || photo0.Sha256.Length != 64) return local;
            try
            {
                await client.SaveGroomingAsync(styleId, photo0.PhotoId, photo0.Sha256,
                    local.Description, local.Path, ct).ConfigureAwait(false);
                log?.Invoke("固定妆发：本地资产已上传到云端风格，其他客户端会自动同步。");
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                log?.Invoke("固定妆发：上传云端失败（本地仍可用）：" + ex.Message);
            }
            return local;
        }
        // The local asset is current when its image exists, its hash matches ignoring case, and
        // its description matches exactly; no download happens then.
        if (local is not null && File.Exists(local.Path)
            && local.Sha256.Equals(cloud.Sha256, StringComparison.OrdinalIgnoreCase)
            && local.Description == cloud.Description)
        {
            return local;
        }

        try
        {
            var img = await client.GroomingBoardAsync(styleId, cloud, false, ct).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(img) || !File.Exists(img)) return local;
            lock (Gate)
            {
                Directory.CreateDirectory(Root);
                // 扩展名以云端 mime 为准
                var ext = cloud.Mime.Contains("png", StringComparison.OrdinalIgnoreCase) ? ".png"
                    : cloud.Mime.Contains("webp", StringComparison.OrdinalIgnoreCase) ? ".webp" : ".jpg";
                var h = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(styleId))).Substring(0, 16);
                // The name reuses the style-id hash but takes the cloud extension, so a .png from
                // Save and a .jpg from sync can both exist for one style.
                var dst = Path.Combine(Root, $"board-{h}{ext}");
                File.Copy(img, dst, overwrite: true);
                // The local source crop is kept only if it came from the same cloud photo and
                // still exists. Otherwise it is cleared, and Get then requires a board- name plus
                // a description.
                var source = local is not null && local.PhotoId == cloud.PhotoId &&
                    !string.IsNullOrWhiteSpace(local.SourceCropPath) && File.Exists(local.SourceCropPath)
                    ? local.SourceCropPath : "";
                var asset = new StyleMakeupAsset(styleId, cloud.PhotoId, dst, cloud.Sha256,
                    cloud.UpdatedAt, cloud.Description, source);
                var all = LoadOrThrow(); all[styleId] = asset; SaveAll(all);
                log?.Invoke("固定妆发：已从云端同步妆发色板和描述。");
                return asset;
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            log?.Invoke("固定妆发：从云端同步失败（继续用本地）：" + ex.Message);
            // A download or copy failure falls back to the existing local asset; cancellation
            // still propagates.
            return local;
        }
        }
        finally { SyncGate.Release(); }
    }

    private static Dictionary<string, StyleMakeupAsset> Load()
    {
        try
        {
            // Any read or parse failure yields an empty map, so Get reports nothing instead of
            // throwing.
            return LoadOrThrow();
        }
        catch { return new Dictionary<string, StyleMakeupAsset>(StringComparer.Ordinal); }
    }

    private static Dictionary<string, StyleMakeupAsset> LoadOrThrow()
    {
        if (!File.Exists(StateFile))
            return new Dictionary<string, StyleMakeupAsset>(StringComparer.Ordinal);
        var loaded = JsonSerializer.Deserialize<Dictionary<string, StyleMakeupAsset>>(File.ReadAllText(StateFile));
        return loaded ?? new Dictionary<string, StyleMakeupAsset>(StringComparer.Ordinal);
    }

    private static void SaveAll(Dictionary<string, StyleMakeupAsset> all)
    {
        Directory.CreateDirectory(Root);
        // Writing to a .tmp file and then moving it over the state file avoids leaving a
        // half-written state file if the write fails.
        var tmp = StateFile + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));
        File.Move(tmp, StateFile, overwrite: true);
    }
}
