namespace AIVideoStudio.Core.Services;

/// <summary>The product facts the copy may rest on; anything not here must not be claimed.</summary>
public sealed record QianchuanCopyFacts(
    string Name,
    string? Category,
    string? Shop,
    IReadOnlyList<string>? Tags,
    IReadOnlyList<string>? SellingPoints,
    decimal? Price,
    string? Currency);
