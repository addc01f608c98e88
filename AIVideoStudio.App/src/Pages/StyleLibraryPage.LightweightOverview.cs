/*
 * Builds the lightweight style overview on the style library page: a stack of glass cards for a
 * style's group summary, keywords, colour palette, analysis sections, representative photos and
 * in-group branches, appended to the detail results panel. AddLightweightOverview drives the
 * layout and leans on the small V5 card and text factories, while V5Palette and V5ColorIndex pull
 * colour words out of the colour lines to draw swatches. The version number and cancellation token
 * passed in are handed on to every image load and click handler. The file also holds thumbnail
 * loaders, per-session match client and journal accessors, and mappers from server match states
 * and grades to display labels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// Returns false without touching the page when the style does not take the lightweight
    /// presentation or the results panel is absent. Otherwise it always returns true, even when
    /// only the stale-payload notice is shown.
    /// </summary>
    private bool AddLightweightOverview(StyleLibraryStyle style, StyleLibraryPhoto current, int version, CancellationToken ct)
    {
        if (!StyleLightweightPresentation.Applies(style) || _detailResults is null) return false;
        var container = new StackPanel { Spacing = 0, MaxWidth = 980, HorizontalAlignment = HorizontalAlignment.Left };
        // The container is attached before the payload check, so the notice for a missing payload
        // also lands inside it.
        _detailResults.Children.Add(container);
        var payload = StyleLightweightPresentation.Current(style);
        if (payload is null)
        {
            container.Children.Add(V5Card(V5Body("摘要与当前参考图暂未对应，请刷新后查看。只显示已保存的整组原始摘要，不从兼容字段推算逐图结论。", 14, 24, new Thickness(0), false)));
            return true;
        }

        var analysis = payload.Analysis;
        var summaryPanel = new StackPanel { Spacing = 2 };
        summaryPanel.Children.Add(V5Heading("整组风格摘要"));
        summaryPanel.Children.Add(V5Meta($"依据 {payload.References.Count} 张参考图整组归纳 · 原图编号保持不变"));
        var summaryText = V5Body(analysis.Summary, 16, 28, new Thickness(0), false);
        summaryText.MaxWidth = 820;
        summaryText.HorizontalAlignment = HorizontalAlignment.Left;
        summaryPanel.Children.Add(summaryText);
        container.Children.Add(V5Card(summaryPanel));

        var keywordPanel = new StackPanel { Spacing = 2 };
        keywordPanel.Children.Add(V5Heading("风格关键词"));
        // Keywords are laid out by count: none gives a meta line, up to six become chips in one
        // horizontal row, and more are joined into a single bold line. A horizontal StackPanel
        // does not wrap, so long keyword lists would overflow as chips.
        if (analysis.StyleKeywords.Count == 0)
        {
            keywordPanel.Children.Add(V5Meta("未提供独立关键词"));
        }
        else if (analysis.StyleKeywords.Count <= 6)
        {
            var chips = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            foreach (var keyword in analysis.StyleKeywords)
            {
                chips.Children.Add(new Border
                {
                    Background = new SolidColorBrush(Colors.White) { Opacity = 0.08 },
                    CornerRadius = new CornerRadius(8),
                    Padding = new Thickness(10, 4, 10, 4),
                    Child = Text(keyword, 13)
                });
            }
            keywordPanel.Children.Add(chips);
        }
        else
        {
            keywordPanel.Children.Add(V5Body(string.Join("   ·   ", analysis.StyleKeywords), 14, 24, new Thickness(0), true));
        }
        container.Children.Add(V5Card(keywordPanel));

        var cards = new List<FrameworkElement>
        {
            V5ColorCard(analysis.ColorRelationships),
            V5ListCard("廓形与穿法", analysis.SilhouetteAndWearing),
            V5ListCard("关键元素", analysis.KeyElements),
            V5TextCard("妆发与气质", analysis.HairMakeupAndMood),
            V5TextCard("摄影语言", analysis.Photography)
        };
        container.Children.Add(OverviewGrid(cards, 430, 2));

        var representatives = analysis.RepresentativePhotos;
        if (representatives is { Count: > 0 })
        {
            var representativePanel = new StackPanel { Spacing = 2 };
            representativePanel.Children.Add(V5Heading("代表参考图"));
            representativePanel.Children.Add(V5Meta("点击定位左侧原图 · 代表图帮助理解风格，搭配时仍按图片用途选择参考"));
            // Each representative is turned into a clickable button showing the photo thumbnail,
            // its reference number and the reason it was chosen.
            representativePanel.Children.Add(OverviewGrid(representatives.Select(representative =>
            {
                // Single throws unless exactly one reference and one style photo match. Every
                // representative photo number must therefore appear once in the payload
                // references, and that reference's PhotoId must exist in style.Photos.
                var source = payload.References.Single(r => r.Number == representative.Photo);
                var photo = style.Photos.Single(p => p.PhotoId == source.PhotoId);
                var image = new Image { Width = 92, Height = 122, Stretch = Stretch.Uniform };
                var layout = new Grid { ColumnSpacing = 12 };
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                layout.Children.Add(image);
                var textPanel = new StackPanel { Spacing = 5, VerticalAlignment = VerticalAlignment.Center };
                textPanel.Children.Add(OverviewText(source.Number, 15, 1, true));
                textPanel.Children.Add(V5Body(representative.Reason, 13, 21, new Thickness(0), false));
                Grid.SetColumn(textPanel, 1);
                layout.Children.Add(textPanel);
                var button = new Button
                {
                    Content = layout,
                    Padding = new Thickness(10),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    CornerRadius = new CornerRadius(10),
                    Style = (Style)Application.Current.Resources["GlassButtonStyle"]
                };
                AutomationProperties.SetName(button, "查看代表参考图 " + source.Number);
                ToolTipService.SetToolTip(button, source.Number + " · 点击定位原图");
                // The click captures the version and token from this build, so
                // SelectOverviewSource receives the same values the page was built with.
                button.Click += async (_, _) => await SelectOverviewSource(source.PhotoId, version, ct);
                // _client is read into a local once here. The deferred loader keeps using this
                // instance even if the field changes later, and the load is skipped when no client
                // is set.
                var client = _client;
                if (client is not null)
                    LoadDetailImage(image, () => client.PhotoAsync(style.StyleId, photo, true, ct), version, ct);
                return (FrameworkElement)button;
            }).ToArray(), 300, 2));
            container.Children.Add(V5Card(representativePanel));
        }

        var branches = analysis.Branches;
        if (branches is { Count: > 0 })
        {
            var branchPanel = new StackPanel { Spacing = 12 };
            foreach (var branch in branches)
            {
                var branchCard = new StackPanel { Spacing = 2 };
                branchCard.Children.Add(V5Heading(branch.Name));
                branchCard.Children.Add(V5Body(branch.Features, 14, 24, new Thickness(0), false));
                branchPanel.Children.Add(V5Card(branchCard));
            }
            container.Children.Add(new Expander
            {
                Header = "组内差异",
                Content = branchPanel,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            });
        }

        // The style's own free-text summary is kept separate from the group analysis summary and
        // sits in a collapsed expander.
        if (!string.IsNullOrWhiteSpace(style.Summary))
        {
            container.Children.Add(new Expander
            {
                Header = "补充说明",
                Content = V5Card(V5Body(style.Summary, 14, 24, new Thickness(0), false)),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            });
        }

        // When a legacy analysis object exists, it is rendered through the full-analysis path. The
        // with-expression swaps it into a copy's Analysis, so the style passed in is not changed.
        if (style.LegacyAnalysis.ValueKind == JsonValueKind.Object)
            AddCompleteAnalysis(style with { Analysis = style.LegacyAnalysis }, current, "历史详细分析（V3/V4）", false);
        return true;
    }

    /// <summary>
    /// Draws the swatch row above the text when V5Palette finds any known colour word; the lines
    /// are still listed as bullets beneath it.
    /// </summary>
    private static Border V5ColorCard(IReadOnlyList<string> lines)
    {
        var panel = new StackPanel { Spacing = 2 };
        panel.Children.Add(V5Heading("配色关系"));
        var palette = V5Palette(lines);
        if (palette is not null) panel.Children.Add(palette);
        if (lines.Count == 0) panel.Children.Add(V5Meta("未提供独立结论"));
        foreach (var line in lines)
            panel.Children.Add(V5Body("•  " + line, 14, 24, new Thickness(0, 0, 0, 10), false));
        return V5Card(panel);
    }

    /// <summary>
    /// Returns the first position of alias in text that is not part of a longer compound colour
    /// word, or -1. Example: text "酒红色和红色" with alias "红色" first matches at 1, which follows '酒',
    /// so the search resumes at 2, finds 4 (after '和') and returns 4.
    /// </summary>
    private static int V5ColorIndex(string text, string alias)
    {
        var index = 0;
        while ((index = text.IndexOf(alias, index, StringComparison.Ordinal)) >= 0)
        {
            var before = index > 0 ? text[index - 1] : '\0';
            if (alias == "红色" && before == '酒') { index++; continue; }
            if (alias == "白色" && (before == '灰' || before == '米')) { index++; continue; }
            return index;
        }
        return -1;
    }

    /// <summary>
    /// Scans the joined lines for each palette entry's aliases and keeps the earliest hit per
    /// colour. Swatches follow the order in which colours first appear in the text, capped at six.
    /// Returns null when nothing matches, so no palette row is added.
    /// </summary>
    private static FrameworkElement? V5Palette(IReadOnlyList<string> lines)
    {
        var text = string.Join(" ", lines);
        var found = new List<(int Index, string Name, uint Rgb)>();
        foreach (var color in V5PaletteColors)
        {
            var first = -1;
            foreach (var alias in color.Item2)
            {
                var index = V5ColorIndex(text, alias);
                if (index >= 0 && (first < 0 || index < first)) first = index;
            }
            if (first >= 0) found.Add((first, color.Item1, color.Item3));
        }
        if (found.Count == 0) return null;

        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 14 };
        // Rgb is packed as 0xRRGGBB. For example, 0x1A2B3C gives red 0x1A, green 0x2B and blue
        // 0x3C through the shifts and byte truncation below.
        foreach (var color in found.OrderBy(x => x.Index).Take(6))
        {
            var swatch = new Border
            {
                Width = 18,
                Height = 18,
                CornerRadius = new CornerRadius(9),
                Background = new SolidColorBrush(ColorHelper.FromArgb(255, (byte)(color.Rgb >> 16), (byte)(color.Rgb >> 8), (byte)color.Rgb)),
                BorderBrush = OverviewBrush("StrokeStrongBrush"),
                BorderThickness = new Thickness(1)
            };
            var item = new StackPanel { Spacing = 4, HorizontalAlignment = HorizontalAlignment.Center };
            item.Children.Add(swatch);
            item.Children.Add(Text(color.Name, 11));
            ToolTipService.SetToolTip(item, color.Name);
            row.Children.Add(item);
        }
        return new StackPanel { Spacing = 6, Children = { row, V5Meta("颜色词来自摘要 · 仅作视觉索引") } };
    }

    private static Border V5ListCard(string title, IReadOnlyList<string> lines)
    {
        var panel = new StackPanel { Spacing = 2 };
        panel.Children.Add(V5Heading(title));
        if (lines.Count == 0) panel.Children.Add(V5Meta("未提供独立结论"));
        foreach (var line in lines)
            panel.Children.Add(V5Body("•  " + line, 14, 24, new Thickness(0, 0, 0, 10), false));
        return V5Card(panel);
    }

    /// <summary>
    /// Whitespace-only or empty values fall back to the same "no separate conclusion" text used by
    /// the list and colour cards.
    /// </summary>
    private static Border V5TextCard(string title, string value) =>
        V5Card(new StackPanel
        {
            Spacing = 2,
            Children =
            {
                V5Heading(title),
                V5Body(string.IsNullOrWhiteSpace(value) ? "未提供独立结论" : value, 14, 24, new Thickness(0), false)
            }
        });

    private static Border V5Card(FrameworkElement content) => new()
    {
        Background = new SolidColorBrush(Colors.White) { Opacity = 0.045 },
        BorderBrush = OverviewBrush("StrokeStrongBrush"),
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(14),
        Padding = new Thickness(20, 16, 20, 18),
        Margin = new Thickness(0, 0, 0, 12),
        HorizontalAlignment = HorizontalAlignment.Stretch,
        Child = content
    };

    private static TextBlock V5Heading(string text)
    {
        var block = Text(text, 16);
        block.FontWeight = FontWeights.SemiBold;
        block.Foreground = OverviewBrush("TextPrimaryOnGlassBrush");
        block.Margin = new Thickness(0, 0, 0, 12);
        return block;
    }

    private static TextBlock V5Meta(string text)
    {
        var block = Text(text, 12);
        block.Opacity = 0.65;
        block.Margin = new Thickness(0, 0, 0, 10);
        return block;
    }

    /// <summary>
    /// BlockLineHeight makes LineHeight the exact line pitch instead of a minimum. When no margin
    /// is passed, an 8-pixel bottom margin is used.
    /// </summary>
    private static TextBlock V5Body(string text, double size = 14, double lineHeight = 24, Thickness? margin = null, bool strong = false)
    {
        var block = Text(text, size);
        block.LineHeight = lineHeight;
        block.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
        block.Margin = margin ?? new Thickness(0, 0, 0, 8);
        if (strong) block.FontWeight = FontWeights.SemiBold;
        return block;
    }

    /// <summary>
    /// Loads row thumbnails with at most four downloads running at once. Each target swallows its
    /// own failures, so one bad photo never faults the WhenAll or stops the others.
    /// </summary>
    private static async Task LoadRowThumbnailsAsync(CloudStyleLibraryClient client, string styleId, IReadOnlyList<(Image Image, StyleLibraryPhoto Photo)> targets, CancellationToken cancellationToken)
    {
        using var gate = new SemaphoreSlim(4);
        var loads = targets.Select(async target =>
        {
            try
            {
                // WaitAsync sits outside the inner try, so a wait cancelled before entry never
                // calls Release on a slot it did not take.
                await gate.WaitAsync(cancellationToken);
                try
                {
                    var path = await client.ThumbnailAsync(styleId, target.Photo, cancellationToken);
                    // Cancellation is checked again after the download so a stale row is not given
                    // an image. A missing or unreadable path leaves the Image empty.
                    if (cancellationToken.IsCancellationRequested || string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return;
                    // Decoding at 88 pixels wide keeps memory low for small row thumbnails.
                    target.Image.Source = new BitmapImage(new Uri(path)) { DecodePixelWidth = 88 };
                }
                finally { gate.Release(); }
            }
            catch (OperationCanceledException) { }
            catch { }
        });
        try { await Task.WhenAll(loads); }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// Loads a single thumbnail at full decode size with no throttling. Cancellation and any other
    /// failure leave the image unchanged.
    /// </summary>
    private static async Task LoadThumbnailAsync(Image image, CloudStyleLibraryClient client, string styleId, StyleLibraryPhoto photo, CancellationToken cancellationToken)
    {
        try
        {
            var path = await client.ThumbnailAsync(styleId, photo, cancellationToken);
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return;
            image.Source = new BitmapImage(new Uri(path));
        }
        catch (OperationCanceledException) { }
        catch { }
    }

    /// <summary>
    /// A new client is built on every access, using the current base URL and token. A missing token
    /// becomes an empty string.
    /// </summary>
    private CloudStyleMatchClient MatchClient =>
        new(Services.HttpClient, BaseUrl, Services.Settings.CloudAccountToken ?? "");

    /// <summary>
    /// Match confirmations are journalled per session under the style-library cache root.
    /// </summary>
    private GroupStyleBatchJournal MatchJournal =>
        new(Path.Combine(AppPaths.RootDirectory, "style-library-cache", _session, "match-confirmations"));

    /// <summary>
    /// Only a JSON literal true counts. A missing key, false, or a string "true" all give false.
    /// </summary>
    private static bool MatchFlag(JsonElement row, string key) =>
        row.TryGetProperty(key, out var value) && value.ValueKind == JsonValueKind.True;

    /// <summary>
    /// Unknown states pass through unchanged so new server states still show as text. Both
    /// GENERATING and RUNNING map to the same label, as do SUCCEEDED and COMPLETED.
    /// </summary>
    private static string MatchState(string state) => state switch
    {
        "QUEUED" => "等待分析",
        "PREPARING" => "准备中",
        "GENERATING" => "分析中",
        "RESPONSE_RECEIVED" => "保存结果中",
        "RECOVERING" => "恢复中",
        "SUCCEEDED" => "已完成",
        "FAILED" => "失败",
        "RUNNING" => "分析中",
        "COMPLETED" => "已完成",
        "PARTIAL" => "部分完成",
        "COMPLETED_WITH_ERRORS" => "部分失败",
        _ => state
    };

    /// <summary>
    /// Unlike MatchState, an unrecognised grade shows a dash rather than the raw value.
    /// </summary>
    private static string MatchGrade(string grade) => grade switch
    {
        "HIGH" => "高",
        "MEDIUM" => "中",
        "LOW" => "低",
        "INSUFFICIENT" => "资料不足",
        _ => "—"
    };
}
