/*
 * Builds the background and companion images for a selected style. The background is the first
 * existing path from prepared, with duplicates removed case-insensitively. Companions come from
 * the public or private item list and download in parallel, at most four at a time, optionally
 * through the run cache. A timeout or error on one item is logged and that item is skipped; only
 * cancellation by the caller stops the whole call. Results keep the original item order.
 */
using System.IO;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Services.StyleShootV2;

namespace AIVideoStudio.App.Platform.StyleShootV2;

/// <summary>
/// 按私有/公共来源解析风格背景与搭配品图片。私有风格不使用公共接口。
/// </summary>
public static class StyleShootV2StyleAssetResolver
{
    /// <summary>下载或复用选中风格的背景和搭配品，并转换为 Core 的纯数据契约。</summary>
    public static async Task<StyleShootV2StyleAssets> ResolveAsync(
        CloudStyleLibraryClient client,
        StyleShootSelection selection,
        StyleShootReference prepared,
        string cacheDirectory,
        Action<string>? log = null,
        CancellationToken cancellationToken = default,
        StyleShootV2RunCache? runCache = null)
    {
        Directory.CreateDirectory(cacheDirectory);
        var backgroundPaths = prepared.EffectiveBackgroundPaths
            .Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
        // With no existing path this is empty, which makes HasBackground false.
        var background = backgroundPaths.FirstOrDefault() ?? "";

        var items =
            selection.IsPublic ? StyleCompanionBinding.ItemsFromPublic(selection.Public?.Companions)
            : StyleCompanionBinding.ItemsFromStyle(selection.Private);
        // A null list becomes empty, so WhenAll then has nothing to wait for.
        items ??= Array.Empty<StyleLibraryItem>();
        // One slot per item index keeps the original order despite parallel completion; skipped
        // items leave null.
        var companions = new StyleShootV2Companion?[items.Count];
        using var downloadGate = new SemaphoreSlim(4, 4);
        await Task.WhenAll(items.Select(async (item, index) =>
        {
            // Items without an id return before taking the gate, so they never hold a slot.
            if (string.IsNullOrWhiteSpace(item.ItemId)) return;
            await downloadGate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                string path;
                try
                {
                    Func<CancellationToken, Task<string>> load = selection.IsPublic
                        ? token => client.PublicAccessoryPhotoAsync(
                            selection.Public!.PublicId, item, false, token)
                        : token => client.AccessoryPhotoAsync(item, false, token);
                    var scope = selection.IsPublic
                        ? $"public|{selection.Public!.PublicId}"
                        : "private";
                    // The scope keeps public styles apart from each other and from private items,
                    // and the Sha256 gives changed content a new key, as in "public|P1|item7|abc".
                    var assetKey = $"{scope}|{item.ItemId}|{item.Sha256}";
                    path = runCache is null
                        ? await load(cancellationToken).ConfigureAwait(false)
                        : await runCache.AssetAsync(assetKey, load, cancellationToken)
                            .ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                when (!cancellationToken.IsCancellationRequested)
                {
                    log?.Invoke($"搭配品下载超时：{item.Name}（已跳过，不影响其他搭配品）。");
                    return;
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    log?.Invoke($"搭配品下载失败：{item.Name} — {ex.Message}");
                    return;
                }
                // Without the run cache nothing else checks the returned path, so a missing file
                // is skipped here.
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return;
                companions[index] = new StyleShootV2Companion(
                    item.ItemId,
                    item.Name,
                    item.Category,
                    path,
                    StyleShootV2CompanionSource.Background,
                    item.NameEnglish);
            }
            finally
            {
                // Runs on the early returns too; WaitAsync sits outside the try, so a cancelled
                // wait releases nothing.
                downloadGate.Release();
            }
        }))
            .ConfigureAwait(false);

        var downloaded = companions.Where(piece => piece is not null).Select(piece => piece!).ToList();
        log?.Invoke($"风格素材：背景={(background.Length > 0 ? "有" : "无")}，" +
                    $"搭配品 {downloaded.Count} 件，policy={selection.Private?.ItemPolicy?.Count ?? 0} 条。");
        return new StyleShootV2StyleAssets(
            selection.Name,
            selection.IsPublic,
            background,
            downloaded,
            selection.IsPublic ? null : selection.Private?.ItemPolicy,
            prepared.BackgroundLabel,
            backgroundPaths);
    }
}
