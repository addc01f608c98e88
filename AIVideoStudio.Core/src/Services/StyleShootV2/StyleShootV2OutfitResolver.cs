using SkiaSharp;

namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>
/// Picks the pieces that complete a target into a wearable outfit: the user's pieces first, then
/// the style's own, then the public pool, one piece a role, and lays them out on one product sheet.
/// </summary>
public static class StyleShootV2OutfitResolver
{
    /// <summary>The piece roles an outfit around a target of this role needs.</summary>
    public static IReadOnlyList<string> RequiredRoles(string targetRole) => targetRole switch
    {
        "TOP" => ["lower", "footwear"],
        "LOWER" => ["upper", "footwear"],
        "OUTERWEAR" => ["upper", "lower", "footwear"],
        "DRESS" or "SET" => ["footwear"],
        "FOOTWEAR" => ["upper", "lower"],
        "BAG" or "ACCESSORY" => ["upper", "lower", "footwear"],
        _ => [],
    };

    /// <summary>
    /// The roles a look reference still supplies: overridden roles and roles the user gave a piece
    /// for go to those instead, and are returned as skipped.
    /// </summary>
    public static (IReadOnlyList<string> Supplied, IReadOnlyList<string> Skipped) ResolveLookAuthority(
        IReadOnlyList<string>? lookSupplied, IReadOnlyList<string>? lookOverridden, IReadOnlyList<StyleShootV2Companion> companions)
    {
        var taken = (lookOverridden ?? [])
            .Concat(companions.Select(piece => StyleShootV2TargetRole.CompanionRoleForCategory(piece.Category) ?? ""))
            .Where(role => role.Length > 0).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var roles = (lookSupplied ?? []).Where(role => !string.IsNullOrWhiteSpace(role))
            .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        return (roles.Where(role => !taken.Contains(role)).ToArray(), roles.Where(taken.Contains).ToArray());
    }

    public static StyleShootV2OutfitResolution Resolve(string targetRole, bool targetIsComplete,
        IReadOnlyList<StyleShootV2Companion> userCompanions, IReadOnlyList<StyleShootV2Companion> styleCompanions,
        IReadOnlyList<StyleShootV2Companion> publicPool, string sheetPath, Action<string>? log, StylePhotoBrief? styleBrief,
        string productDescription, string? targetCategory, IReadOnlyDictionary<string, string>? itemPolicy,
        IReadOnlyList<string> lookSupplied, int variationSeed, IReadOnlyList<string> recent, string? styleName,
        bool allowIncomplete)
    {
        var ownRoles = OwnRoles(targetRole, targetIsComplete);
        var targetKey = StyleShootV2ItemPolicy.TargetCategoryKey(targetCategory);
        var supplied = lookSupplied.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var required = RequiredRoles(targetIsComplete ? "SET" : targetRole)
            .Concat(StyleShootV2ItemPolicy.Required(itemPolicy)
                .Where(category => !string.Equals(category, targetKey, StringComparison.OrdinalIgnoreCase))
                .Select(StyleShootV2TargetRole.CompanionRoleForCategory).OfType<string>())
            .Where(role => !ownRoles.Contains(role) && !supplied.Contains(role))
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        // Pieces the user chose are worn whatever their role, and the style's own bag and
        // accessory are worn when the user gave none, as part of the style's look.
        var optional = userCompanions.Select(piece => StyleShootV2TargetRole.CompanionRoleForCategory(piece.Category))
            .OfType<string>().Concat(["bag", "accessory"])
            .Where(role => !ownRoles.Contains(role) && !supplied.Contains(role) && !required.Contains(role))
            .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        var season = StyleShootV2SeasonPolicy.Detect(styleBrief, styleName, productDescription);
        var (selected, missing) = Pick(required, [userCompanions, styleCompanions, publicPool], itemPolicy, season, variationSeed, recent);
        var (extra, _) = Pick(optional, [userCompanions, styleCompanions], itemPolicy, season, variationSeed, recent);
        selected.AddRange(extra);
        if (missing.Count > 0) log?.Invoke("搭配缺少：" + string.Join(",", missing));
        return Finish(targetRole, selected, missing, allowIncomplete, sheetPath, log);
    }

    /// <summary>Fills only the given roles of a complete target (its missing shoes, say) from the user's and the style's pieces.</summary>
    public static StyleShootV2OutfitResolution ResolveCompleteLookGaps(IReadOnlyList<string> gapRoles,
        IReadOnlyList<StyleShootV2Companion> styleCompanions, IReadOnlyList<StyleShootV2Companion> userCompanions,
        string sheetPath, Action<string>? log, StylePhotoBrief? styleBrief, string productDescription,
        IReadOnlyDictionary<string, string>? itemPolicy, int variationSeed, IReadOnlyList<string> recent, string? styleName)
    {
        var season = StyleShootV2SeasonPolicy.Detect(styleBrief, styleName, productDescription);
        var roles = gapRoles.Select(role => role.ToLowerInvariant()).Distinct().ToArray();
        var (selected, missing) = Pick(roles, [userCompanions, styleCompanions], itemPolicy, season, variationSeed, recent);
        return Finish("SET", selected, missing, false, sheetPath, log);
    }

