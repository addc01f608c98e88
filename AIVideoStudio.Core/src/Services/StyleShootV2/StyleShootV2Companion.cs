namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>One outfit piece worn with the target product, with its product picture.</summary>
public sealed record StyleShootV2Companion(
    string ItemId,
    string Name,
    string? Category,
    string? Path,
    StyleShootV2CompanionSource Source,
    string? NameEnglish);
