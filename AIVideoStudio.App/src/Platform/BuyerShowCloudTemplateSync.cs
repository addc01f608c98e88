using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net.Http;
using System.Text.Json;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// Downloads cloud buyer-show template packs, installs them under the app's
/// buyer-show root and registers them with <see cref="BuyerShowTemplateStore"/>.
/// </summary>
public static class BuyerShowCloudTemplateSync
{
    private const int MaxEntries = 2000;

    /// <summary>
    /// Only these extensions may appear in a pack; any other entry makes ExtractSafely reject the
    /// whole archive.
    /// </summary>
    private static readonly HashSet<string> AllowedExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".json", ".png", ".jpg", ".jpeg", ".webp",
    };

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

#if false // second copy: the template library syncs page by page through SyncPageAsync and PruneMissingAsync (BuyerShowPage.SyncAsync)
    public static async Task<int> SyncAsync(
        HttpClient http,
        AppSettings settings,
        Action<string>? log,
        CancellationToken token)
    {
        var client = new CloudBuyerShowTemplatePackClient(http, () => settings, log);
        IReadOnlyList<CloudBuyerShowTemplatePack> packs;
        try
        {
            packs = await client.ListAsync(token).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException
            || ex is JsonException or InvalidOperationException)
        {
            log?.Invoke("云端买家秀模板读取失败，沿用本机模板：" + ex.Message);
            return 0;
        }

        // Pruning runs before downloads, using the ids from the full list. A pack listed now but
        // failing to download keeps its older local copy.
        var cloudPackIds = packs.Select(pack => pack.PackId).ToHashSet(StringComparer.Ordinal);
        var removed = BuyerShowTemplateStore.RemoveCloudPacksNotIn(cloudPackIds);
        if (removed > 0)
            log?.Invoke($"已移除 {removed} 个云端已停用的买家秀模板。");

        // The result counts both updated and removed packs.
        return await ApplyPacksAsync(client, settings, packs, log, token).ConfigureAwait(false) + removed;
    }
