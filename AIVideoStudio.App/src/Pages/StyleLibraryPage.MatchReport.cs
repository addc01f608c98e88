using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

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

    // The products of a match dry run, ticked into the quote (AnalyzeStyleMatches).
    private sealed partial class QuoteDialogScope
    {
        // One product: its cover, name and price; ticking it counts it in the quote.
        internal Border Card(JsonElement row)
        {
            var id = BatchText(row, "garment_id");
            var check = new CheckBox { Content = BatchText(row, "name") };
            var cover = new Image { Height = 160, Stretch = Stretch.Uniform };
            var placeholder = Text("正在加载商品图片…", 11);
            var counts = Text(MatchFlag(row, "cached") ? "已有结果 · 免费读取" : $"¥{BatchNumber(row, "price_cent") / 100m:0.00}", 11);
            var card = new Border { Child = new StackPanel { Spacing = 4, Children = { new Grid { Children = { cover, placeholder } }, check, counts } },
                Padding = new Thickness(8), CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(1) };
            UpdateBatchCardBrushes(card, check);
            check.Checked += (_, _) => SelectBatchCard(id, card, check);
            check.Unchecked += (_, _) => DeselectBatchCard(id, card, check);
            checks.Add(check);
            coverStarts.Add(() => LoadBatchCardCoverAsync(row, cover, placeholder, counts));
            return card;
        }
    }
}
