/*
 * Builds and refreshes the analysis controls on the style library page: the tool buttons, the
 * state of the analysis, apply and match buttons, and a progress banner for photos still being
 * analyzed. UpdateAnalysisButton reads the selected style and the _analysisSubmitting and
 * _hasAnalysisSubmission flags to choose each button's enabled state, label, tooltip and theme
 * style. The apply and match buttons unlock together, only when the style is ready and no
 * submission is in flight or outstanding. ShowAnalysisProgress appends a banner to _detailResults,
 * and turns it into an interrupted warning when any pending photo's result is unknown.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// Reuses Button for the title, click action and primary flag, then replaces the content with
    /// icon-and-title content and picks the theme style. The automation name is set to the title
    /// because the content is no longer plain text.
    /// </summary>
    static Button StyleToolButton(string title, Symbol symbol, Action action, bool primary = false)
    {
        var button = Button(title, action, primary);
        button.Content = StyleToolContent(title, symbol);
        button.Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources[primary ? "PrimaryActionButtonStyle" : "GlassButtonStyle"];
        AutomationProperties.SetName(button, title);
        return button;
    }
    void UpdateAnalysisButton()
    {
        if (_analysisButton is null) return;
        var analyzing = _selected?.Photos.Any(AnalysisPending) == true;
        // Never enabled while a submit is running. While photos are still analyzing, it stays
        // enabled only if a submission already exists, so the user can confirm that request
        // instead of sending a new one.
        _analysisButton.IsEnabled = !_analysisSubmitting && (!analyzing || _hasAnalysisSubmission);
        var unknown = _selected?.Photos.Any(p => p.AnalysisStatus == "RESULT_UNKNOWN") == true;
        // Offers re-extraction when there is no current presentation but earlier work exists:
        // either a photo summary or the refresh flag.
        var refresh = _selected is not null && StyleLightweightPresentation.Current(_selected) is null && (
            _selected.Photos.Any(p => !string.IsNullOrWhiteSpace(p.Summary)) || _selected.AnalysisNeedsRefresh);
        var ready = _selected is not null && StyleLightweightPresentation.Ready(_selected) && !_analysisSubmitting && !_hasAnalysisSubmission;
        // Label priority runs submitting, then existing submission, unknown result, analyzing,
        // refresh, and finally the default. For example, a RESULT_UNKNOWN photo with no submission
        // shows 结果未确认.
        var label = _analysisSubmitting ? "正在提交…" : _hasAnalysisSubmission ? "确认原分析请求" : unknown ? "结果未确认" : analyzing ? "正在分析…" : refresh ? "重新提取风格" : "提取风格";
        _analysisButton.Content = StyleToolContent(label, Symbol.RepeatAll);
        AutomationProperties.SetName(_analysisButton, label);
        // Once the style is ready, emphasis moves from this button to the apply button below,
        // which becomes the primary action.
        _analysisButton.Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources[ready ? "GlassButtonStyle" : "PrimaryActionButtonStyle"];
        if (_applyStyleButton is not null)
        {
            _applyStyleButton.IsEnabled = ready;
            _applyStyleButton.Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources[ready ? "PrimaryActionButtonStyle" : "GlassButtonStyle"];
            ToolTipService.SetToolTip(_applyStyleButton, ready
                ? "设置一次搭配规则，免费预检后先生成代表样图；无需逐商品分析。"
                : "请先完成整个风格的分析；进行中或结果未确认时不可重复使用。");
        }
        if (_matchStyleButton is not null)
        {
            _matchStyleButton.IsEnabled = ready;
            ToolTipService.SetToolTip(_matchStyleButton, ready ? "逐款评估商品与这个风格的匹配度，新分析每款50分。" : "请先完成整个风格的分析，再分析商品匹配度。");
        }
    }
    void ShowAnalysisProgress(AIVideoStudio.Core.Services.StyleLibraryStyle style)
    {
        var active = style.Photos.Where(AnalysisPending).ToArray();
        // Shows nothing when no photo is pending or the results panel has not been created.
        if (active.Length == 0 || _detailResults is null) return;
        var interrupted = active.Any(p => p.AnalysisStatus == "RESULT_UNKNOWN");
        var card = new StackPanel { Spacing = 6 };
        var title = Text(interrupted ? "分析中断 · 未收到上游结果" : $"正在分析风格 · {active.Length} 张照片", 18);
        title.FontWeight = Microsoft.UI.Text.FontWeights.SemiBold;
        card.Children.Add(title);
        var stages = active.Select(p => p.AnalysisStage).Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToArray();
        var elapsedValues = active.Where(p => p.AnalysisElapsedSeconds.HasValue).Select(p => p.AnalysisElapsedSeconds!.Value).ToArray();
        if (stages.Length > 0 || elapsedValues.Length > 0)
        {
            // Shows only the longest elapsed time. Photos at 45 and 130 seconds give 已用时 2 分 10 秒.
            var elapsed = elapsedValues.Length > 0 ? new[] { "已用时 " + AnalysisDuration(elapsedValues.Max()) } : [];
            card.Children.Add(Text(string.Join(" · ", stages.Concat(elapsed)), 13));
        }
        card.Children.Add(Text(interrupted
            ? "上游响应超时或连接中断，当前请求已停止等待，费用尚未结算。"
            : "正在分析穿搭内容、拍摄与背景风格，完成后自动显示结果。", 13));
        card.Children.Add(Text(interrupted
            ? "请联系管理员确认原请求后重试，避免重复计费。"
            : "离开页面仍会继续处理，无需再次点击或付费。", 12));
        var row = new Grid { ColumnSpacing = 14 };
        row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        if (interrupted) row.Children.Add(new SymbolIcon { Symbol = Symbol.Important, VerticalAlignment = VerticalAlignment.Center });
        else row.Children.Add(new ProgressRing { IsActive = true, Width = 30, Height = 30, VerticalAlignment = VerticalAlignment.Center });
        Grid.SetColumn(card, 1);
        row.Children.Add(card);
        var banner = new Border { Child = row, Padding = new Thickness(18), CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(1), Background = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["SurfaceAccentSoftBrush"], BorderBrush = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["BrandAccentBrush"] };
        // Polite live setting lets screen readers announce the banner without interrupting the
        // user.
        AutomationProperties.SetLiveSetting(banner, Microsoft.UI.Xaml.Automation.Peers.AutomationLiveSetting.Polite);
        _detailResults.Children.Add(banner);
    }
    static string AnalysisDuration(int seconds)
    {
        // Negative input is clamped to zero. 59 gives 59 秒, and 60 gives 1 分 0 秒.
        seconds = Math.Max(0, seconds);
        return seconds >= 60 ? $"{seconds / 60} 分 {seconds % 60} 秒" : $"{seconds} 秒";
    }
    /// <summary>
    /// Any status not listed, including null, falls through to 正在提取.
    /// </summary>
    static string PhotoStatus(AIVideoStudio.Core.Services.StyleLibraryPhoto p) =>
        p.Status == "SUCCEEDED" ? "已提取" : p.Status == "PENDING" ? "待提取" : p.Status == "FAILED" ? "提取失败" : p.Status == "PROCESSING_FAILED" ? "图片已生成，分析待恢复" : p.Status == "RESULT_UNKNOWN" ? "原任务结果待确认" : p.Status == "PROCESSING" ? "正在整理风格与单品" : "正在提取";

    async Task ShowDetailSafe()
    {
        // The session is checked before loading details. Cancellation is ignored silently, and any
        // other error message is shown in Status.
        try { CheckSession(); await ShowDetail(); }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = ex.Message; }
    }
}
