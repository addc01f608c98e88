/*
 * Builds and shows the fee confirmation dialog that comes before a paid detail or analysis run,
 * plus two thin forwarders to the overflow and facts-editor dialogs. ConfirmGenerationAsync uses a
 * CostConfirmScope to filter products to detail-template ones and turn each into a cost row. That
 * scope also carries the page, the dialog and the confirmed flag that is read once the awaited
 * dialog closes. Amounts are kept in cents and divided by 100m only for display.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage
{
    /// <summary>
    /// The fee dialog before a paid run: one row per detail-template product (analysis cost, or none when its
    /// current analysis is reused, and the detail fee), with pending and failed quotes named. True only on confirm.
    /// </summary>
    private async Task<bool> ConfirmGenerationAsync(IReadOnlyList<ProductState> products, bool analysisOnly = false, bool standaloneBlank = false)
    {
        // A blank standalone run skips the dialog and counts as confirmed.
        if (standaloneBlank) return true;
        var scope = new CostConfirmScope { page = this, analysisOnly = analysisOnly };
        var rows = products.Where(scope.IsDetailTemplateProduct).Select(scope.BuildCostRow).ToArray();
        // With no detail-template products there is nothing to price, so the run goes ahead
        // without asking.
        if (rows.Length == 0) return true;
        // Totals sum every row, not only the eight that are listed.
        var analysis = rows.Sum(row => row.AnalysisCent);
        var detail = rows.Sum(row => row.DetailCent);
        var table = new StackPanel { Spacing = 5 };
        foreach (var row in rows.Take(8))
        {
            // Status precedence is reuse, then failed, then pending, and only then the analysis
            // price; for example, AnalysisCent 150 shows as ¥1.50.
            var state = row.Ready ? "复用分析" : row.Failed ? "报价失败" : row.Pending ? "报价待获取" : $"分析 ¥{row.AnalysisCent / 100m:F2}";
            if (row.MissingSelling) state += " · 缺少卖点，将重新识别";
            table.Children.Add(new TextBlock { Text = $"{row.Name} · {state}" + (analysisOnly ? "" : $" · 详情 ¥{row.DetailCent / 100m:F2}"), TextWrapping = TextWrapping.Wrap });
        }
        // With 11 rows, eight are listed and this line reports 3 more.
        if (rows.Length > 8) table.Children.Add(new TextBlock { Text = $"另有 {rows.Length - 8} 款未列出", FontSize = 11, Opacity = .7 });
        var content = new StackPanel { Spacing = 12, Width = 520 };
        content.Children.Add(new TextBlock
        {
            Text = analysisOnly ? $"将识别 {rows.Length} 款商品资料；识别后打开核对窗口，不会自动生成详情。" : $"将生成 {rows.Length} 款详情页；确认后开始分析并在本机排版。",
            TextWrapping = TextWrapping.Wrap
        });
        content.Children.Add(table);
        content.Children.Add(new TextBlock
        {
            Text = analysisOnly ? $"分析 ¥{analysis / 100m:F2}" : $"分析 ¥{analysis / 100m:F2} + 详情页 ¥{detail / 100m:F2} = 合计 ¥{(analysis + detail) / 100m:F2}",
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, FontSize = 15
        });
        // Pending or failed quotes still count in the totals at their current cent values, so this
        // note tells the user they will be fetched first.
        if (rows.Any(row => row.Pending || row.Failed))
            content.Children.Add(new TextBlock { Text = "报价未就绪或失败的商品会先获取报价，未获取到不会提交分析。", FontSize = 12, Opacity = .7, TextWrapping = TextWrapping.Wrap });
        var cancel = new Button { Content = "取消", MinWidth = 110 };
        var confirm = new Button { Content = analysisOnly ? $"确认识别 ¥{analysis / 100m:F2}" : $"确认生成 ¥{(analysis + detail) / 100m:F2}", MinWidth = 170 };
        ApplyButtonStyle(cancel, "GlassButtonStyle");
        ApplyButtonStyle(confirm, "PrimaryActionButtonStyle");
        content.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10, HorizontalAlignment = HorizontalAlignment.Right, Children = { cancel, confirm } });
        // The dialog sets no built-in buttons, so the returned ContentDialogResult is ignored and
        // the answer comes from scope.confirmed.
        scope.dialog = new ContentDialog { Title = analysisOnly ? "确认识别商品资料" : "确认生成详情页", Content = content, RequestedTheme = ElementTheme.Dark, XamlRoot = XamlRoot };
        confirm.Click += scope.OnConfirmClick;
        cancel.Click += scope.OnCancelClick;
        await ShowDialogAsync(scope.dialog);
        return scope.confirmed;
    }

    /// <summary>
    /// Forwards to ResolveRoleOverflowAsync with the same values in a different parameter order.
    /// </summary>
    private Task<ContentDialogResult> ShowOverLimitChoiceAsync(ProductState state, DetailProductionFacts facts,
        DetailProductionAutomaticRecipeBuilder.DetailProductionRoleTrimResult trim, bool detailOver, bool lookOver, DetailProductionTemplate template, int lookLimit) =>
        ResolveRoleOverflowAsync(facts, detailOver, lookOver, lookLimit, state, template, trim);

    /// <summary>Opens the facts editor for a product; after an AI identification it opens for review.</summary>
    private Task EditFactsAsync(ProductState state, bool aiStart, bool aiStartPro) =>
        ShowMissingInformationAsync(state, manualSeed: !aiStart && !aiStartPro, reviewOnly: aiStart || aiStartPro);
}
