/*
 * Holds two async helpers for the detail production page. The first builds a cost confirmation
 * dialog in code and returns true only when the user presses its confirm button. The second scans
 * a product folder, builds an automatic layout plan from it, trims that plan and refreshes its
 * region mask, then stores the results on the shared ProductState. Both write progress to Logger,
 * and the second also uses _vm to pick the render plan and to refresh the view. In the second
 * helper the input is scanned first, the template is then chosen and the plan built from both, and
 * the trim and mask request run on that plan last.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.ComponentModel;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.Views;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage : Page
{
    /// <summary>
    /// Returns true without showing anything when standaloneBlank is set or no product needs work,
    /// and returns false when the dialog cannot open.
    /// </summary>
    private async Task<bool> ConfirmGenerationAsync(
        IReadOnlyList<ProductState> products,
        bool analysisOnly = false,
        bool standaloneBlank = false)
    {
        if (standaloneBlank) return true;
        // A product counts only if it is not running and not succeeded. Outside analysis-only mode
        // its draft must also not be ready, so a product with a ready draft is dropped unless
        // analysisOnly is true.
        var targets = products.Where(product =>
            !product.IsRunning && product.Status is not ProductionItemStatus.Succeeded &&
            (analysisOnly || !_vm.DraftReady(product))).ToArray();
        if (targets.Length == 0) return true;
        var rows = targets.Select(product =>
        {
            // Uses the product's own Analysis quote first and otherwise asks the analysis account
            // for a full-mode price. If both are missing the quote is null, which gives
            // AnalysisCent 0 and may mark the row Pending.
            var quote = product.Analysis ?? _analysisAccount?.Cents(DetailProductionFlow.Analysis,
                DetailExecutionMode.Full);
            return new
            {
                product.Name,
                AnalysisCent = quote?.Actual ?? 0,
                DetailCent = DetailAccount.Cents(DetailProductionFlow.DetailRender, DetailExecutionMode.Full).Actual,
                product.Reused,
                Pending = !product.Reused && !product.Cancelled && quote is null,
                Failed = product.Cancelled,
                product.NeedsSellingRefresh
            };
        }).ToArray();
        // All sums are in cents and cover every target, including rows that are not listed in the
        // table. For example, rows with 150 and 0 analysis cents and 0 detail cents give analysis
        // 150, shown as ¥1.50.
        var analysis = rows.Sum(row => row.AnalysisCent);
        var detail = rows.Sum(row => row.DetailCent);
        var pending = rows.Count(row => row.Pending);
        var failed = rows.Count(row => row.Failed);
        var ink = UiBrush(0xff, 0xf2, 0xf3, 0xf5);
        var muted = UiBrush(0xff, 0xa2, 0xa7, 0xb0);
        var weak = UiBrush(0xff, 0x71, 0x76, 0x7f);
        var accent = UiBrush(0xff, 0xb7, 0xa6, 0xf9);
        var wash = UiBrush(0x18, 0x82, 0x8e, 0xa5);
        var edge = UiBrush(0xff, 0x43, 0x4b, 0x5b);
        var table = new StackPanel { Spacing = 5 };
        // The header and each row use the same four column widths, so the columns line up; a width
        // changed in one place must be changed in the other too.
        var header = new Grid { ColumnSpacing = 8 };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(86) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(74) });
        AddCompositionText(header, 0, "商品", 11, weak);
        AddCompositionText(header, 1, "分析", 11, weak, true);
        AddCompositionText(header, 2, "详情", 11, weak, true);
        AddCompositionText(header, 3, "合计", 11, weak, true);
        table.Children.Add(header);
        // At most eight rows are drawn. With 11 targets, 8 rows appear and the note below reports
        // the remaining 3.
        foreach (var row in rows.Take(8))
        {
            var grid = new Grid { ColumnSpacing = 8 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(86) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(74) });
            AddCompositionText(grid, 0, row.Name, 12, ink);
            // The label is chosen in this order: reused, then quote failed, then pending, then the
            // price. A reused row therefore never shows a price, even when a quote exists.
            var analysisText = row.Reused ? "复用" :
                row.Failed ? "报价失败" :
                row.Pending ? "待获取" : $"¥{row.AnalysisCent / 100m:F2}";
            AddCompositionText(grid, 1, analysisText, 12, row.Reused ? weak : muted, true);
            // In analysis-only mode the detail column shows a dash, and a zero detail price shows
            // the free label. The total column in the next line always adds both cents.
            AddCompositionText(grid, 2, analysisOnly ? "—" :
                row.DetailCent == 0 ? "免费" : $"¥{row.DetailCent / 100m:F2}", 12, muted, true);
            AddCompositionText(grid, 3, $"¥{(row.AnalysisCent + row.DetailCent) / 100m:F2}", 12, accent, true);
            table.Children.Add(grid);
        }
        if (rows.Length > 8) table.Children.Add(new TextBlock { Text = $"另有 {rows.Length - 8} 款未列出",
            FontSize = 11, Foreground = weak });

        var content = new StackPanel { Spacing = 12, Width = 520 };
        content.Children.Add(new TextBlock
        {
            Text = analysisOnly
                ? $"将识别 {targets.Length} 款商品资料；识别后打开核对窗口，不会自动生成详情。"
                : $"将生成 {targets.Length} 款详情页；确认后开始分析并在本机排版。",
            Foreground = ink,
            TextWrapping = TextWrapping.Wrap
        });
        content.Children.Add(new Border
        {
            Padding = new Thickness(12),
            CornerRadius = new CornerRadius(10),
            Background = wash,
            BorderBrush = edge,
            BorderThickness = new Thickness(1),
            Child = table
        });
        // The summary line uses nested conditionals. Analysis-only mode shows just the analysis
        // cost. Otherwise, zero detail with zero analysis gives the no-charge message, zero detail
        // alone gives the analysis cost plus free layout, and any detail cost gives the full sum.
        content.Children.Add(new TextBlock
        {
            Text = analysisOnly ? $"分析 ¥{analysis / 100m:F2}" :
                detail == 0 ? analysis == 0 ? "本次不扣费（分析结果复用；详情页本机排版免费）" :
                $"分析 ¥{analysis / 100m:F2}；详情页本机排版免费" :
                $"分析 ¥{analysis / 100m:F2} + 详情页 ¥{detail / 100m:F2} = 合计 ¥{(analysis + detail) / 100m:F2}",
            Foreground = ink,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            FontSize = 15
        });
        // These warnings appear only when their counts are above zero, so a fully quoted batch
        // shows none of them.
        if (pending > 0) content.Children.Add(new TextBlock
        {
            Text = $"其中 {pending} 款的分析报价尚未就绪；确认后会先获取报价，未获取到不会提交分析。",
            Foreground = weak,
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        });
        if (failed > 0) content.Children.Add(new TextBlock
        {
            Text = $"其中 {failed} 款的分析报价失败，本轮会跳过该款，不会提交分析；可关闭后重新获取报价。",
            Foreground = UiBrush(0xff, 0xd9, 0xa6, 0x41),
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        });
        var refreshCount = rows.Count(row => row.NeedsSellingRefresh);
        if (refreshCount > 0)
        {
            content.Children.Add(new TextBlock
            {
                Text = $"其中 {refreshCount} 款资料缺少卖点，将重新识别分析（费用已计入）；识别出卖点后继续排版，不会生成空白文案区。",
                Foreground = UiBrush(0xff, 0xd9, 0xa6, 0x41),
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap
            });
        }
        content.Children.Add(new TextBlock
        {
            Text = "分析会把图片压缩副本和文档文本发送给模型；详情页在本机排版并导出。取消不会调用模型。",
            Foreground = muted,
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        });
        if (!analysisOnly) content.Children.Add(new TextBlock
        {
            Text = "详情页在本机排版，免费；只有需要重新识别资料时才会产生分析费。补资料后重排不会重复收分析费。",
            Foreground = weak,
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        });

        var cancel = new Button { Content = "取消", MinWidth = 110, MinHeight = 40 };
        ApplyButtonStyle(cancel, "GlassButtonStyle");
        // The confirm label carries the total only when it is nonzero. For example, analysis 150
        // and detail 0 in normal mode give "确认生成 ¥1.50".
        var confirm = new Button
        {
            Content = analysisOnly ? $"确认识别 ¥{analysis / 100m:F2}" :
                analysis + detail == 0 ? "确认生成" : $"确认生成 ¥{(analysis + detail) / 100m:F2}",
            MinWidth = 170,
            MinHeight = 40
        };
        ApplyButtonStyle(confirm, "PrimaryActionButtonStyle");
        // The star-sized first column takes up the spare width, which pushes the two auto-sized
        // buttons to the right edge.
        var buttons = new Grid { ColumnSpacing = 10, Margin = new Thickness(0, 4, 0, 0) };
        buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(cancel, 1);
        buttons.Children.Add(cancel);
        Grid.SetColumn(confirm, 2);
        buttons.Children.Add(confirm);

        var root = new Grid { RowSpacing = 12 };
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // The scroll viewer caps the content at 430 pixels, so a long table scrolls while the
        // button row below stays visible.
        root.Children.Add(new ScrollViewer { Content = content, MaxHeight = 430,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled });
        Grid.SetRow(buttons, 1);
        root.Children.Add(buttons);
        // WinUI 3 needs XamlRoot to be set before a ContentDialog can be shown, so the page's own
        // root is passed in.
        var dialog = new ContentDialog
        {
            Title = analysisOnly ? "确认识别商品资料" : "确认生成详情页",
            Content = root,
            RequestedTheme = ElementTheme.Dark,
            XamlRoot = XamlRoot
        };
        // The dialog has no built-in buttons, so this flag is the only signal of consent. Closing
        // the dialog any other way leaves it false, and the ShowAsync result is only logged.
        var confirmed = false;
        confirm.Click += (_, _) => { confirmed = true; dialog.Hide(); };
        cancel.Click += (_, _) => dialog.Hide();
        // The resource overrides are set before ShowAsync so the first render already uses them.
        dialog.Resources["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"];
        dialog.Resources["ContentDialogCornerRadius"] = new CornerRadius(16);
        dialog.Resources["ContentDialogMaxWidth"] = 680.0;
        try
        {
            Logger.Write($"详情确认：显示费用确认（{targets.Length} 款，分析 {analysis} 分，详情 {detail} 分）。");
            var result = await dialog.ShowAsync();
            Logger.Write($"详情确认：结果={result}，确认={confirmed}");
            return confirmed;
        }
        catch (COMException error)
        {
            Logger.Write($"详情确认：对话框打开失败 {error.Message}");
            PageStatus.Text = "已有其他弹窗打开，请先关闭后再生成。";
            return false;
        }
    }

    /// <summary>
    /// Any DetailProductionInputException becomes state.ValidationError. Other exceptions propagate
    /// to the caller.
    /// </summary>
    private async Task EnsureProductMaterialsAsync(
        ProductState state,
        bool manualSeed = false,
        bool reviewOnly = false)
    {
        try
        {
            Logger.Write($"详情页：扫描商品资料 {state.Folder.DisplayName}"); var input = await Services.DetailProductionFormService.BuildFolderInputAsync(state.Folder);
            state.Formats = input.Formats.ToArray();
            // Maps the render plan name to a template, and any name not listed falls back to
            // CjCompositionA.
            state.CompositionTemplate = _vm.DetailRenderPlan(state.EffectiveTarget) switch
            {
                "native_daodi_composite" => AIVideoStudio.Core.Services.DetailProductionTemplate.DaodiComposite,
                "native_evergreen_footwear" => AIVideoStudio.Core.Services.DetailProductionTemplate.EvergreenFootwear,
                _ => AIVideoStudio.Core.Services.DetailProductionTemplate.CjCompositionA
            };
            var compositionTemplate = state.CompositionTemplate;
            // manualSeed chooses between seeding and the automatic structure. The resulting flag
            // feeds the plan builder and later decides whether the semantic mask step runs.
            var structureReady = manualSeed
                ? await Services.ManualCjStructureTemplate.EnsureSeedAsync(compositionTemplate)
                : await Services.ManualCjStructureTemplate.EnsureAutomaticStructureAsync(compositionTemplate);
            var autoPlan = AIVideoStudio.Core.Services.DetailProductionAutomaticRecipeBuilder.Build(
                input, structureReady, state.CompositionTemplate);
            // This keeps its default value when the input has no region class map, because the
            // trim only runs inside that branch.
            AIVideoStudio.Core.Services.DetailProductionAutomaticRecipeBuilder.DetailProductionRoleTrimResult autoRoleTrim = default;
            // The named layout is applied before the trim and the mask request, so both of them
            // work on the laid-out plan.
            autoPlan = Services.ManualCjStructureTemplate.ApplyNamedLayout(autoPlan);
            if (input.TargetRegionClassMap is not null)
            {
                int[]? localPalace = null;
                if (state.CompositionTemplate == AIVideoStudio.Core.Services.DetailProductionTemplate.DaodiComposite ||
                    state.CompositionTemplate == AIVideoStudio.Core.Services.DetailProductionTemplate.EvergreenFootwear)
                {
                    // When the input has a material format, the analysis is used only if its
                    // compatible result ran in full mode, was not cancelled, and its CaseKey
                    // matches one recomputed from the folder, platform, format title and explicit
                    // selling points; otherwise it is null. Without a material format, the
                    // compatible value is used, or state.Analysis itself is the fallback.
                    var analysis = input.MaterialFormat is { } materialFormat
                        ? state.Analysis is { IsCompatibleWith: { } result, Cancelled: false } workbench &&
                          result.Mode == DetailExecutionMode.Full && Services.DetailProductionFormService.CaseKey(
                              workbench.Folder, DetailExecutionMode.Full, state.Platform, materialFormat.Title,
                              _vm.ExplicitSellingPoints(state.Folder).Select(item => item.Text).ToArray()) ==
                              result.CaseKey
                              ? result.Value : null
                        : state.Analysis is { IsCompatibleWith: { } full, Cancelled: false }
                            ? full.Value : state.Analysis;
                    // Takes the last region with confidence of at least 0.6. For confidences 0.7,
                    // 0.5 and 0.65 this picks the 0.65 region, and it gives null when none
                    // qualify.
                    localPalace = analysis?.CompanyTextPalaces?.LastOrDefault(region => region.Confidence >= 0.6f);
                }
                // Changes autoPlan in place through ref, so the mask request below sees the
                // trimmed plan.
                autoRoleTrim = AIVideoStudio.Core.Services.DetailProductionAutomaticRecipeBuilder
                    .ApplyAbsoluteTruthRoleEnvelopes(ref autoPlan, compositionTemplate, localPalace);
                var edit = await Services.DetailProductionPlanProposer.RegionMaskForPlanAsync(
                    input, structureReady, autoPlan);
                if (edit is { } latest)
                {
                    // The with-expression replaces only the four region fields and keeps the rest
                    // of the scanned input, Formats included.
                    input = input with
                    {
                        RecognizedRegionMask = latest.Mask,
                        RegionReferencePath = latest.ReferencePath,
                        RegionReferenceWidth = latest.Width,
                        RegionReferenceHeight = latest.Height
                    };
                }
            }
            state.Input = input;
            state.Formats = input.Formats.ToArray();
            // Prefers the input's material format, then the first scanned format, and is null when
            // there are none.
            state.SelectedFormat = input.MaterialFormat ?? state.Formats.FirstOrDefault();
            state.AutomaticPlan = autoPlan;
            state.AutomaticPlanCaseKey = Services.DetailProductionFormService.CaseKey(state.Folder);
            // ValidationError is overwritten only when at least one note exists. For example, a
            // trim of 3 containers gives a single note, which is then joined with the fixed
            // closing sentence.
            var trimNotes = autoRoleTrim.Applied ? new List<string> { $"按本商品 OCR text_block 收紧 {autoRoleTrim.AppliedCount} 个容器" } : new List<string>();
            if (autoRoleTrim.ClampedByTextBlock) trimNotes.Add("内容区已收住真相卡片边界，未含摄影室/机壳残影");
            if (autoRoleTrim.RejectedByCleanSample) trimNotes.Add("已用营销模型干净样片复核边界，模型内容完整未留图片背景");
            if (trimNotes.Count > 0) state.ValidationError = string.Join("；", trimNotes) + "。方向、配比、安全边距均未改变。";
            Logger.Write($"详情页：{state.Folder.DisplayName} 生成自动草案（方案={autoPlan.Id}，容器={autoPlan.Facts.TargetRegions.Length}）");
            // reviewOnly affects only this status label; manual seeding without review shows the
            // AI trial-layout text.
            SetManualState(state, manualSeed && !reviewOnly ? "让 AI 试排中" : "自动处理中");
            _vm.Refresh();
            // Runs only on the automatic path with a ready structure, and inside the same try
            // block as the scan.
            if (!manualSeed && structureReady) await EnsureAutomaticSemanticRegionMaskAsync(state, input);
        }
        catch (DetailProductionInputException ex)
        {
            state.ValidationError = ex.Message;
            Logger.Write($"详情页：{state.Folder.DisplayName} 扫描失败 {ex.Message}");
            _vm.Refresh();
        }
    }
}
