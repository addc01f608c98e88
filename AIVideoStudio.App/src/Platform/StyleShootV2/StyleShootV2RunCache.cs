/*
 * Caches expensive results for the length of one run: the public style catalog, downloaded asset
 * paths by key, SHA-256 file hashes and resolved outfits. Catalog, asset and hash loads are
 * wrapped in Lazy<Task> with ExecutionAndPublication, so concurrent callers with the same key
 * await one shared in-flight task. A load that fails is evicted, so the next call starts it again.
 * A cancellation that did not come from the caller's own token (such as the 30-second cap in
 * LoadWithTimeoutAsync) leads to one immediate retry whose result is not cached.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Services.StyleShootV2;

namespace AIVideoStudio.App.Platform.StyleShootV2;

public sealed class StyleShootV2RunCache
{
    /// <summary>
    /// Caps catalog and asset loads only; hashing in TargetHashAsync has no timeout.
    /// </summary>
    private static readonly TimeSpan AssetTimeout = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Keys match case-insensitively; the stored value is the shared task, not the finished path.
    /// </summary>
    private readonly ConcurrentDictionary<string, Lazy<Task<string>>> _assets
        = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// The catalog is a single field rather than a dictionary entry, so this lock guards both
    /// creating it and clearing it.
    /// </summary>
    private readonly object _catalogGate = new();
    /// <summary>
    /// The key combines the lowercased full path, the length and the write time, so an edited file
    /// gets a fresh entry while its old entry stays in place.
    /// </summary>
    private readonly ConcurrentDictionary<string, Lazy<Task<string>>> _contentHashes
        = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Unlike the other maps, outfit keys are case-sensitive.
    /// </summary>
    private readonly ConcurrentDictionary<string, StyleShootV2OutfitResolution> _outfits
        = new(StringComparer.Ordinal);
    private Lazy<Task<IReadOnlyList<PublicStyle>>>? _publicCatalog;

    /// <summary>
    /// The shared load runs with the client and token of whichever caller created it; later callers
    /// await that same task.
    /// </summary>
    public async Task<IReadOnlyList<PublicStyle>> PublicStylesAsync(
        CloudStyleLibraryClient client,
        CancellationToken cancellationToken)
    {
        Lazy<Task<IReadOnlyList<PublicStyle>>> lazy;
        lock (_catalogGate)
            lazy = _publicCatalog ??= new(
                () => LoadWithTimeoutAsync<IReadOnlyList<PublicStyle>>(
                    async token => await client.PublicListAsync(token).ConfigureAwait(false),
                    cancellationToken),
                LazyThreadSafetyMode.ExecutionAndPublication);
        try { return await lazy.Value.ConfigureAwait(false); }
        catch (OperationCanceledException)
        when (!cancellationToken.IsCancellationRequested)
        {
            // The entry is cleared only if it is still the same Lazy, so a newer entry made by
            // another caller is not wiped.
            lock (_catalogGate)
                if (_publicCatalog == lazy) _publicCatalog = null;
            return await LoadWithTimeoutAsync<IReadOnlyList<PublicStyle>>(
                    async token => await client.PublicListAsync(token).ConfigureAwait(false),
                    cancellationToken)
                .ConfigureAwait(false);
        }
        catch
        {
            lock (_catalogGate)
                if (_publicCatalog == lazy) _publicCatalog = null;
            throw;
        }
    }

    /// <summary>
    /// Returns a path that exists at the moment of the call, loading it through the shared task for
    /// this key when needed.
    /// </summary>
    public async Task<string> AssetAsync(
        string key,
        Func<CancellationToken, Task<string>> load,
        CancellationToken cancellationToken)
    {
        // GetOrAdd may build several Lazy objects under a race, but only the stored one has Value
        // read, so load runs once per key.
        var lazy = _assets.GetOrAdd(key, _ => new(
            () => LoadWithTimeoutAsync(load, cancellationToken),
            LazyThreadSafetyMode.ExecutionAndPublication));
        try
        {
            var path = await lazy.Value.ConfigureAwait(false);
            // The path is checked on every hit, not only the first one, so a file deleted since
            // download is evicted and reported instead of returned.
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path)) return path;

            _assets.TryRemove(key, out _);
            throw new FileNotFoundException("风格素材下载后不存在。", path);
        }
        catch (OperationCanceledException)
        when (!cancellationToken.IsCancellationRequested)
        {
            _assets.TryRemove(key, out _);
            // This retry bypasses the dictionary, so the next call with this key starts a new
            // cached load.
            return await LoadWithTimeoutAsync(load, cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            _assets.TryRemove(key, out _);
            throw;
        }
    }

    /// <summary>
    /// Per-file hashes are sorted before combining, so path order does not change the result.
    /// Example: files hashing to F0… and 0A… are joined as "0A…\nF0…" and hashed again. Blank or
    /// missing paths are skipped, and duplicates count twice.
    /// </summary>
    public async Task<string> TargetHashAsync(
        IReadOnlyList<string> paths,
        CancellationToken cancellationToken)
    {
        var hashes = new List<string>();
        foreach (var path in paths)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) continue;
            var file = new FileInfo(path);
            var cacheKey =
                $"{Path.GetFullPath(path).ToLowerInvariant()}|{file.Length}|{file.LastWriteTimeUtc.Ticks}";
            // The token only stops the task from starting; a hash that is already running
            // finishes.
            var lazy = _contentHashes.GetOrAdd(cacheKey, _ => new(
                () => Task.Run(() =>
                {
                    using var stream = File.OpenRead(path);
                    return Convert.ToHexString(SHA256.HashData(stream));
                }, cancellationToken),
                LazyThreadSafetyMode.ExecutionAndPublication));
            try { hashes.Add(await lazy.Value.ConfigureAwait(false)); }
            catch
            {
                _contentHashes.TryRemove(cacheKey, out _);
                throw;
            }
        }
        hashes.Sort(StringComparer.Ordinal);
        return Convert.ToHexString(
            SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("\n", hashes))));
    }

    /// <summary>
    /// A hit needs a Ready resolution whose selected files still exist, plus a blank or existing
    /// sheet path; any other outcome removes the key and returns null.
    /// </summary>
    public bool TryGetOutfit(
        string key,
        out StyleShootV2OutfitResolution? resolution)
    {
        if (_outfits.TryGetValue(key, out resolution) && resolution.Ready &&
            resolution.Selected.All(piece => File.Exists(piece.Path)) &&
            (string.IsNullOrWhiteSpace(resolution.SheetPath) ||
             File.Exists(resolution.SheetPath)))
            return true;
        _outfits.TryRemove(key, out _);
        resolution = null;
        return false;
    }

    /// <summary>
    /// Only a Ready resolution whose pieces all exist is stored, overwriting the key; the sheet is
    /// checked only on read.
    /// </summary>
    public void RememberOutfit(
        string key,
        StyleShootV2OutfitResolution resolution)
    {
        if (resolution.Ready &&
            resolution.Selected.All(piece => File.Exists(piece.Path)))
            _outfits[key] = resolution;
    }

    private static async Task<T> LoadWithTimeoutAsync<T>(
        Func<CancellationToken, Task<T>> load,
        CancellationToken cancellationToken)
    {
        // The linked source cancels when either the caller cancels or 30 seconds pass, and it is
        // disposed once the load finishes.
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(
            cancellationToken);
        timeout.CancelAfter(AssetTimeout);
        return await load(timeout.Token).ConfigureAwait(false);
    }
}
