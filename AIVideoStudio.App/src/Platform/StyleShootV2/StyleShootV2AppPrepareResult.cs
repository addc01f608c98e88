/*
 * Positional record that groups a job record with its readiness, style assets and outfit
 * resolution, so they travel together as one value.
 */
namespace AIVideoStudio.App.Platform.StyleShootV2;

public sealed record StyleShootV2AppPrepareResult(
    AIVideoStudio.Core.Models.JobRecord Job,
    AIVideoStudio.Core.Services.StyleShootV2.StyleShootV2Readiness Readiness,
    StyleShootV2StyleAssets StyleAssets,
    AIVideoStudio.Core.Services.StyleShootV2.StyleShootV2OutfitResolution Outfit);
