/*
 * Keeps buyer-show photo batches in step with a cloud service. SyncAsync lists the cloud packs and
 * merges them with the locally stored batches, downloading a pack only when its cached copy is
 * stale or incomplete, then saves the merged list. PublishAsync converts up to 12 photos to JPEG,
 * zips them with a JSON manifest and uploads the archive, while SetPublicAsync and SetEnabledAsync
 * forward a single flag change. Batches are split by their Remote flag: cloud data never replaces
 * a local batch and only tags it with the pack id and version. Each network call builds a new
 * client from the given HttpClient and settings.
 */
using System.Net.Http;
using System.Text;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

public static class BuyerShowPhotoBatchCloudSync
{
    /// <summary>
    /// Limits used by DownloadAsync: the zip's entry count, and the running total of declared
    /// uncompressed photo sizes (40 MiB = 41,943,040 bytes).
    /// </summary>
    private const int MaxEntries = 2000;
    private const int MaxPackBytes = 40 * 1024 * 1024;
    /// <summary>
    /// The same options are used to write the manifest in BuildPack and to read it in
    /// DownloadAsync, so Web-default camelCase names round-trip, and case-insensitive reading also
    /// accepts other casings.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new(System.Text.Json.JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true
    };

    public static async Task<int> SyncAsync(HttpClient http, AppSettings settings,
        Action<string>? log, CancellationToken token)
    {
        var local = BuyerShowPhotoBatchStore.Load(throwOnError: true);
        var localNative = local.Where(batch => !batch.Remote).ToList();
        // Cached cloud batches are keyed by CloudPackId, or by Id when that is null, ignoring
        // case; if two share a key, the first one is kept.
        var cached = local.Where(batch => batch.Remote)
            .GroupBy(batch => batch.CloudPackId ?? batch.Id, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
        var client = new CloudBuyerShowPhotoBatchClient(http, () => settings, log);
        IReadOnlyList<CloudBuyerShowPhotoBatch> cloud;
        try
        {
            // If listing fails, the method returns 0 before Save, so the stored batches stay as
            // they were.
            cloud = await client.ListAsync(token).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is HttpRequestException or InvalidOperationException or System.Text.Json.JsonException or TaskCanceledException)
        {
            log?.Invoke($"公共买家秀批次读取失败，沿用本机缓存：{ex.Message}");
            return 0;
        }
        var remoteBatches = new List<BuyerShowPhotoBatch>();
        var changed = 0;
        foreach (var pack in cloud)
        {
            token.ThrowIfCancellationRequested();
            // A cloud pack conflicts with a local batch when either the batch's CloudPackId or its
            // own Id equals the pack id.
            var conflict = localNative.FindIndex(batch =>
                string.Equals(batch.CloudPackId, pack.PackId, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(batch.Id, pack.PackId, StringComparison.OrdinalIgnoreCase));
            if (conflict >= 0)
            {
                // 本地同 ID 批次优先：不覆盖本机草稿、照片、模式。
                var owned = localNative[conflict];
                // The batch is rewritten only when it is not yet linked or its version differs.
                // For example, local CloudVersion 3 against cloud 4 becomes 4 and counts as a
                // change, while 4 against 4 is skipped. Public and Remote are forced false so the
                // batch stays local.
                if (string.IsNullOrWhiteSpace(owned.CloudPackId) || owned.CloudVersion != pack.Version)
                {
                    localNative[conflict] = owned with
                    {
                        CloudPackId = pack.PackId,
                        CloudVersion = pack.Version,
                        Public = false,
                        Remote = false
                    };
                    changed++;
                    log?.Invoke($"公共买家秀批次「{pack.Name}」与同 ID 本机批次合并，保留本机草稿。");
                }
                continue;
            }
            // The cache is reused only when the version matches, there is at least one photo and
            // every photo file still exists. Only metadata is refreshed, which does not count as a
            // change.
            if (cached.TryGetValue(pack.PackId, out var current) &&
                current.CloudVersion == pack.Version && current.Photos.Count > 0 &&
                current.Photos.All(File.Exists))
            {
                remoteBatches.Add(current with
                {
                    Name = pack.Name,
                    Public = pack.Public,
                    AutoStyle = pack.AutoStyle,
                    ActionMode = pack.ActionMode,
                    SortOrder = pack.SortOrder
                });
                continue;
            }
            try
            {
                // If the download fails, the old cached entry is kept when there is one; otherwise
                // the pack is left out of the saved list.
                remoteBatches.Add(await DownloadAsync(client, pack, log, token).ConfigureAwait(false));
                changed++;
            }
            catch (Exception ex) when (ex is HttpRequestException or InvalidOperationException or IOException or InvalidDataException or System.Text.Json.JsonException or TaskCanceledException)
            {
                log?.Invoke($"公共买家秀批次「{pack.Name}」同步失败：{ex.Message}");
                if (cached.TryGetValue(pack.PackId, out var existing))
                {
                    remoteBatches.Add(existing);
                }
            }
        }
        // Cached remote batches whose pack no longer appears in the cloud listing are not carried
        // over, so saving drops them.
        BuyerShowPhotoBatchStore.Save(localNative
            .Concat(remoteBatches)
            .OrderBy(batch => batch.SortOrder)
            .ThenBy(batch => batch.CreatedAt)
            .ToList());
        if (changed > 0) log?.Invoke($"公共买家秀批次同步完成：新增/更新 {changed} 个。");
        return changed;
    }

    public static async Task<BuyerShowPhotoBatch> PublishAsync(HttpClient http, AppSettings settings,
        BuyerShowPhotoBatch batch, bool publicBatch, Action<string>? log, CancellationToken token)
    {
        // Takes the first 12 photos that still exist on disk; missing files are skipped silently.
        var photos = batch.Photos.Where(File.Exists).Take(12).ToArray();
        if (photos.Length == 0) throw new InvalidOperationException("批次没有可用照片。");
        // The existing cloud id is reused when set so republishing updates the same pack;
        // otherwise the local Id is sanitized into one.
        var packId = SafePackId(string.IsNullOrWhiteSpace(batch.CloudPackId) ? batch.Id : batch.CloudPackId!);
        var work = Path.Combine(Path.GetTempPath(), "aivideo-photo-batch-" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(work);
        // BuildPack deletes the work directory itself, in its finally block.
        var body = await Task.Run(() => BuildPack(photos, packId, batch, work), token).ConfigureAwait(false);
        var client = new CloudBuyerShowPhotoBatchClient(http, () => settings, log);
        // The requested version is null on first publish (CloudVersion <= 0) and otherwise the
        // next one, e.g. 2 becomes 3. The id and version the server returns are stored on the
        // batch.
        var (packIdUpdated, newVersion) = await client.PublishAsync(packId,
            batch.CloudVersion <= 0 ? null : batch.CloudVersion + 1, batch.Name, "", publicBatch, body, token).ConfigureAwait(false);
        return batch with { CloudPackId = packIdUpdated, CloudVersion = newVersion, Public = publicBatch };
    }

    private static byte[] BuildPack(string[] photos, string packId, BuyerShowPhotoBatch batch, string work)
    {
        try
        {
            var photoDir = Path.Combine(work, "photos");
            Directory.CreateDirectory(photoDir);
            var names = new List<string>();
            for (var i = 0; i < photos.Length; i++)
            {
                // Files get sequential two-digit names, 01 through 12.
                var number = (i + 1).ToString("00");
                var jpg = PackImageNormalizer.ToJpeg(photos[i], photoDir, number, 2560, 90);
                // Manifest paths use the "photos/" prefix so they match the zip entry names
                // written below.
                names.Add("photos/" + Path.GetFileName(jpg));
            }
            var manifest = new { Id = packId, batch.Name, batch.AutoStyle, batch.ActionMode, batch.SortOrder, Photos = names };
            using var body = new MemoryStream();
            // leaveOpen is true and ToArray runs after this block, because the zip's central
            // directory is only written when the archive is disposed.
            using (var archive = new System.IO.Compression.ZipArchive(body, System.IO.Compression.ZipArchiveMode.Create, true))
            {
                using (var stream = archive.CreateEntry("photo-batch.json", System.IO.Compression.CompressionLevel.Fastest).Open())
                {
                    var json = System.Text.Json.JsonSerializer.Serialize(manifest, JsonOptions);
                    var bytes = Encoding.UTF8.GetBytes(json);
                    stream.Write(bytes, 0, bytes.Length);
                }
                foreach (var name in names)
                {
                    var local = Path.Combine(photoDir, Path.GetFileName(name));
                    using var entry = archive.CreateEntry(name, System.IO.Compression.CompressionLevel.Fastest).Open();
                    using var file = File.OpenRead(local);
                    file.CopyTo(entry);
                }
            }
            return body.ToArray();
        }
        finally
        {
            // Cleanup errors are ignored so they cannot hide the result or the original exception.
            try { Directory.Delete(work, true); } catch { }
        }
    }

    public static async Task SetPublicAsync(HttpClient http, AppSettings settings,
        string packId, bool publicBatch, Action<string>? log, CancellationToken token)
    {
        var client = new CloudBuyerShowPhotoBatchClient(http, () => settings, log);
        await client.SetPublicAsync(packId, publicBatch, token).ConfigureAwait(false);
    }

    public static async Task SetEnabledAsync(HttpClient http, AppSettings settings,
        string packId, bool enabled, Action<string>? log, CancellationToken token)
    {
        var client = new CloudBuyerShowPhotoBatchClient(http, () => settings, log);
        await client.SetEnabledAsync(packId, enabled, token).ConfigureAwait(false);
    }

    private static async Task<BuyerShowPhotoBatch> DownloadAsync(CloudBuyerShowPhotoBatchClient client,
        CloudBuyerShowPhotoBatch pack, Action<string>? log, CancellationToken token)
    {
        var work = Path.Combine(Path.GetTempPath(), "aivideo-photo-batch-dl-" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(work);
        var zip = Path.Combine(work, "pack.zip");
        try
        {
            await client.DownloadAsync(pack, zip, token).ConfigureAwait(false);
            using var archive = System.IO.Compression.ZipFile.OpenRead(zip);
            // The entry count is checked before any entry is read.
            if (archive.Entries.Count > MaxEntries)
                throw new InvalidDataException("公共买家秀批次文件数量过多。");
            var entry = archive.GetEntry("photo-batch.json") ?? throw new InvalidDataException("公共买家秀批次缺少 photo-batch.json。");
            PhotoBatchManifest? manifest;
            await using (var stream = entry.Open())
            {
                manifest = await System.Text.Json.JsonSerializer.DeserializeAsync<PhotoBatchManifest>(stream, JsonOptions, token).ConfigureAwait(false);
            }
            if (manifest == null) throw new InvalidDataException("photo-batch.json 无法解析。");
            // Blank names are dropped and at most 12 are used, matching the cap in PublishAsync.
            var names = (manifest.Photos ?? [])
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Take(12)
                .ToArray();
            if (names.Length == 0) throw new InvalidDataException("公共买家秀批次没有照片。");
            // The folder is keyed by the sanitized pack id and the version. It is wiped first so
            // files from an earlier attempt at the same version cannot mix in.
            var destination = Path.Combine(AppPaths.RootDirectory, "buyer-show-v2", "cloud", SafePackId(pack.PackId), pack.Version.ToString());
            if (Directory.Exists(destination)) Directory.Delete(destination, true);
            Directory.CreateDirectory(destination);
            var photos = new List<string>();
            long total = 0;
            foreach (var name in names)
            {
                var relative = SafeRelative(name);
                var source = archive.GetEntry(relative) ?? throw new InvalidDataException("公共买家秀批次照片缺失：" + relative);
                // The sum uses the entries' declared lengths. For example, three 15 MiB photos
                // fail on the third at 45 MiB, after the first two are already written.
                total += source.Length;
                if (total > MaxPackBytes) throw new InvalidDataException("公共买家秀批次照片过大。");
                // Only the file name is kept, so entries with the same name in different folders
                // overwrite each other.
                var output = Path.Combine(destination, Path.GetFileName(relative));
                await using (var input = source.Open())
                await using (var file = File.Create(output))
                    await input.CopyToAsync(file, token).ConfigureAwait(false);
                photos.Add(output);
            }
            // The name is pack.Name, else the manifest Name, else the pack id. CreatedAt is set to
            // now, and Remote marks the batch as cloud-owned for the next sync.
            return new BuyerShowPhotoBatch(pack.PackId, string.IsNullOrWhiteSpace(pack.Name) ? manifest.Name ?? pack.PackId : pack.Name, photos, pack.AutoStyle, false,
                pack.SortOrder, DateTimeOffset.Now, NormalizeMode(pack.ActionMode), pack.Public, pack.PackId, pack.Version, Remote: true);
        }
        finally
        {
            try { Directory.Delete(work, true); } catch { }
        }
    }

    /// <summary>
    /// Any value other than "design" (ignoring case), including null, maps to "keep".
    /// </summary>
    private static string NormalizeMode(string mode) =>
        string.Equals(mode, "design", StringComparison.OrdinalIgnoreCase)
            ? "design"
            : "keep";

    private static string SafePackId(string value)
    {
        // Characters other than letters, digits, '-' and '_' become '_', and edge underscores are
        // trimmed. For example "My Pack/1" becomes "My_Pack_1", while "../" becomes "___", which
        // trims to empty and falls back to a random "pb-" id.
        var cleaned = new string((value ?? "").Select(ch => char.IsLetterOrDigit(ch) || ch is '-' or '_' ? ch : '_').ToArray()).Trim('_');
        return cleaned.Length > 0 ? cleaned : "pb-" + Guid.NewGuid().ToString("N")[..8];
    }

    private static string SafeRelative(string value)
    {
        var normalized = (value ?? "").Replace('\\', '/').Trim('/');
        // Backslashes become slashes first, so "photos\01.jpg" becomes "photos/01.jpg". Any empty,
        // "." or ".." segment is rejected, as in "a//b" or "a/../b", which keeps extraction paths
        // inside the pack.
        if (normalized.Length == 0 || normalized.Split('/').Any(part => part is "" or "." or ".."))
            throw new InvalidDataException("公共买家秀批次照片路径不合法。");
        return normalized;
    }

    /// <summary>
    /// Mirrors the anonymous manifest that BuildPack serializes.
    /// </summary>
    private sealed record PhotoBatchManifest(string? Id, string? Name, bool AutoStyle, string? ActionMode, int SortOrder, List<string>? Photos);
}
