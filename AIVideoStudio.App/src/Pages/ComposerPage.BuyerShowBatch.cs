using AIVideoStudio.App.Platform.StyleShootV2;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Services.StyleShootV2;

namespace AIVideoStudio.App.Pages;

// The buyer-show batch's target role and auto styling (.2's PrepareBuyerShowBatchRecordAsync, .ClientShootSubmit.cs).
public sealed partial class ComposerPage
{
    /// <summary>
    /// The wearing role of the garments shot: the catalog category says it first, else the first target
    /// whose file name names a kind of garment; UNKNOWN when neither does.
    /// </summary>
    private static Task<(string Role, string Source)> ResolveTargetWearingRoleAsync(string? category,
        IReadOnlyList<string> targets, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var role = StyleShootV2TargetRole.Normalize(null, category);
        if (role != "UNKNOWN") return Task.FromResult((role, "catalog"));
        foreach (var target in targets)
        {
            role = StyleShootV2TargetRole.Normalize(null, Path.GetFileNameWithoutExtension(target));
            if (role != "UNKNOWN") return Task.FromResult((role, "file-name"));
        }
        return Task.FromResult(("UNKNOWN", ""));
    }

    /// <summary>
    /// Auto styling of a buyer-show unit: the pieces its target does not cover, picked from the public
    /// companion pool in the photos' style, and their outfit sheet. Not used (UseAuto false) when the
    /// target's role is unknown, no account is signed in, or the outfit cannot be completed.
    /// </summary>
    private async Task<(bool UseAuto, string? SheetPath, IReadOnlyList<(string Role, string Label, string Path)>? Companions)>
        ResolveBuyerShowCompanionsAsync(IReadOnlyList<string> photos, CreativeDirection direction, string? catalogPrompt,
            string? category, string? unitName, string workspaceDirectory, CancellationToken cancellationToken,
            IReadOnlyList<string> targets, string? targetRole, string jobId)
    {
        void Log(string message) => Services.Logger.Write($"买家秀自动搭配（任务 {jobId}）：{message}");
        var role = targetRole ?? (await ResolveTargetWearingRoleAsync(category, targets, cancellationToken)).Role;
        var client = CreateStyleShootClient();
        if (role == "UNKNOWN" || client is null || photos.Count == 0)
        {
            Log(role == "UNKNOWN" ? "商品类型未知，按原图拍摄。" : "未登录云端账号，按原图拍摄。");
            return (false, null, null);
        }
        var description = catalogPrompt is { Length: > 0 } ? catalogPrompt : unitName ?? "";
        var roles = StyleShootV2OutfitResolver.RequiredRoles(role);
        var pool = roles.Count == 0 ? Array.Empty<StyleShootV2Companion>()
            : await StyleShootV2PublicCompanionFiller.FillAsync(client, roles, direction.Brief, description, null,
                Path.Combine(workspaceDirectory, "public-companions"), 5, [], Log, cancellationToken);
        var outfit = StyleShootV2OutfitResolver.Resolve(role, false, [], [], pool,
            Path.Combine(workspaceDirectory, "outfit-sheet.png"), Log, direction.Brief, description, category, null, [],
            jobId.Aggregate(17, (hash, c) => unchecked(hash * 31 + c)), [], null, false);
        if (!outfit.Ready)
        {
            Log("搭配不完整（缺少 " + string.Join("、", outfit.MissingRoles) + "），按原图拍摄。");
            return (false, null, null);
        }
        var companions = outfit.Selected.Where(piece => File.Exists(piece.Path))
            .Select(piece => (StyleShootV2TargetRole.CompanionRoleForCategory(piece.Category) ?? "accessory", piece.Name, piece.Path!))
            .ToArray();
        return (true, outfit.SheetPath, companions);
    }
}
