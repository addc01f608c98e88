/*
 * Styles the product cards on the detail production page and rebuilds their visual state from each
 * ProductState. ApplyCardDensity switches one card between compact and expanded layouts by
 * changing only sizes and visibility. OnToggleCompact flips the shared _compactList flag, applies
 * the new density to every card in _products, refreshes each card, and then updates the page
 * actions. RefreshCardVisuals recomputes a card's meta text, scan pill, phase badge, cover, result
 * preview strip, missing-items panel and button labels; it redraws the cover and result strip only
 * when their inputs change. The template helpers resolve a template id to the main template, a
 * lazily loaded bundled template or a private template.
 */
using AIVideoStudio.App;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Storage.Pickers;
using Windows.UI;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage
{
    // --- 卡片简洁化专用：把 ProductState.Card（详情页产品卡）按紧凑/展开两档施加样式 ---
    // 原则：不改现有数据绑定与按钮功能，只通过子元素的 Visibility 与尺寸来“隔离”展示。
    private void ApplyCardDensity(ProductState state, bool compact)
    {
        // A card that has not been built is left untouched. Every other element is null-checked on
        // its own, so a partly built card still gets styled for the parts that exist.
        if (state.Card is null) return;
        // 封面：缩小尺寸并隐藏角标
        if (state.CoverHost is not null)
        {
            // The compact cover is 64×82 and the expanded cover is 176×220.
            state.CoverHost.Width = compact ? 64 : 176;
            state.CoverHost.Height = compact ? 82 : 220;
            state.CoverHost.CornerRadius = new CornerRadius(compact ? 8 : 12);
        }
        // The grid column width follows the cover width (64 or 176), so the column never clips or
        // pads the cover.
        if (state.CoverColumn is not null) state.CoverColumn.Width = new GridLength(compact ? 64 : 176);
        // The corner badge and image-count overlays appear only in the expanded layout.
        if (state.CoverBadgeHost is not null) state.CoverBadgeHost.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
        if (state.CoverCountHost is not null) state.CoverCountHost.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
        // 头部：收紧留白与字号
        state.Card.Padding = new Thickness(compact ? 10 : 16);
        // The card corner radius goes from 16 down to 12 when compact.
        state.Card.CornerRadius = new CornerRadius(compact ? 12 : 16);
        // The title shrinks from 21 to 15 so the compact card stays short.
        if (state.Title is not null) state.Title.FontSize = compact ? 15 : 21;
        if (state.ContentStack is not null) state.ContentStack.Spacing = compact ? 5 : 9;
        if (state.TemplatePicker is not null)
        {
            // The template picker keeps a minimum width in both layouts (132 compact, 158
            // expanded), so template names stay readable.
            state.TemplatePicker.MinWidth = compact ? 132 : 158;
            state.TemplatePicker.FontSize = compact ? 11.5 : 12;
        }
        // The meta line drops from 12 to 11.
        if (state.MetaText is not null) state.MetaText.FontSize = compact ? 11 : 12;
        // “更多”按钮只在紧凑档显示
        if (state.CompactMoreButton is not null) state.CompactMoreButton.Visibility = compact ? Visibility.Visible : Visibility.Collapsed;
        // 主操作区：紧凑档隐藏
        if (state.Actions is not null) state.Actions.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
        // 状态文本收成一行，避免长描述撑高卡片
        if (state.Status is not null)
        {
            // In compact mode, NoWrap, CharacterEllipsis and MaxLines 1 together keep the status
            // to one trimmed line. In expanded mode, MaxLines 0 removes the line limit.
            state.Status.FontSize = compact ? 11.5 : 12.5;
            state.Status.TextWrapping = compact ? TextWrapping.NoWrap : TextWrapping.Wrap;
            state.Status.TextTrimming = compact ? TextTrimming.CharacterEllipsis : TextTrimming.None;
            state.Status.MaxLines = compact ? 1 : 0;
        }
        // 成品区：收紧留白
        if (state.OutputPanel is not null) state.OutputPanel.Padding = new Thickness(compact ? 8 : 10);
        // 快捷按钮紧凑档隐藏
        foreach (var button in new[] { state.DetailOnlyButton, state.MainButton, state.PreviewButton, state.RescanButton, state.ManualButton, state.MainOrderButton })
            if (button is not null) button.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
        // “补充资料”：紧凑档隐藏，展开档仅在缺少产品资料时显示
        if (state.SupplementButton is not null)
            state.SupplementButton.Visibility = compact ? Visibility.Collapsed : state.MissingRequirements.Any(item => item.Key is not ("detail_count" or "look_count")) ? Visibility.Visible : Visibility.Collapsed;
        // 缺项面板：紧凑档改为单行摘要
        if (state.MissingSummary is not null) state.MissingSummary.Visibility = compact && state.MissingRequirements.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        // The full missing-items list shows only when expanded. The one-line summary above it
        // appears only when compact and at least one requirement is missing.
        if (state.MissingList is not null) state.MissingList.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>一键切换产品列表档位（紧凑/展开）。逐个卡片重排并刷新一次显示。</summary>
    private void OnToggleCompact(object sender, RoutedEventArgs args)
    {
        // _compactList is shared state; RefreshCardVisuals also reads it to choose between the
        // missing-items summary and the full list.
        _compactList = !_compactList;
        foreach (var state in _products)
        {
            // Density is applied to every card before any card is refreshed, so each refresh sees
            // the final layout.
            ApplyCardDensity(state, _compactList);
        }
        // 切档后逐卡刷新一次显示
        foreach (var state in _products)
        {
            // Each card is refreshed once after the density change.
            state.RefreshCard();
        }
        // Page-level actions are updated once, after all cards are done.
        UpdateActions();
    }

    // --- 卡片差异化设计：每张产品卡都有独立的产品图作为视觉指纹 + 阶段徽章，
    //     全部复用 ProductState 里已有的资料/产物数据。
    private static SolidColorBrush UiBrush(byte alpha, byte red, byte green, byte blue) =>
        new(Color.FromArgb(alpha, red, green, blue));

    /// <summary>
    /// The style is applied only if the key exists in the application resources and holds a Style.
    /// Otherwise the button keeps its current style.
    /// </summary>
    private static void ApplyButtonStyle(Button button, string styleKey)
    {
        if (Application.Current.Resources.TryGetValue(styleKey, out var resource) && resource is Style style)
            button.Style = style;
    }

    /// <summary>
    /// This is true only for a non-blank path to a file that exists, so a null, empty or stale path
    /// counts as no image.
    /// </summary>
    private static bool HasImage(string? path) => !string.IsNullOrWhiteSpace(path) && File.Exists(path);

    /// <summary>每张卡的"视觉指纹"取图顺序：优先已生成的主图，其次本次上传的第一张商品图，
    /// 再退回到第一张详情切片。</summary>
    private static string? BestCoverPath(ProductState state)
    {
        // A generated main image comes first: the current MainImages list, then the main images of
        // the last output.
        var candidate = state.MainImages.FirstOrDefault()?.Path ?? state.LastOutput?.MainImages.FirstOrDefault()?.Path;
        if (!string.IsNullOrWhiteSpace(candidate) && File.Exists(candidate)) return candidate;
        if (state.Input is not null)
        {
            // Next comes the first entry from MainImageSources, used only if that file exists.
            var firstImageFile = MainImageSources(state).FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(firstImageFile) && File.Exists(firstImageFile)) return firstImageFile;
            var first = state.Input.Images.FirstOrDefault();
            if (first is not null)
            {
                var extension = Path.GetExtension(first.SourcePath);
                // If the first uploaded image has an extension listed in MainImageExtensions, its
                // source file is shown. Otherwise its AnalysisPath is used.
                var source = MainImageExtensions.Contains(extension) ? first.SourcePath : first.AnalysisPath;
                if (File.Exists(source)) return source;
            }
        }
        var detail = state.LastOutput?.DetailImages.FirstOrDefault()?.Path;
        // The last fallback is the first detail slice. File.Exists returns false for null, so a
        // card with no usable file gets a null cover.
        return File.Exists(detail) ? detail : null;
    }

    /// <summary>设置阶段状态条的文字与颜色，颜色随阶段变化。</summary>
    private void ApplyCardPhase(ProductState state, string text, Color color)
    {
        // Nothing changes when either the phase text or its pill is missing.
        if (state.PhaseText is null || state.PhasePill is null) return;
        state.PhaseText.Text = text;
        state.PhaseText.Foreground = new SolidColorBrush(color);
        // The pill is a faint tint of the text color: alpha 32 for the fill and 110 for the
        // border. For example, green (98, 218, 126) gets a translucent green background and a
        // stronger green outline.
        state.PhasePill.Background = new SolidColorBrush(Color.FromArgb(32, color.R, color.G, color.B));
        state.PhasePill.BorderBrush = new SolidColorBrush(Color.FromArgb(110, color.R, color.G, color.B));
    }

    /// <summary>
    /// Builds a small caption above a 92×118 thumbnail. Double-tapping the thumbnail runs the
    /// supplied open function.
    /// </summary>
    private FrameworkElement CreatePreviewGroup(string label, string path, string tooltip, Func<Task> open)
    {
        // 结果缩略图走逐图异步解码，不在首次渲染时同步解码整张成品图
        var image = new Image { Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill };
        // The thumbnail is decoded with a 220 pixel maximum edge and released when offscreen,
        // rather than decoding the full output image.
        AsyncImage.SetMaxEdge(image, 220);
        AsyncImage.SetReleaseOffscreen(image, true);
        AsyncImage.SetPath(image, path);
        var thumbnail = new Border
        {
            Width = 92,
            Height = 118,
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(1),
            BorderBrush = UiBrush(55, 255, 255, 255),
            Background = UiBrush(30, 0, 0, 0),
            Child = image
        };
        ToolTipService.SetToolTip(thumbnail, tooltip);
        // The tooltip text doubles as the accessible name, so screen readers announce the same
        // hint.
        AutomationProperties.SetName(thumbnail, tooltip);
        thumbnail.DoubleTapped += (_, args) =>
        {
            // Marking the event handled stops the double tap from reaching parent elements of the
            // card.
            args.Handled = true;
            // The returned task is discarded, so the handler returns at once and does not wait for
            // the viewer or browser.
            _ = open();
        };
        return new StackPanel
        {
            Spacing = 5,
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                new TextBlock { Text = label, FontSize = 11, Foreground = UiBrush(255, 162, 167, 176) },
                thumbnail
            }
        };
    }

    /// <summary>
    /// A 1-pixel vertical divider, placed only between the main and detail preview groups.
    /// </summary>
    private Border PreviewSeparator() => new()
    {
        Width = 1,
        Height = 104,
        Background = UiBrush(50, 255, 255, 255),
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center
    };

    /// <summary>在文件/扫描/成品刷新后调用：刷新这张卡的产品图封面、阶段徽章，
    /// 以及结果预览区。封面与结果缩略图只在变化时重绘，避免刷新时闪烁。</summary>
    private void RefreshCardVisuals(ProductState state)
    {
        // If any of these elements is missing, the whole refresh is skipped and the card keeps its
        // previous text and images.
        if (state.MetaText is null || state.CoverImage is null || state.CoverEmpty is null || state.CoverBadge is null
                || state.CoverCount is null || state.ScanText is null || state.ScanPill is null || state.OutputPanel is null
                || state.ResultStrip is null || state.ResultSummary is null || state.Output is null || state.OutputPath is null
                || state.SupplementButton is null || state.GenerateButton is null || state.MainButton is null)
            return;
        var input = state.Input;
        // For example, an input with 3 files, 2 images and 1 document shows "3 文件 · 2 图 · 1 文档".
        state.MetaText.Text = input is null ? "等待读取商品资料" : $"{input.Files.Count} 文件 · {input.Images.Count} 图 · {input.Documents.Count} 文档";
        state.ScanText.Text = input is null ? "未读取" : input.IsComplete ? "扫描完整" : "有文件未读取";
        // The pill is green only for a complete scan and amber otherwise, including when nothing
        // has been read yet.
        var scanColor = input?.IsComplete == true ? Color.FromArgb(255, 98, 218, 126) : Color.FromArgb(255, 217, 166, 65);
        state.ScanText.Foreground = new SolidColorBrush(scanColor);
        state.ScanPill.Background = new SolidColorBrush(Color.FromArgb(24, scanColor.R, scanColor.G, scanColor.B));
        state.ScanPill.BorderBrush = new SolidColorBrush(Color.FromArgb(80, scanColor.R, scanColor.G, scanColor.B));

        // 阶段状态：词汇/颜色源自既有状态字段
        string phase;
        var phaseColor = Color.FromArgb(255, 162, 167, 176);  // 默认：未读取
        // Phases are chosen in priority order: override, scan error, existing output, missing
        // requirements, preparation, scanned input, then unread. For example, a card that has
        // output but still lists missing items shows "已完成".
        if (state.PhaseOverride is not null)
        {
            phase = state.PhaseOverride;
            // An override gets green for finished states, amber for needs-supplement, red for
            // failures and purple for any other text.
            if (phase is "已完成" or "主图完成") phaseColor = Color.FromArgb(255, 98, 218, 126);
            else if (phase is "待补充") phaseColor = Color.FromArgb(255, 217, 166, 65);
            else if (phase is "失败" or "扫描失败") phaseColor = Color.FromArgb(255, 241, 112, 111);
            else phaseColor = Color.FromArgb(255, 183, 166, 249);  // 其余阶段：紫色
        }
        else if (state.ScanError is not null)
        {
            phase = "扫描失败";
            phaseColor = Color.FromArgb(255, 241, 112, 111);
        }
        else if (state.LastOutput is not null)
        {
            phase = "已完成";
            phaseColor = Color.FromArgb(255, 98, 218, 126);
        }
        else if (state.MissingRequirements.Count > 0)
        {
            phase = "待补充";
            phaseColor = Color.FromArgb(255, 217, 166, 65);
        }
        else if (state.Preparation is not null)
        {
            phase = "已就绪";
            phaseColor = Color.FromArgb(255, 183, 166, 249);
        }
        else if (input is not null)
        {
            phase = "已扫描";
            phaseColor = Color.FromArgb(255, 183, 166, 249);
        }
        else
        {
            phase = "未读取";
        }
        ApplyCardPhase(state, phase, phaseColor);

        // 缩略图只在真正变化时重绘
        var coverPath = BestCoverPath(state);
        // Paths are compared case-insensitively. When the path is unchanged, including null to
        // null, the cover is not re-decoded, which avoids flicker on repeated refreshes.
        if (!string.Equals(state.CoverPath, coverPath, StringComparison.OrdinalIgnoreCase))
        {
            state.CoverPath = coverPath;
            // The cover gets a larger decode edge (360) than the result thumbnails (220).
            AsyncImage.SetMaxEdge(state.CoverImage, 360);            // 封面逐图异步解码
            AsyncImage.SetReleaseOffscreen(state.CoverImage, true);
            AsyncImage.SetPath(state.CoverImage, coverPath);
            // The image's own visibility changes only with the path, but the empty placeholder
            // below is recomputed on every refresh.
            state.CoverImage.Visibility = HasImage(coverPath) ? Visibility.Visible : Visibility.Collapsed;
        }
        state.CoverEmpty.Visibility = HasImage(coverPath) ? Visibility.Collapsed : Visibility.Visible;
        // The badge tracks progress: finished preview, then original-image preview, then waiting
        // for material.
        state.CoverBadge.Text = state.LastOutput is not null ? "成品预览" : input is not null ? "原图预览" : "等待素材";
        state.CoverCount.Text = input is null ? string.Empty : $"{input.Images.Count} 图";

        // 结果预览区：主图（可能多张）+ 详情快照（已生成切片）
        var increment = state.LastOutput?.DetailImages.Count ?? 0;
        // mainCount prefers the current MainImages count and falls back to the last output's main
        // images. It can differ from mainPaths.Length, because mainPaths drops missing files.
        var mainCount = state.MainImages.Count > 0 ? state.MainImages.Count : state.LastOutput?.MainImages.Count ?? 0;
        // Both lists are merged, missing files are dropped, and duplicates are removed
        // case-insensitively. A file present in both lists is opened only once in the viewer.
        var mainPaths = (state.MainImages.Select(file => file.Path)
            .Concat(state.LastOutput?.MainImages.Select(file => file.Path) ?? Array.Empty<string>()))
            .Where(File.Exists).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        var firstMain = mainPaths.FirstOrDefault();
        // The detail thumbnail comes from the first existing PREVIEW file. Failing that, it is a
        // slice of unknown height or at least 300 pixels tall; failing that, any existing slice.
        var firstDetail = state.LastOutput?.Files.FirstOrDefault(file => file.Category == "PREVIEW" && File.Exists(file.Path))?.Path
            ?? state.LastOutput?.DetailImages.Where(file => file.Height is null or >= 300).Select(file => file.Path).FirstOrDefault(File.Exists)
            ?? state.LastOutput?.DetailImages.Select(file => file.Path).FirstOrDefault(File.Exists);
        // The strip is rebuilt only when this signature changes. For example, "a.png||0|1" stays
        // stable until a path or a count changes.
        var signature = $"{firstMain}|{firstDetail}|{increment}|{mainCount}";
        // The result area stays visible if there is any thumbnail or any non-zero count, even when
        // no file exists on disk.
        state.OutputPanel.Visibility = firstMain is not null || firstDetail is not null || increment > 0 || mainCount > 0 ? Visibility.Visible : Visibility.Collapsed;
        state.ResultSummary.Text = $"主图 {mainCount} 张 · 详情 {increment} 片";
        // With no last output, only a main-image count is shown. With output, for example 5 slices
        // and no main images, the text becomes "已生成详情切片 5 张，可单独制作主图".
        state.Output.Text = state.LastOutput is null
            ? mainCount > 0 ? $"已生成主图 {mainCount} 张" : string.Empty
            : $"已生成详情切片 {increment} 张" + (mainCount > 0 ? $"，主图 {mainCount} 张" : "，可单独制作主图");
        state.OutputPath.Text = string.IsNullOrWhiteSpace(state.OutputDirectory) ? string.Empty : $"成品目录：{state.OutputDirectory}";
        // The tooltip carries the bare directory, so the full path can still be read when the text
        // is trimmed.
        ToolTipService.SetToolTip(state.OutputPath, state.OutputDirectory);
        if (state.ResultSignature != signature)
        {
            state.ResultSignature = signature;
            // Old groups are removed before rebuilding, so the strip never holds duplicate
            // thumbnails.
            state.ResultStrip.Children.Clear();
            if (firstMain is not null)
            {
                state.ResultStrip.Children.Add(CreatePreviewGroup(
                    "主图",
                    firstMain,
                    "双击查看主图，可在预览器里左右切换",
                    () => ImageViewer.ShowAsync(XamlRoot!, mainPaths, 0)));
            }
            if (firstMain is not null && firstDetail is not null)
            {
                // The separator is added only when both the main and detail groups are present.
                state.ResultStrip.Children.Add(PreviewSeparator());
            }
            if (firstDetail is not null)
            {
                state.ResultStrip.Children.Add(CreatePreviewGroup(
                    "详情",
                    firstDetail,
                    "双击打开详情页预览（浏览器）",
                    () => OpenPreviewAsync(state)));
            }
        }

        // Any missing entry other than the detail_count and look_count keys counts as missing
        // product data and shows the supplement button.
        var hasMissingProductData = state.MissingRequirements.Any(item => item.Key is not ("detail_count" or "look_count"));
        state.SupplementButton.Visibility = hasMissingProductData ? Visibility.Visible : Visibility.Collapsed;

        if (state.MissingPanel is not null && state.MissingList is not null)
        {
            // The list is rebuilt on every refresh, so requirements that have been satisfied
            // disappear.
            state.MissingList.Children.Clear();
            if (state.MissingRequirements.Count == 0)
            {
                state.MissingPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                // A header with the count comes first, then one wrapped line per item combining
                // its label and material hint.
                state.MissingList.Children.Add(new TextBlock
                {
                    Text = $"还需要补齐 {state.MissingRequirements.Count} 项：",
                    FontSize = 12,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = UiBrush(255, 255, 221, 160),
                    TextWrapping = TextWrapping.Wrap
                });
                foreach (var item in state.MissingRequirements)
                {
                    state.MissingList.Children.Add(new TextBlock
                    {
                        Text = $"· {item.Label}：{item.MaterialHint}",
                        FontSize = 11.5,
                        Foreground = UiBrush(255, 242, 222, 185),
                        TextWrapping = TextWrapping.Wrap
                    });
                }
                state.MissingPanel.Visibility = Visibility.Visible;
                // 紧凑档显示单行缺项摘要，展开档显示完整列表
                state.MissingSummary.Text = $"待补充 {state.MissingRequirements.Count} 项：" + string.Join("、", state.MissingRequirements.Select(item => item.Label));
                // The summary joins all labels with "、", and _compactList decides whether the
                // summary or the full list is shown.
                state.MissingSummary.Visibility = _compactList ? Visibility.Visible : Visibility.Collapsed;
                state.MissingList.Visibility = _compactList ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        // templateDetail is true unless the id is blank-detail-v1 or the resolved template lacks
        // main-image support. An unknown id is judged by _template through TemplateFor.
        var templateDetail = state.TemplateId is not "blank-detail-v1" && TemplateFor(state.TemplateId).SupportsMainImages;
        if (state.IdentifyButton is not null)
        {
            // The identify button reads "retry" after a failed run with no facts, "identify"
            // before any facts exist, and "re-identify" once facts exist.
            state.IdentifyButton.Content = state.Facts is null ? state.LastRunFailed ? "重试识别" : "识别资料" : "重新识别";
        }
        // The label depends on whether the template also makes main images, whether output exists,
        // and, with no output, whether the last run failed.
        state.GenerateButton.Content = !templateDetail
            ? state.LastOutput is null ? "生成详情" : "重新生成详情"
            : state.LastOutput is null ? state.LastRunFailed ? "重试详情 + 主图" : "生成详情 + 主图" : "重新生成详情 + 主图";
        if (state.DetailOnlyButton is not null)
        {
            state.DetailOnlyButton.Content = !templateDetail
                ? state.LastOutput is null ? "生成详情" : "重新生成详情"
                : state.LastOutput is null ? "仅生成详情" : "重新生成详情";
        }
        // The main-image button switches to "regenerate" once any main image exists for this card.
        state.MainButton.Content = state.MainImages.Count > 0 ? "重新生成主图" : "仅生成主图";
    }

    /// <summary>
    /// Visibility is decided by the template itself, given the signed-in email and the parent
    /// account email from settings.
    /// </summary>
    private static bool IsTemplateVisible(DetailProductionTemplate template) =>
        template.IsVisibleTo(CloudIdentity.SignedInEmail(Services.Settings), CloudIdentity.ParentAccountEmail(Services.Settings));

    private DetailProductionTemplate? FindTemplate(string? templateId)
    {
        // A null or blank id resolves to no template.
        if (string.IsNullOrWhiteSpace(templateId))
        {
            return null;
        }
        // Built-in ids are matched case-sensitively by ordinal comparison.
        if (string.Equals(templateId, "yep-original-v1", StringComparison.Ordinal))
        {
            return _template;
        }
        if (string.Equals(templateId, "hu-original-v1", StringComparison.Ordinal))
        {
            // The template is loaded from the app's Assets folder on first request, then cached in
            // _huTemplate for later lookups.
            _huTemplate ??= DetailProductionTemplateCatalog.LoadBundledHu(Path.Combine(AppContext.BaseDirectory, "Assets", "DetailProductionTemplates", "hu-original-v1"));
            return _huTemplate;
        }
        // Any other id is looked up among the private templates; if nothing matches, the result is
        // null.
        return _privateTemplates.FirstOrDefault(item => string.Equals(item.Id, templateId, StringComparison.Ordinal));
    }

    /// <summary>
    /// Never returns null: an unresolved id falls back to _template.
    /// </summary>
    private DetailProductionTemplate TemplateFor(string? templateId) => FindTemplate(templateId) ?? _template;

    /// <summary>
    /// True only when the id resolves to a known template; blank or unmatched ids give false.
    /// </summary>
    private bool IsDetailTemplateId(string? templateId) => FindTemplate(templateId) is not null;
}
