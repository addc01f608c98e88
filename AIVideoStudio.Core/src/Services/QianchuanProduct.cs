/*
 * A promoted product as read from the cloud pool's JSON. Its image list is the cover followed by
 * the content images, with blank entries dropped and exact duplicates kept once, in first-seen
 * order.
 */
using System.Text.Json.Serialization;

namespace AIVideoStudio.Core.Services;

/// <summary>A promoted product saved in the account's shared Qianchuan pool.</summary>
public sealed record QianchuanProduct
{
    /// <summary>The pool's id; ProductId is the shop platform's.</summary>
    public string Id { get; init; } = "";
    public string? ProductId { get; init; }
    public string Name { get; init; } = "";
    /// <summary>
    /// The Qianchuan import names each product's download folder after this value, and uses Id
    /// instead when it is empty.
    /// </summary>
    public string StyleNo { get; init; } = "";
    public string? CategoryName { get; init; }
    public string? CoverUrl { get; init; }
    public string? DetailUrl { get; init; }
    public IReadOnlyList<string> DetailUrls { get; init; } = [];
    public string[]? Tags { get; init; }
    public int? SellNum { get; init; }
    public int? StockNum { get; init; }
    public bool IsRestricted { get; init; }
    public IReadOnlyList<string>? UnavailableReasons { get; init; }
    /// <summary>
    /// Bound to the JSON field updatedAt rather than to the property's own name.
    /// </summary>
    [JsonPropertyName("updatedAt")]
    public DateTimeOffset? UpdatedAtValue { get; init; }
    public QianchuanShop? Shop { get; init; }
    public ProductContent? Content { get; init; }

    /// <summary>The cover first, then the detail images, each once.</summary>
    public IReadOnlyList<string> ImageUrls() =>
        new[] { CoverUrl }.Concat(Content?.Images ?? []).Where(url => !string.IsNullOrWhiteSpace(url)).Select(url => url!)
            .Distinct(StringComparer.Ordinal).ToList();

    /// <summary>
    /// In ImageUrls these Images come after the cover; a null list adds nothing.
    /// </summary>
    public sealed record ProductContent(IReadOnlyList<string>? SellingPoints, decimal? Price, string? Currency, IReadOnlyList<string>? Images);
}
