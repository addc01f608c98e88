using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Services.StyleShootV2;

namespace AIVideoStudio.App.Platform.StyleShootV2;

/// <summary>Fills outfit roles the style leaves open with pieces of public styles that fit its words.</summary>
public static class StyleShootV2PublicCompanionFiller
{
    /// <summary>
    /// One piece a role: the public piece whose name and style share most words with this style
    /// and product, skipping forbidden and off-season pieces. Roles of the style's required
    /// categories are filled first; at most <paramref name="cacheWriteLimit"/> pictures are
    /// fetched into <paramref name="cacheDirectory"/>.
    /// </summary>
    public static async Task<IReadOnlyList<StyleShootV2Companion>> FillAsync(CloudStyleLibraryClient client,
        IReadOnlyList<string> roles, StylePhotoBrief? styleBrief, string productDescription,
        IReadOnlyDictionary<string, string>? itemPolicy, string cacheDirectory, int cacheWriteLimit,
        IReadOnlyList<string> requiredCategories, Action<string>? log, CancellationToken cancellationToken,
        StyleShootV2RunCache? runCache = null, string? styleName = null)
    {
        var styles = runCache is null
            ? await client.PublicListAsync(cancellationToken).ConfigureAwait(false)
            : await runCache.PublicStylesAsync(client, cancellationToken).ConfigureAwait(false);
        var season = StyleShootV2SeasonPolicy.Detect(styleBrief, styleName, productDescription);
        var words = string.Join(" ", new[] { styleName, productDescription, styleBrief?.Summary }
                .Concat(styleBrief?.StyleKeywords ?? []))
            .Split([' ', ',', '，', '、', '/', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(word => word.Length > 1).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        var candidates = styles.SelectMany(style => (StyleCompanionBinding.ItemsFromPublic(style.Companions) ?? [])
                .Select(item => (Style: style, Item: item, Role: StyleShootV2TargetRole.CompanionRoleForCategory(item.Category))))
            .Where(entry => entry.Role is not null && !string.IsNullOrWhiteSpace(entry.Item.ItemId))
            .Where(entry =>
            {
                var piece = Piece(entry.Item, "");
                return !StyleShootV2ItemPolicy.IsForbidden(itemPolicy, piece) && !StyleShootV2SeasonPolicy.IsIncompatible(piece, season);
            }).ToArray();
        var requiredRoles = requiredCategories.Select(StyleShootV2TargetRole.CompanionRoleForCategory).OfType<string>().ToHashSet();
        Directory.CreateDirectory(cacheDirectory);
        var filled = new List<StyleShootV2Companion>();
        foreach (var role in roles.OrderBy(role => requiredRoles.Contains(role) ? 0 : 1))
        {
            if (filled.Count >= cacheWriteLimit) break;
            var best = candidates.Where(entry => entry.Role == role)
                .OrderByDescending(entry => words.Count(word =>
                    $"{entry.Item.Name} {entry.Item.NameEnglish} {entry.Style.Summary} {entry.Style.DisplayTitle}".Contains(word, StringComparison.OrdinalIgnoreCase)))
                .FirstOrDefault();
            if (best.Item is null) continue;
            try
            {
                Func<CancellationToken, Task<string>> load = token =>
                    client.PublicAccessoryPhotoAsync(best.Style.PublicId, best.Item, false, token);
                var path = runCache is null
                    ? await load(cancellationToken).ConfigureAwait(false)
                    : await runCache.AssetAsync($"public|{best.Style.PublicId}|{best.Item.ItemId}|{best.Item.Sha256}", load, cancellationToken).ConfigureAwait(false);
                // The job keeps its own copy, so a later cleanup of the shared cache leaves it intact.
                var copy = Path.Combine(cacheDirectory, best.Item.ItemId + Path.GetExtension(path));
                File.Copy(path, copy, overwrite: true);
                filled.Add(Piece(best.Item, copy));
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { throw; }
            catch (Exception exception)
            {
                log?.Invoke($"公共搭配品下载失败：{best.Item.Name} — {exception.Message}");
            }
        }
        log?.Invoke($"公共搭配补位：{string.Join(",", roles)} → {filled.Count} 件。");
        return filled;
    }

    private static StyleShootV2Companion Piece(StyleLibraryItem item, string path) =>
        new(item.ItemId, item.Name, item.Category, path, StyleShootV2CompanionSource.Public, item.NameEnglish);
}