#endif

    /// <summary>
    /// Fetches one cloud-ordered page and imports only its package updates. The
    /// caller owns presentation/catalog refreshes and can prune metadata through
    /// <see cref="PruneMissingAsync"/> after all pages complete.
    /// </summary>
    public static async Task<BuyerShowSyncPage> SyncPageAsync(
        HttpClient http,
        AppSettings settings,
        int limit,
        int offset,
        Action<string>? log,
        CancellationToken token)
    {
        var client = new CloudBuyerShowTemplatePackClient(http, () => settings, log);
        var request = System.Diagnostics.Stopwatch.StartNew();
        // A failed page request propagates to the caller. Only the list-based methods fall back to
        // logging and returning 0.
        var page = await client.PageAsync(limit, offset, token).ConfigureAwait(false);
        var requestMs = request.ElapsedMilliseconds;
        var apply = System.Diagnostics.Stopwatch.StartNew();
        var changed = await ApplyPacksAsync(client, settings, page.Items, log, token).ConfigureAwait(false);
        log?.Invoke($"买家秀模板分页：offset={offset}，返回 {page.Items.Count}，total={page.Total}，"
            + $"请求 {requestMs}ms，下载/导入 {apply.ElapsedMilliseconds}ms，更新 {changed} 个。");
        return new BuyerShowSyncPage(page, changed);
    }

    /// <summary>
    /// Prunes removed/private rows from the complete server result set gathered
    /// by repeated <see cref="SyncPageAsync"/> calls. Never call this after a
    /// partial page list.
    /// </summary>
    public static async Task<int> PruneMissingAsync(
        HttpClient http,
        AppSettings settings,
        Action<string>? log,
        CancellationToken token)
    {
        var client = new CloudBuyerShowTemplatePackClient(http, () => settings, log);
        IReadOnlyList<CloudBuyerShowTemplatePack> packs;
        try
        {
            // Any listing failure skips pruning entirely. Pruning against an empty or failed list
            // would otherwise remove every cloud template.
            packs = await client.ListAsync(token).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException
            || ex is JsonException or InvalidOperationException)
        {
            log?.Invoke("云端买家秀模板元数据读取失败，跳过清理：" + ex.Message);
            return 0;
        }

        var cloudPackIds = packs.Select(pack => pack.PackId).ToHashSet(StringComparer.Ordinal);
        var removed = BuyerShowTemplateStore.RemoveCloudPacksNotIn(cloudPackIds);
        if (removed > 0)
            log?.Invoke($"已移除 {removed} 个云端已停用的买家秀模板。");
        return removed;
    }

    private static async Task<int> ApplyPacksAsync(
        CloudBuyerShowTemplatePackClient client,
        AppSettings settings,
        IReadOnlyList<CloudBuyerShowTemplatePack> packs,
        Action<string>? log,
        CancellationToken token)
    {
        // A pack is outdated only when its cloud version is strictly greater than the installed
        // one. Equal or lower versions are never downloaded again.
        var outdated = packs
            .Where(pack => BuyerShowTemplateStore.CloudPackVersion(pack.PackId) < pack.Version)
            .ToList();
        if (outdated.Count == 0) return 0;

        // Download/verify is bounded; the cheap DTO update downstream is not.
        var staged = new ConcurrentDictionary<string, (string Work, string ZipPath, string Error)>(StringComparer.Ordinal);
        // At most four downloads run at once. The semaphore is released in finally, so a failed
        // download still frees its slot.
        using var gate = new SemaphoreSlim(4);
        List<Task> downloads;
        try
        {
            downloads = outdated.Select(async pack =>
            {
                // The wait comes before the work folder is created. A download cancelled while
                // still queued therefore never records a staged entry.
                await gate.WaitAsync(token).ConfigureAwait(false);
                var work = Path.Combine(AppPaths.RootDirectory, "buyer-show", "cloud-downloads",
                    Guid.NewGuid().ToString("N"));
                var zipPath = Path.Combine(work, "pack.zip");
                try
                {
                    Directory.CreateDirectory(work);
                    await client.DownloadAsync(pack, zipPath, token).ConfigureAwait(false);
                    staged[pack.PackId] = (work, zipPath, "");
                }
                catch (OperationCanceledException)
                {
                    // The entry is still recorded when cancelled, so the cleanup below can delete
                    // its partial work folder.
                    staged[pack.PackId] = (work, zipPath, "cancelled");
                    throw;
                }
                catch (Exception ex)
                {
                    // Other download failures are stored instead of thrown. One bad pack does not
                    // stop the others, and the error is logged in the install loop.
                    staged[pack.PackId] = (work, zipPath, ex.Message);
                }
                finally
                {
                    gate.Release();
                }
            }).ToList();
            await Task.WhenAll(downloads).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Only folders of downloads that reached the try block appear in staged. Folders
            // created by tasks still running at this point may be missed.
            foreach (var value in staged.Values) TryCleanup(value.Work);
            throw;
        }

        var updated = 0;
        foreach (var pack in outdated)
        {
            token.ThrowIfCancellationRequested();
            // A pack can be missing only if its task never reached the try block. The install loop
            // skips it.
            if (!staged.TryGetValue(pack.PackId, out var item)) continue;
            if (item.Error.Length > 0)
            {
                if (item.Error != "cancelled")
                    log?.Invoke($"云端买家秀模板「{pack.Name}」同步失败：{item.Error}");
                TryCleanup(item.Work);
                continue;
            }

            try
            {
                var extractRoot = Path.Combine(item.Work, "pack");
                Directory.CreateDirectory(extractRoot);
                ExtractSafely(item.ZipPath, extractRoot);
                var manifestPath = Path.Combine(extractRoot, "template.json");
                if (!File.Exists(manifestPath)) throw new InvalidDataException("买家秀模板包缺少 template.json。");
                var manifest = JsonSerializer.Deserialize<BuyerShowPackManifest>(
                    await File.ReadAllTextAsync(manifestPath, token).ConfigureAwait(false), JsonOptions)
                    ?? throw new InvalidDataException("template.json 无法解析。");
                // A manifest without an id falls back to the catalogue PackId.
                if (string.IsNullOrWhiteSpace(manifest.Id)) manifest.Id = pack.PackId;
                var safePackId = SafeName(pack.PackId);
                var finalRoot = Path.Combine(AppPaths.RootDirectory, "buyer-show", "cloud",
                    safePackId, pack.Version.ToString());
                // The final folder is keyed by version. Reinstalling the same version wipes it
                // first, so files removed from the pack do not linger.
                if (Directory.Exists(finalRoot)) Directory.Delete(finalRoot, recursive: true);
                Directory.CreateDirectory(Path.GetDirectoryName(finalRoot)!);
                CopyDirectory(extractRoot, finalRoot);
                var template = BuildTemplate(manifest, finalRoot, pack, safePackId);
                // A private pack is tied to the main account, with the subaccount cleared. When no
                // main account id is set, the template keeps the owner fields from BuildTemplate.
                if (!pack.Public && settings.CloudMainAccountId is { } ownerId)
                    template = template with { OwnerAccountId = ownerId, OwnerSubaccountId = null };

                BuyerShowTemplateStore.UpsertCloudTemplate(template);
                updated++;
                log?.Invoke($"云端买家秀模板「{template.Name}」已更新到 v{pack.Version}。");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex) when (ex is InvalidDataException or IOException or UnauthorizedAccessException
                or JsonException or InvalidOperationException or HttpRequestException)
            {
                log?.Invoke($"云端买家秀模板「{pack.Name}」同步失败：{ex.Message}");
            }
            finally
            {
                // The download work folder is removed whether installation succeeds or fails.
                // Cancellation also passes through this finally.
                TryCleanup(item.Work);
            }
        }

        return updated;
    }

    private static BuyerShowTemplate BuildTemplate(
        BuyerShowPackManifest manifest,
        string root,
        CloudBuyerShowTemplatePack pack,
        string safePackId)
    {
        var cover = ResolveInside(root, manifest.Cover, "封面");
        var scene = ResolveInside(root, manifest.SampleScene, "场景样片");
        if (!File.Exists(cover)) throw new InvalidDataException("模板封面文件不存在。");
        if (!File.Exists(scene)) throw new InvalidDataException("模板场景样片不存在。");
        // Preview paths that resolve inside root but do not exist are dropped silently. A path
        // that escapes root still throws.
        var previews = (manifest.Previews ?? [])
            .Select(path => ResolveInside(root, path, "套图"))
            .Where(File.Exists)
            .ToList();
        var framings = (manifest.Framings ?? [])
            .Where(value => Enum.TryParse<PhotoFraming>(value, ignoreCase: true, out _))
            .ToList();
        // Blank tags are dropped and at most six are kept.
        var tags = (manifest.Tags ?? []).Where(tag => !string.IsNullOrWhiteSpace(tag)).Take(6).ToList();
        return new BuyerShowTemplate(
            Id: "cloud-" + safePackId,
            Name: string.IsNullOrWhiteSpace(manifest.Name) ? pack.Name : manifest.Name.Trim(),
            Scene: string.IsNullOrWhiteSpace(manifest.Scene) ? "买家秀" : manifest.Scene.Trim(),
            ScenePlateFile: scene,
            CoverFile: cover,
            Shots: Math.Clamp(manifest.Shots, 1, 12),
            Capture: string.IsNullOrWhiteSpace(manifest.Capture) ? "phone_snapshot" : manifest.Capture.Trim(),
            CaptureLabel: string.IsNullOrWhiteSpace(manifest.CaptureLabel) ? "手机随手拍" : manifest.CaptureLabel.Trim(),
            Summary: manifest.Summary ?? "",
            Tags: tags,
            BuiltIn: true,
            CoverAspect: string.IsNullOrWhiteSpace(manifest.Aspect) ? "3:4" : manifest.Aspect.Trim(),
            SortOrder: manifest.SortOrder,
            CreatorOwned: false,
            Previews: previews.Count > 0 ? previews : null,
            Styling: manifest.Styling ?? "",
            Framings: framings.Count > 0 ? framings : null,
            ScenePrompt: manifest.ScenePrompt ?? "",
            StylingDirection: string.IsNullOrWhiteSpace(manifest.StylingDirection)
                ? (string.IsNullOrWhiteSpace(manifest.Styling) ? "commute" : "")
                : manifest.StylingDirection.Trim(),
            StylingNotes: manifest.StylingNotes ?? "",
            Gender: manifest.Gender ?? "",
            TargetScope: manifest.TargetScope ?? "",
            CloudPackId: pack.PackId,
            CloudVersion: pack.Version,
            IncludeChildren: pack.IncludeChildren,
            ToneKey: manifest.ToneKey,
            TonePrompt: manifest.TonePrompt,
            pack.Public,
            null,
            null,
            "",
            "");
    }

    private static string ResolveInside(string root, string relative, string label)
    {
        if (string.IsNullOrWhiteSpace(relative)) throw new InvalidDataException("模板包缺少" + label + "路径。");
        // Manifest paths use '/', so it is mapped to the platform separator. Path.GetFullPath
        // collapses "../" before the root prefix test. For example, "../x.jpg" resolves outside
        // root and throws.
        var candidate = Path.GetFullPath(Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar)));
        var rootWithSep = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        if (!candidate.StartsWith(rootWithSep, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("模板包" + label + "路径越界。");
        return candidate;
    }

    private static void ExtractSafely(string zipPath, string destination)
    {
        // Each extracted file is checked against this root / allow-list / size cap.
        var fullDestination = Path.GetFullPath(destination).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        using var archive = ZipFile.OpenRead(zipPath);
        // The entry count is checked before anything is written, so an archive with more than 2000
        // entries leaves no partial files behind.
        if (archive.Entries.Count > MaxEntries) throw new InvalidDataException("模板包文件数量过多。");
        long total = 0;
        foreach (var entry in archive.Entries)
        {
            // Directory entries have an empty Name. They are skipped here because parent folders
            // are created on demand for each file entry.
            if (string.IsNullOrEmpty(entry.Name)) continue;
            // Combining with entry.FullName and normalising resolves any ".." segments. The prefix
            // check then rejects entries that would land outside the destination. The trailing
            // separator on fullDestination stops a sibling such as "pack2" from matching "pack".
            var target = Path.GetFullPath(Path.Combine(destination, entry.FullName));
            if (!target.StartsWith(fullDestination, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("模板包包含越界路径。");
            if (!AllowedExtensions.Contains(Path.GetExtension(entry.Name)))
                throw new InvalidDataException("模板包含不支持的文件类型：" + entry.Name);
            // The 40 MiB cap is applied to the running total of declared uncompressed sizes,
            // checked before each entry is written. Files extracted before the limit is crossed
            // stay in the work folder until TryCleanup runs.
            total += entry.Length;
            if (total > 40 * 1024 * 1024) throw new InvalidDataException("模板包解压后超过 40 MiB。");
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            entry.ExtractToFile(target, overwrite: true);
        }
    }

    private static void CopyDirectory(string source, string destination)
    {
        foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(source, file);
            var target = Path.Combine(destination, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target, overwrite: true);
        }
    }

    private static string SafeName(string value)
    {
        // Every character other than a letter, digit, '-' or '_' becomes '_', and outer
        // underscores are trimmed. For example, "a/b c" becomes "a_b_c". An empty result becomes
        // "pack", and the name is cut to 60 characters. Different ids can map to the same name and
        // share one install folder.
        var cleaned = new string(value.Select(ch => char.IsLetterOrDigit(ch) || ch is '-' or '_' ? ch : '_').ToArray()).Trim('_');
        return string.IsNullOrWhiteSpace(cleaned) ? "pack" : cleaned[..Math.Min(cleaned.Length, 60)];
    }

    internal static void TryCleanup(string work)
    {
        // Cleanup is best effort. Locked or denied folders are left behind rather than failing the
        // sync.
        try { Directory.Delete(work, recursive: true); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    private sealed class BuyerShowPackManifest
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Scene { get; set; } = "";
        public string ScenePrompt { get; set; } = "";
        public string Summary { get; set; } = "";
        public string Capture { get; set; } = "phone_snapshot";
        public string CaptureLabel { get; set; } = "手机随手拍";
        public int Shots { get; set; } = 4;
        public string Aspect { get; set; } = "3:4";
        public int SortOrder { get; set; } = 100;
        public string Styling { get; set; } = "";
        public string StylingDirection { get; set; } = "commute";
        public string StylingNotes { get; set; } = "";
        public string Gender { get; set; } = "";
        public string TargetScope { get; set; } = "";
        public List<string>? Framings { get; set; }
        public List<string>? Tags { get; set; }
        public string ToneKey { get; set; } = "neutral";
        public string TonePrompt { get; set; } = "";
        public string Cover { get; set; } = "cover.jpg";
        public string SampleScene { get; set; } = "scene.jpg";
        public List<string>? Previews { get; set; }
    }
}
