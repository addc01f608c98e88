/*
 * Immutable records carry client shoot data: shots and an optional look card, each holding a
 * prompt, its path and reference paths, are grouped with shoot-wide settings, while the result
 * record keeps an output path with its prompt path and settings.
 */
using System.Collections.Generic;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// References is an array, so record equality compares it by reference, not by contents.
/// </summary>
public sealed record ClientShootPreparedShot(
    string Prompt,
    string PromptPath,
    string[] References,
    string? AspectRatio = null,
    string? CameraAngle = null);

public sealed record ClientShootPreparedLookCard(
    string Prompt,
    string PromptPath,
    string[] References,
    string? AspectRatio = null);

/// <summary>
/// Members after CompleteOutfitTarget are optional, defaulting to null or false when omitted.
/// </summary>
public sealed record ClientShootPrepared(
    IReadOnlyList<ClientShootPreparedShot> Shots,
    string Capture,
    string WearingRole,
    string BaseLayer,
    bool CompleteOutfitTarget,
    ClientShootPreparedLookCard? LookCard = null,
    string? MakeupPath = null,
    bool IdentityLook = false,
    bool LookBoardTarget = false,
    string? ToneTargetPath = null,
    StyleOutfitSubmissionManifest? OutfitSubmission = null,
    bool WhiteBoardTarget = false,
    string? RandomIdentityProfile = null,
    string? RandomIdentityGender = null);

public sealed record ClientShootResult(string OutputPath, string PromptPath, string Capture, string WearingRole, string BaseLayer);
