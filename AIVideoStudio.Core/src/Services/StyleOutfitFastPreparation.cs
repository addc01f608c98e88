using System.Text.Json;
using System.Text.Json.Nodes;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The fast outfit path: one observation call on the exact images plans the outfit and its shots.
/// In a batch, the shots the earlier units took (<see cref="StyleOutfitBatchShotContext"/>) are
/// handed over so this unit poses and frames differently, and its own shots are then recorded.
/// An answer that breaks the contract fails with a <see cref="StyleOutfitFastPlanException"/> code;
/// the caller decides whether to ask again.
/// </summary>
public static class StyleOutfitFastPreparation
{
    /// <summary>Why the inputs need the full planner; null when the fast path can take them.</summary>
    public static string? UnsupportedReason(StyleOutfitInputs inputs) =>
        inputs.Frozen is not null ? "冻结的搭配图需要完整方案复用。"
        : inputs.StatePermissions.Count > 0 ? "指定穿着状态需要完整搭配方案。"
        : null;

    public static async Task<StyleOutfitPreparedSession> PrepareAsync(StyleOutfitInputs inputs, string identityPath,
        string evidenceJson, string sessionDirectory, string scope,
        Func<StyleOutfitAuthorRequest, int, CancellationToken, Task<StyleOutfitAuthorResponse>> author,
        Action<string> log, CancellationToken cancellationToken, StyleOutfitBatchShotContext? batchShotPlan = null)
    {
        if (UnsupportedReason(inputs) is { } reason) throw new StyleOutfitFastPlanException("fast_unsupported", reason);
        var cameraPlan = batchShotPlan is null ? null : new JsonObject
        {
            ["UnitIndex"] = batchShotPlan.UnitIndex,
            ["UnitCount"] = batchShotPlan.UnitCount,
            ["BaseFramingPlan"] = JsonSerializer.SerializeToNode(batchShotPlan.BaseFramingPlan, StyleOutfitAuthoring.JsonOptions),
            ["TakenShots"] = JsonSerializer.SerializeToNode(batchShotPlan.Ledger?.Taken(batchShotPlan.UnitIndex) ?? [],
                StyleOutfitAuthoring.JsonOptions),
        };
        var request = StyleOutfitSessionPreparation.Request(inputs, identityPath, evidenceJson, cameraPlan);
        var prepared = await StyleOutfitSessionPreparation.ReadCachedAsync(sessionDirectory, scope, request, cancellationToken);
        if (prepared is null)
        {
            var response = await author(request, 1, cancellationToken);
            prepared = StyleOutfitSessionPreparation.Prepared(inputs, identityPath, request,
                StyleOutfitSessionPreparation.Plan(inputs, response.Raw, true));
            await StyleOutfitSessionPreparation.SaveAsync(sessionDirectory, scope, prepared, cancellationToken);
        }
        else log("快速搭配：复用同一请求已保存的方案。");
        batchShotPlan?.Ledger?.Record(batchShotPlan.UnitIndex, prepared.Session.Shots);
        return prepared;
    }
}
