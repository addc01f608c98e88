/*
 * Gathers the values a style-shoot composer run takes into one record with init-only properties:
 * the cloud library client, the view model, the chosen and resolved style, the target plan and
 * list, identity and directory paths, and optional overrides for backgrounds, framing, output
 * shape, companions, makeup and random identity.
 */
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Services.StyleShootV2;

namespace AIVideoStudio.App.Platform.StyleShootV2;

/// <summary>
/// As a positional record it compares by value and supports with-expressions. Only the first eleven
/// values are required; every parameter after WorkDirectory has a default of null, false, zero or
/// Generate.
/// </summary>
public sealed record StyleShootV2ComposerInput(
    CloudStyleLibraryClient Client,
    ComposerViewModel ViewModel,
    StyleShootSelection Selection,
    StyleShootReference Resolved,
    StyleShootV2TargetPlan Target,
    IReadOnlyList<string> Targets,
    string IdentityPath,
    string JobId,
    string Title,
    string OutputDirectory,
    string WorkDirectory,
    CatalogGenerationSource? CatalogSource = null,
    bool HidePrivateStyleInputs = false,
    string? PublicStylePreviewPath = null,
    IReadOnlyList<string>? BackgroundPathsOverride = null,
    string? BackgroundLabelOverride = null,
    StyleShootV2BackgroundKind? BackgroundKindOverride = null,
    StyleShootV2BackgroundSource BackgroundSource = StyleShootV2BackgroundSource.Generate,
    int BackgroundStartIndex = 0,
    int? Count = null,
    IReadOnlyList<PhotoFraming>? FramingPlan = null,
    string? AspectRatio = null,
    string? Resolution = null,
    string? Line = null,
    IReadOnlyList<StyleShootV2Companion>? UserCompanions = null,
    bool? LookBoard = null,
    bool? WhiteBoard = null,
    string? MakeupPath = null,
    string? MakeupDescription = null,
    StyleShootV2RunCache? RunCache = null,
    Action<string>? Log = null,
    string? RandomIdentityProfile = null,
    string? RandomIdentitySummary = null,
    string? RandomIdentityGender = null,
    string? RandomIdentitySeed = null,
    string? ProductFitLock = null);
