/*
 * Builds the analysis overview in a style's detail panel by appending controls, in display order,
 * to _detailResults. AddAnalysisOverview stops early for a stale analysis or when
 * AddLightweightOverview handles the style. Otherwise it builds a StyleAnalysisOverview and a
 * responsive headline row, then shows either a legacy note grid or four V4 modules. Both paths
 * then add per-photo difference cards and the complete analysis. The version and cancellation
 * token are passed to every photo and note helper, so image loads stay tied to this build.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// Does nothing when _detailResults is null. Append order decides what the user sees, so the
    /// calls here must stay in this sequence.
    /// </summary>
    private void AddAnalysisOverview(StyleLibraryStyle style, StyleLibraryPhoto current, int version, CancellationToken ct)
    {
        if (_detailResults is null) return;
        // A style whose reference photos changed gets only a notice. StyleAnalysisOverview.Build
        // is never reached, so stale group conclusions are not shown.
        if (style.AnalysisNeedsRefresh)
        {
            _detailResults.Children.Add(OverviewText("参考图已变更 · 待更新风格", 20, 1, true));
            _detailResults.Children.Add(OverviewText("旧整组结论已停止使用。请点击“提取风格”确认费用后重新分析；已生成图片与历史任务保留。", 14, 3, false));
            return;
        }
        // The full overview is built only when the lightweight path returns false.
        if (AddLightweightOverview(style, current, version, ct)) return;
        var overview = StyleAnalysisOverview.Build(style);
        _detailResults.Children.Add(OverviewText("风格速览", 20, 1, true));
        if (!string.IsNullOrWhiteSpace(overview.Summary)) _detailResults.Children.Add(OverviewText(overview.Summary, 13, 2, false));

        // Two columns hold the headlines and the previews. The second row is used only when the
        // SizeChanged handler below stacks the previews under the headlines.
        var hero = new Grid { ColumnSpacing = 12, RowSpacing = 8 };
        hero.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        hero.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        hero.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        hero.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var headlines = new StackPanel { Spacing = 8 };
        // A headline shows its short text after its label, the full text in its tooltip.
        void AddHeadline(string label, string shortText, string fullText)
        {
            // An empty label drops the " · " separator, which the recipe headline uses to show its
            // text alone.
            var text = OverviewText(string.IsNullOrEmpty(label) ? shortText : label + " · " + shortText, 14, 2, false);
            ToolTipService.SetToolTip(text, fullText);
            headlines.Children.Add(text);
        }
        if (overview.IsV4)
        {
            var core = overview.Highlights.FirstOrDefault();
            AddHeadline("核心风格", core?.ShortText ?? "未观察到核心特征", core?.FullText ?? "未观察到核心特征");
            // Silhouettes with a known volume level are preferred, falling back to all of them.
            // The primary one is the highest level, with null counted as 0. For example, levels 3,
            // null and 5 keep [3, 5] and pick 5. If every level is null, the stable ordering keeps
            // the first item.
            var visibleSilhouettes = overview.Silhouettes.Where(item => item.VolumeLevel.HasValue).ToArray();
            var preferred = visibleSilhouettes.Length > 0 ? visibleSilhouettes : overview.Silhouettes;
            var primary = preferred.OrderByDescending(item => item.VolumeLevel ?? 0).FirstOrDefault();
            var silhouetteText = primary is null ? "未观察到廓形" : $"{primary.Role} · {(primary.VolumeLevel is int level ? $"体积 {level}/5" : "等级未知")} · {primary.Length}";
            AddHeadline("廓形比例", silhouetteText, primary?.FullText ?? silhouetteText);
            var coordination = overview.Coordination.FirstOrDefault();
            AddHeadline("配色搭配", coordination?.ShortText ?? "未观察到独立规则", coordination?.FullText ?? "未观察到独立规则");
            // A recipe is headlined only if RecipeShowsPhoto matches it to the currently selected
            // photo, so the line describes that photo and not the first recipe in the list.
            var headlineRecipe = overview.Recipes.FirstOrDefault(item => RecipeShowsPhoto(item, current));
            var recipeText = headlineRecipe is null ? "当前图未观察到配方" : $"{headlineRecipe.Shot} · {headlineRecipe.Camera} · {headlineRecipe.Light}";
            AddHeadline("", recipeText, recipeText);
        }
        else
        {
            // The legacy path shows up to five core notes. The V4 branch always adds four
            // headlines, so the placeholder below can only appear here, when Core is empty.
            foreach (var note in overview.Core.Take(5))
                AddHeadline(note.Label, note.ShortText, note.FullText);
        }
        if (headlines.Children.Count == 0)
            headlines.Children.Add(OverviewText("尚无可摘览的风格特色，完成分析后显示。", 13, 2, false));

        var previews = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Top };
        // Preview thumbnails come from the first two distinct photo ids cited by highlights. With
        // no cited ids, the style's first two photos are used instead.
        var overviewPhotos = overview.Highlights
            .SelectMany(note => note.PhotoIds).Distinct(StringComparer.Ordinal).Take(2).ToArray();
        if (overviewPhotos.Length == 0) overviewPhotos = style.Photos.Take(2).Select(photo => photo.PhotoId).ToArray();
        foreach (var photoId in overviewPhotos) previews.Children.Add(OverviewPhoto(style, photoId, version, ct, 56));
        hero.Children.Add(headlines);
        hero.Children.Add(previews);
        Grid.SetColumn(previews, 1);
        // Below 760 pixels wide, the previews move to row 1, column 0, and that row sizes to
        // content. For example, at 700 they stack under the headlines, while at 900 row 1
        // collapses to zero height and the previews sit to the right.
        hero.SizeChanged += (_, _) =>
        {
            hero.RowDefinitions[1].Height = hero.ActualWidth < 760 ? GridLength.Auto : new GridLength(0);
            Grid.SetColumn(previews, hero.ActualWidth < 760 ? 0 : 1);
            Grid.SetRow(previews, hero.ActualWidth < 760 ? 1 : 0);
        };
        _detailResults.Children.Add(hero);

        // Legacy analyses end here with a note grid, an explanation text, the photo differences
        // and the complete analysis. The V4 modules below are skipped.
        if (!overview.IsV4)
        {
            var notes = overview.Core.Select(note => OverviewNote(style, note, version, ct)).ToArray();
            _detailResults.Children.Add(OverviewGrid(notes, 280, 2));
            _detailResults.Children.Add(OverviewText("历史22维原文可展开；未标注逐项来源的条目按原文展示。升级V4后可查看廓形量尺、逐图拍摄配方与来源证据。", 12, 2, false));
            AddOverviewPhotoDifferences(style, overview, version, ct);
            AddCompleteAnalysis(style, current, "完整22维分析与来源原文");
            return;
        }

        var modules = new List<FrameworkElement>();
        var cores = OverviewModule("核心风格");
        cores.Children.Add(OverviewText(overview.IsV4 ? "核心 / 常用 / 例外，按重要程度区分" : "历史5类分析 · 不推算V4数值", 11, 2, false));
        // Counts notes per importance label, bolding the group whose label matches the core label.
        foreach (var group in overview.Core.GroupBy(note => note.Label))
            cores.Children.Add(OverviewText($"{group.Key}  {group.Count()} 项", 13, 1, group.Key == "核心"));
        foreach (var note in overview.Core.Take(3)) cores.Children.Add(OverviewNote(style, note, version, ct));
        modules.Add(cores);

        var silhouetteModule = OverviewModule("廓形比例");
        // Uses the same known-level-first fallback as the silhouette headline, so the picker lists
        // the same candidates the headline chose from.
        var shapeItems = overview.Silhouettes.Where(item => item.VolumeLevel.HasValue).ToArray();
        if (shapeItems.Length == 0) shapeItems = overview.Silhouettes.ToArray();
        if (shapeItems.Length == 0)
            silhouetteModule.Children.Add(OverviewText("未观察到可用廓形等级", 13, 2, false));
        else
        {
            var picker = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch, MinWidth = 0 };
            AutomationProperties.SetName(picker, "选择观察到的廓形单品");
            foreach (var shape in shapeItems)
            {
                var item = new ComboBoxItem { Content = shape.Role + (shape.VolumeLevel is int level ? $" · {level}/5" : " · 等级未知"), Tag = shape };
                ToolTipService.SetToolTip(item, shape.FullText);
                picker.Items.Add(item);
            }
            var shapeContent = new StackPanel { Spacing = 7 };
            // The handler is attached before SelectedIndex is set below, so the initial selection
            // already fills shapeContent. Each change clears and rebuilds the detail stack.
            picker.SelectionChanged += (_, _) =>
            {
                shapeContent.Children.Clear();
                if (picker.SelectedItem is not ComboBoxItem { Tag: StyleOverviewSilhouette shape }) return;
                // An unknown level draws the bar at 0 but is written as unknown in the texts, so
                // an empty bar is not read as a measured zero.
                var volume = shape.VolumeLevel ?? 0;
                var rail = new ProgressBar { Minimum = 0, Maximum = 5, Value = volume };
                AutomationProperties.SetName(rail, "相对视觉体积，1至5；当前" + (shape.VolumeLevel?.ToString() ?? "未知"));
                shapeContent.Children.Add(rail);
                shapeContent.Children.Add(OverviewText("1–5相对视觉体积，不是衣物尺寸", 11, 1, false));
                shapeContent.Children.Add(OverviewText($"体积等级 {(shape.VolumeLevel?.ToString() ?? "未知")}/5 · 观察到 {shape.ObservedIn} 图", 12, 1, false));
                var lengthText = OverviewText($"{shape.Length} · {shape.Structure}\n堆积 · {shape.Stacking}", 13, 2, false);
                ToolTipService.SetToolTip(lengthText, shape.FullText);
                shapeContent.Children.Add(lengthText);
                shapeContent.Children.Add(OverviewText($"强度 {shape.Confidence} · {shape.Evidence}", 12, 2, false));
                shapeContent.Children.Add(OverviewSources(style, shape.PhotoIds, version, ct));
            };
            // Selects the first item with the highest volume, matching the headline's primary
            // silhouette. First() cannot throw because this branch runs only when shapeItems is
            // non-empty.
            picker.SelectedIndex = Array.IndexOf(shapeItems, shapeItems.OrderByDescending(shape => shape.VolumeLevel ?? 0).First());
            silhouetteModule.Children.Add(picker);
            silhouetteModule.Children.Add(shapeContent);
        }
        var proportions = overview.Proportions.FirstOrDefault();
        if (proportions is not null) silhouetteModule.Children.Add(OverviewNote(style, proportions, version, ct));
        modules.Add(silhouetteModule);

        var coordinationModule = OverviewModule("配色搭配");
        // Notes sharing a ShortText are merged into one copy made with `with`, and only the first
        // two groups are shown. For example, two notes with FullText A and A and photos p1,p2 and
        // p2,p3 become FullText "A" with photos p1,p2,p3.
        foreach (var group in overview.Coordination.GroupBy(note => note.ShortText, StringComparer.Ordinal).Take(2))
        {
            var note = group.First() with
            {
                FullText = string.Join("\n", group.Select(item => item.FullText).Distinct(StringComparer.Ordinal)),
                PhotoIds = group.SelectMany(item => item.PhotoIds).Distinct(StringComparer.Ordinal).ToArray()
            };
            coordinationModule.Children.Add(OverviewNote(style, note, version, ct));
        }
        // Checks the unmerged list, so the placeholder appears only when there are no coordination
        // notes at all.
        if (overview.Coordination.Count == 0)
            coordinationModule.Children.Add(OverviewText("未观察到独立的配色或搭配规则", 13, 2, false));
        coordinationModule.Children.Add(OverviewText("按已有配色、层次及配饰观察摘览", 11, 2, false));
        modules.Add(coordinationModule);

        var photography = OverviewModule("摄影语言");
        // Same current-photo recipe lookup as the headline. Without a match, up to two general
        // photography notes are shown instead.
        var recipe = overview.Recipes.FirstOrDefault(item => RecipeShowsPhoto(item, current));
        if (recipe is not null)
        {
            var grid = new Grid { ColumnSpacing = 10 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.Children.Add(OverviewPhoto(style, recipe.PhotoId, version, ct, 48));
            var details = new StackPanel { Spacing = 6 };
            Grid.SetColumn(details, 1);
            grid.Children.Add(details);
            details.Children.Add(OverviewText($"场景 · {recipe.Scene}\n机位 · {recipe.Camera}", 13, 2, false));
            details.Children.Add(OverviewText($"光线 · {recipe.Light}\n色调 · {recipe.Color}", 13, 2, false));
            details.Children.Add(OverviewText($"姿态 · {recipe.Pose}\n景别 · {recipe.Shot}", 13, 2, false));
            photography.Children.Add(grid);
            photography.Children.Add(OverviewText("当前图的拍法，不与其他图平均", 11, 1, false));
        }
        else foreach (var note in overview.Photography.Take(2)) photography.Children.Add(OverviewNote(style, note, version, ct));
        // The placeholder appears only when there is neither a matching recipe nor any photography
        // note.
        if (recipe is null && overview.Photography.Count == 0)
            photography.Children.Add(OverviewText(overview.IsV4 ? "当前照片未观察到拍摄配方" : "升级V4后可查看逐图拍摄配方", 13, 2, false));
        modules.Add(photography);

        _detailResults.Children.Add(OverviewGrid(modules, 280, 2));
        _detailResults.Children.Add(OverviewText("置信度为模型自评，不代表真实概率；未知项保留未知。", 11, 2, false));
        AddOverviewPhotoDifferences(style, overview, version, ct);
        AddCompleteAnalysis(style, current, "完整22维分析与来源原文");
    }

    /// <summary>
    /// Shows the first four photos as cards. The rest sit in an Expander whose grid is built only
    /// on first expansion, so unopened sections create no extra photo controls.
    /// </summary>
    private void AddOverviewPhotoDifferences(StyleLibraryStyle style, StyleAnalysisOverview overview, int version, CancellationToken ct)
    {
        if (_detailResults is null) return;
        _detailResults.Children.Add(OverviewText("逐图差异", 16, 1, true));
        _detailResults.Children.Add(OverviewGrid(style.Photos.Take(4).Select(PhotoCard).ToArray(), 220, 3));
        // For example, seven photos show four cards here, and the Expander header reports the
        // remaining three.
        if (style.Photos.Count > 4)
        {
            var more = new Expander
            {
                Header = $"查看其余 {style.Photos.Count - 4} 张参考照片",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };
            more.Expanding += (_, _) =>
            {
                // Content is set once, so collapsing and expanding again reuses the grid built the
                // first time.
                if (more.Content is not null) return;
                more.Content = OverviewGrid(style.Photos.Skip(4).Select(PhotoCard).ToArray(), 220, 3);
            };
            _detailResults.Children.Add(more);
        }

        // Builds one card's metadata stack and hands it to OverviewPhoto at size 220. Missing
        // source size or source job id are labelled as old or invalid data rather than left blank.
        FrameworkElement PhotoCard(StyleLibraryPhoto photo)
        {
            var meta = new StackPanel();
            if (!string.IsNullOrWhiteSpace(photo.Caption)) meta.Children.Add(OverviewText(photo.Caption, 12, 2, false));
            // The value count is shown against a fixed denominator of 76, next to the unknown
            // count and the number of syntax conflicts.
            meta.Children.Add(OverviewText($"V4数值 {photo.V4ValueCount}/76 · 未知 {photo.V4UnknownCount} · 语法冲突 {photo.V4SyntaxConflicts.Length}", 11, 1, false));
            meta.Children.Add(OverviewText($"画幅 {photo.AspectRatio} · {(string.IsNullOrWhiteSpace(photo.SourceSize) ? "旧数据，无原图像素" : photo.SourceSize)}", 11, 2, false));
            if (photo.BeautyIntensity is not null) meta.Children.Add(OverviewText($"修图强度 {photo.BeautyIntensity}/5", 11, 2, false));
            meta.Children.Add(OverviewText($"来源任务 {(string.IsNullOrWhiteSpace(photo.SourceJobId) ? "无效/旧数据" : photo.SourceJobId)} · 分析版本 V{photo.ProfileVersion} · 配方版本 V{photo.PromptVersion}", 11, 2, false));
            foreach (var line in photo.AttributeLines) meta.Children.Add(OverviewText(line, 11, 3, false));
            // A photo without a difference summary still gets a line saying none was formed, so
            // every card ends the same way.
            meta.Children.Add(OverviewText(string.IsNullOrWhiteSpace(photo.DifferenceSummary) ? "该图未形成额外差异摘要。" : photo.DifferenceSummary, 13, 3, false));
            return OverviewPhoto(style, photo.PhotoId, version, ct, 220, meta);
        }
    }
}
