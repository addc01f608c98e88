namespace AIVideoStudio.Core.Services;

/// <summary>A Qianchuan product picked for import into the garment library, as found in its shop.</summary>
public sealed record QianchuanSupplierImportDraft(
    string Name,
    string Title,
    string UserId,
    string AccountId,
    string? ProductId,
    string? DetailUrl,
    string? CoverUrl,
    IReadOnlyList<string> DetailUrls);
