/*
 * Immutable records carry one planning call: a request goes in, and a result comes out bundling a
 * JSON recipe, per-look plans, a novelty summary, the raw JSON text and a log.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// Only the first four values must be given. AvoidPersonas defaults to null rather than an empty
/// list, so readers must handle null.
/// </summary>
public sealed record OotdPlanningRequest(
    string IdentityPath,
    IReadOnlyList<string> SkuPaths,
    int DurationSeconds,
    int LookCount,
    int Seed = 0,
    string SkuNote = "",
    string IdentityNote = "",
    IReadOnlyList<string>? AvoidPersonas = null,
    bool FixedScene = false,
    bool PreserveOutfit = false);

public sealed record OotdPlan(
    string FormatId,
    string SceneId,
    string HookId,
    IReadOnlyList<string> Actions,
    IReadOnlyList<string> TextOverlay,
    string AudioId);

public sealed record OotdNovelty(
    int Score,
    IReadOnlyList<string> NewScenes,
    IReadOnlyList<string> NewFormats,
    IReadOnlyList<string> NewHooks,
    string WildcardScene,
    IReadOnlyDictionary<string, string> HeroByLook,
    IReadOnlyList<string> Moods);

/// <summary>
/// Record equality compares Recipe and the lists by reference, not by their JSON or element
/// contents.
/// </summary>
public sealed record OotdPlanningResult(
    JsonObject Recipe,
    IReadOnlyList<OotdPlan> Plans,
    OotdNovelty Novelty,
    string RawJson,
    IReadOnlyList<string> Log);