    /// <summary>The piece roles the target itself fills, which no added piece may take.</summary>
    private static HashSet<string> OwnRoles(string targetRole, bool targetIsComplete) =>
        new(targetIsComplete ? ["upper", "lower", "outerwear"] : targetRole switch
        {
            "TOP" => ["upper"],
            "LOWER" => ["lower"],
            "OUTERWEAR" => ["outerwear"],
            "DRESS" or "SET" => ["upper", "lower"],
            "FOOTWEAR" => ["footwear"],
            "BAG" => ["bag"],
            "ACCESSORY" => ["accessory"],
            _ => [],
        }, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// One piece a role from the first pool that has one; within a pool pieces not worn recently
    /// come first, and the seed rotates among them so repeated shoots vary.
    /// </summary>
    private static (List<StyleShootV2Companion> Selected, List<string> Missing) Pick(IReadOnlyList<string> roles,
        IReadOnlyList<StyleShootV2Companion>[] pools, IReadOnlyDictionary<string, string>? itemPolicy,
        StyleShootV2Season season, int seed, IReadOnlyList<string> recent)
    {
        var selected = new List<StyleShootV2Companion>();
        var missing = new List<string>();
        for (var index = 0; index < roles.Count; index++)
        {
            var role = roles[index];
            StyleShootV2Companion? chosen = null;
            foreach (var pool in pools)
            {
                var candidates = pool
                    .Where(piece => string.Equals(StyleShootV2TargetRole.CompanionRoleForCategory(piece.Category), role, StringComparison.OrdinalIgnoreCase))
                    .Where(piece => piece.Source == StyleShootV2CompanionSource.User
                                    || !StyleShootV2ItemPolicy.IsForbidden(itemPolicy, piece) && !StyleShootV2SeasonPolicy.IsIncompatible(piece, season))
                    .Where(piece => !string.IsNullOrWhiteSpace(piece.Path) && File.Exists(piece.Path))
                    .Where(piece => selected.All(other => other.ItemId != piece.ItemId)).ToArray();
                if (candidates.Length == 0) continue;
                var fresh = candidates.Where(piece => !recent.Contains(piece.ItemId)).ToArray();
                var choices = fresh.Length > 0 ? fresh : candidates;
                chosen = choices[(int)((uint)(seed + index) % (uint)choices.Length)];
                break;
            }
            if (chosen is null) missing.Add(role);
            else selected.Add(chosen);
        }
        return (selected, missing);
    }

    private static StyleShootV2OutfitResolution Finish(string targetRole, List<StyleShootV2Companion> selected,
        List<string> missing, bool allowIncomplete, string sheetPath, Action<string>? log)
    {
        var sheet = selected.Count > 0 ? WriteSheet(selected, sheetPath) : null;
        if (sheet is not null) log?.Invoke($"搭配：{string.Join("、", selected.Select(piece => piece.Name))}（{selected.Count} 件）。");
        return new StyleShootV2OutfitResolution(missing.Count == 0 || allowIncomplete, targetRole, selected, missing)
        {
            SheetPath = sheet
        };
    }

    /// <summary>The pieces side by side on white, three to a row, each fitted into a square cell.</summary>
    private static string WriteSheet(IReadOnlyList<StyleShootV2Companion> pieces, string path)
    {
        const int cell = 640, gap = 24;
        var columns = Math.Min(3, pieces.Count);
        var rows = (pieces.Count + columns - 1) / columns;
        var info = new SKImageInfo(columns * cell + (columns + 1) * gap, rows * cell + (rows + 1) * gap);
        using var surface = SKSurface.Create(info);
        var canvas = surface.Canvas;
        canvas.Clear(SKColors.White);
        for (var index = 0; index < pieces.Count; index++)
        {
            using var bitmap = ImageFiles.LoadUpright(pieces[index].Path!, cell);
            var scale = Math.Min((float)cell / bitmap.Width, (float)cell / bitmap.Height);
            float width = bitmap.Width * scale, height = bitmap.Height * scale;
            float left = gap + index % columns * (cell + gap) + (cell - width) / 2;
            float top = gap + index / columns * (cell + gap) + (cell - height) / 2;
            using var image = SKImage.FromBitmap(bitmap);
            canvas.DrawImage(image, SKRect.Create(left, top, width, height), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
        }
        using var snapshot = surface.Snapshot();
        using var data = snapshot.Encode(SKEncodedImageFormat.Png, 100);
        return ImageFiles.Save(data, path);
    }
}
