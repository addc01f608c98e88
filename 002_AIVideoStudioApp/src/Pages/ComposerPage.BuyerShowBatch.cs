using AIVideoStudio.Core.Services.StyleShootV2;

namespace AIVideoStudio.App.Pages;

// The buyer-show batch's target role (.2's PrepareBuyerShowBatchRecordAsync).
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
}
