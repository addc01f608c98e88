using AIVideoStudio.Core.Services.StyleShootV2;

namespace AIVideoStudio.App.Platform.StyleShootV2;

/// <summary>The photo page's V2 shoot: its input and target plan handed to <see cref="StyleShootV2AppPreparer"/>.</summary>
public static class StyleShootV2ComposerPreparer
{
    public static async Task<StyleShootV2AppPrepareResult> PrepareAsync(StyleShootV2ComposerInput input, CancellationToken cancellationToken)
    {
        var plan = input.Target;
        if (!plan.Supported) throw new InvalidOperationException("目标不支持 V2：" + plan.UnsupportedReason);
        // The user's own pieces come first; the set's further products follow unless the user gave that item.
        var companions = (input.UserCompanions ?? []).Concat((plan.Companions ?? [])
            .Where(piece => input.UserCompanions?.All(user => user.ItemId != piece.ItemId) ?? true)).ToArray();
        var result = await StyleShootV2AppPreparer.PrepareAsync(input.Client, input.ViewModel, input.Selection, input.Resolved,
            input.IdentityPath, plan.ProductPath, plan.Role, plan.Category, plan.Description, input.JobId, input.Title,
            input.OutputDirectory, input.WorkDirectory, input.Log, cancellationToken,
            userCompanions: companions.Length > 0 ? companions : null,
            targetIsCompleteOverride: plan.IsComplete || input.LookBoard == true || input.WhiteBoard == true,
            lookPath: plan.LookPath, lookSuppliedRoles: plan.LookSuppliedRoles, lookOverriddenRoles: plan.LookOverriddenRoles,
            lookAuthority: plan.LookAuthority, detailPath: plan.DetailPath, runCache: input.RunCache,
            makeupPath: input.MakeupPath, makeupDescription: input.MakeupDescription,
            productPaths: input.Targets.Count > 0 ? input.Targets : plan.ProductPaths,
            backgroundPathsOverride: input.BackgroundPathsOverride, backgroundLabelOverride: input.BackgroundLabelOverride,
            backgroundKindOverride: input.BackgroundKindOverride, backgroundSourceOverride: input.BackgroundSource,
            countOverride: input.Count, framingPlanOverride: input.FramingPlan, aspectOverride: input.AspectRatio,
            resolutionOverride: input.Resolution, lineOverride: input.Line, lookBoardOverride: input.LookBoard,
            whiteBoardOverride: input.WhiteBoard, backgroundStartIndex: input.BackgroundStartIndex,
            randomIdentityProfile: input.RandomIdentityProfile, randomIdentitySummary: input.RandomIdentitySummary,
            randomIdentityGender: input.RandomIdentityGender, randomIdentitySeed: input.RandomIdentitySeed,
            productFitLock: input.ProductFitLock).ConfigureAwait(false);
        if (result.Job is { ClientShoot: { } spec } job)
        {
            job.CatalogSource = input.CatalogSource;
            job.QianchuanSource = input.ViewModel.CurrentQianchuanSource;
            spec.HidePrivateStyleInputs = input.HidePrivateStyleInputs;
            spec.PublicStylePreviewPath = input.HidePrivateStyleInputs ? input.PublicStylePreviewPath : null;
        }
        return result;
    }
}
