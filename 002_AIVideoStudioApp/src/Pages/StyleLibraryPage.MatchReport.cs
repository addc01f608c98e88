using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    // The lineage the match journal's local rows are written under: the signed-in session.
    MatchTraffic traffic => new(_session);

    sealed record MatchTraffic(string CurrentLineageToken);

    // The shop the products are matched for; none is chosen on this page, so rows written for a
    // shop are not this page's.
    QianchuanShop? _shop;

    // A local journal row is this page's when it names no other lineage and no other shop.
    static bool MatchHistoryRowIsOwn(JsonElement row, string lineage, string? shopId) =>
        BatchText(row, "lineage_token") is var own && (own.Length == 0 || own == lineage)
        && (BatchText(row, "shop_id") is not { Length: > 0 } shop || shop == shopId);

    // Matching runs on the stored style: its id, once the service still has it.
    async Task<string> EnsureStyleStoredAsync(StyleLibraryStyle style, CancellationToken ct)
    {
        var stored = await (_client ?? throw new InvalidOperationException("风格库尚未加载。")).GetStyleAsync(style.StyleId, ct);
        CheckSession();
        return stored.StyleId;
    }
}
