/*
 * Builds the overview part of a style's detail view as WinUI elements: module headings, trimmed
 * text with tooltips, wrap grids, and buttons that link each note back to the selected style's
 * reference photos. Each photo ID is matched against the style's photo list by position, and IDs
 * with no match produce a disabled button. Clicks go through SelectOverviewSource with the detail
 * version and token captured at build time, so buttons left over from an older rendering of the
 * detail do nothing. Images load through LoadDetailImage using the shared client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page, IComponentConnector
{
    BackgroundJobState? _backgroundJob;
    DispatcherTimer? _batchProgressTimer;
    bool _batchProgressLoading;
    Button? _batchProgressButton;
    const string GlobalBatchProgressPrefix = "分组风格批量生成中：";
    Grid? _detailGrid;
    Image? _detailOriginal;
    StackPanel? _detailResults;
    Grid? _detailHeader;
    StyleToolbarPanel? _detailActions;
    Button? _analysisButton;
    Button? _applyStyleButton;
    Button? _matchStyleButton;
    bool _analysisSubmitting;
    bool _hasAnalysisSubmission;
    CancellationTokenSource? _generatedLifetime;
    CloudStyleLibraryClient? _client;
    const int PageSize = 20; bool _stylingCenter, _busy, _dialogOpen, _loaded, _tilesOnly, _boardsLoaded, _boardsLoading;
    bool _publicBoardsLoaded, _publicBoardsLoading;
    StyleLibraryStyle? _selected; string? _photoId; Task? _tracking;
    ContentDialog? _activeDialog;
    /// <summary>
    /// Counter that SelectOverviewSource compares with the version captured by a button; a mismatch
    /// means the detail view was rebuilt, and the handler returns early.
    /// </summary>
    int _detailVersion;
    DateTimeOffset _lastRefresh;
    /// <summary>
    /// The resource under the key must be a Brush, or the cast throws.
    /// </summary>
    static Brush OverviewBrush(string key) => (Brush)Application.Current.Resources[key];
    static TextBlock OverviewText(string text, double size = 13, int lines = 2, bool strong = false)
    {
        // Text is cut with an ellipsis after the given number of lines, and the tooltip set below
        // keeps the full text reachable.
        var block = Text(text, size); block.MaxLines = lines; block.TextTrimming = TextTrimming.CharacterEllipsis;
        block.Foreground = OverviewBrush("TextPrimaryOnGlassBrush");
        if (strong) block.FontWeight = Microsoft.UI.Text.FontWeights.SemiBold;
        ToolTipService.SetToolTip(block, text); return block;
    }
    static FrameworkElement OverviewGrid(IReadOnlyList<FrameworkElement> cells, double minimumWidth = 280, int maximumColumns = 2)
    {
        var grid = new OverviewWrapPanel { MinimumCellWidth = minimumWidth, MaximumColumns = maximumColumns };
        foreach (var cell in cells) grid.Children.Add(cell);
        return grid;
    }
    /// <summary>
    /// A heading followed by a one-pixel rule; callers add the module's content as further
    /// children.
    /// </summary>
    static StackPanel OverviewModule(string heading) => new()
    {
        Spacing = 8,
        Children =
        {
            OverviewText(heading, 16, 1, strong: true),
            new Border { Height = 1, Background = OverviewBrush("StrokeStrongBrush"), Margin = new Thickness(0, 0, 0, 4) }
        }
    };
    async Task SelectOverviewSource(string photoId, int version, CancellationToken ct)
    {
        // Returns early if nothing is selected or the click belongs to an outdated rendering.
        if (_selected is null || version != _detailVersion) return;
        var style = _selected;
        // In styling-center mode, IDs that are not in the style are ignored; elsewhere photo may
        // be null and the fallbacks below handle that.
        if (_stylingCenter && !style.Photos.Any(photo => photo.PhotoId == photoId)) return;
        StyleLibraryPhoto? photo = style.Photos.FirstOrDefault(item => item.PhotoId == photoId);
        // When the original image sits directly in _detailGrid, only that image is reloaded with
        // the clicked photo, and the photo is not reselected.
        if (ReferenceEquals(_detailOriginal?.Parent, _detailGrid) && photo is not null && _client is not null)
        {
            var client = _client;
            LoadDetailImage(_detailOriginal!, () => client.PhotoAsync(style.StyleId, photo, ct: ct), version, ct);
        }
        else
        {
            // Otherwise the photo is selected first, but only if it is still accessible. The image
            // load is then retried in case that step put the original image into the grid.
            if (StylingDetailMetrics.SourceStillAccessible(photoId, style.Photos.Select(item => item.PhotoId)))
                await SelectDetailPhotoAsync(photoId, ct, version);
            if (_selected is not null && ReferenceEquals(_detailOriginal?.Parent, _detailGrid) && photo is not null && _client is not null)
            {
                var client = _client;
                LoadDetailImage(_detailOriginal!, () => client.PhotoAsync(style.StyleId, photo, ct: ct), version, ct);
            }
            else if (ReferenceEquals(DetailScroll.Content, DetailContent))
            {
                // The legacy view takes a 1-based photo number, so index 2 becomes 3; an unmatched
                // ID passes null.
                var index = style.Photos.ToList().FindIndex(item => item.PhotoId == photoId);
                await ShowLegacyDetailAsync(style, index >= 0 ? index + 1 : null, version);
            }
        }
        // Focus moves only if the selection and version are still current after the awaits above.
        if (_selected is not null && version == _detailVersion) StylingDetailMetrics.Focus(_detailOriginal!);
    }
    Button OverviewPhoto(StyleLibraryStyle style, string photoId, int version, CancellationToken ct, double width = 56, UIElement? meta = null)
    {
        // An index of -1 gives the unmatched label, a disabled button and no thumbnail. The image
        // height is 1.25 times the width, so the default 56 gives 70.
        var index = style.Photos.ToList().FindIndex(photo => photo.PhotoId == photoId);
        var image = new Image { Width = width, Height = width * 1.25, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
        var stack = new StackPanel { Spacing = 3 };
        stack.Children.Add(image);
        stack.Children.Add(OverviewText(index < 0 ? "来源未对应" : $"图{index + 1}", 11, 1));
        if (meta is not null) stack.Children.Add(meta);
        var button = new Button
        {
            Content = stack,
            Padding = new Thickness(3),
            MinWidth = 0,
            Style = (Style)Application.Current.Resources["GlassButtonStyle"],
            IsEnabled = index >= 0
        };
        AutomationProperties.SetName(button, index < 0 ? "来源照片未对应" : $"查看参考照片{index + 1}");
        ToolTipService.SetToolTip(button, index < 0 ? $"原照片ID：{photoId}" : $"定位左侧原图 · 图{index + 1}\n照片ID：{photoId}");
        // The handler keeps the build-time version and token, so a click after a rebuild is
        // dropped by the version check.
        button.Click += async (_, _) => await SelectOverviewSource(photoId, version, ct);
        if (index >= 0 && _client is { } client)
            LoadDetailImage(image, () => client.PhotoAsync(style.StyleId, style.Photos[index], true, ct), version, ct);
        return button;
    }
    FrameworkElement OverviewSources(StyleLibraryStyle style, IReadOnlyList<string> ids, int version, CancellationToken ct)
    {
        var panel = new StackPanel { Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal, Spacing = 6 };
        // Duplicates are removed by ordinal comparison and at most three buttons are made; for
        // example, [a, b, a, c, d] yields a, b, c.
        foreach (var id in ids.Distinct(StringComparer.Ordinal).Take(3))
        {
            var index = style.Photos.ToList().FindIndex(photo => photo.PhotoId == id);
            var button = new Button
            {
                Content = index < 0 ? "来源未对应" : $"图{index + 1}",
                Padding = new Thickness(8, 3, 8, 3),
                MinWidth = 0,
                MinHeight = 28,
                FontSize = 11,
                IsEnabled = index >= 0,
                Style = (Style)Application.Current.Resources["GlassButtonStyle"]
            };
            ToolTipService.SetToolTip(button, $"来源照片ID：{id}");
            button.Click += async (_, _) => await SelectOverviewSource(id, version, ct);
            panel.Children.Add(button);
        }
        // The check counts the list before duplicates are removed, so the placeholder appears only
        // when the list is empty.
        if (ids.Count == 0) panel.Children.Add(OverviewText("未标注逐项来源", 11, 1));
        return panel;
    }
    FrameworkElement OverviewNote(StyleLibraryStyle style, StyleOverviewNote note, int version, CancellationToken ct, bool label = true)
    {
        var stack = new StackPanel { Spacing = 4 };
        // The text is bold only when the label equals the core label; with label false, only the
        // short text is shown.
        var text = OverviewText((label ? note.Label + " · " : "") + note.ShortText, 13, strong: note.Label == "核心");
        // This replaces the short-text tooltip that OverviewText set, so hovering shows the full
        // note.
        ToolTipService.SetToolTip(text, note.FullText);
        stack.Children.Add(text);
        // The source row also appears when the V4 projection applies, even with no IDs; in that
        // case it shows the placeholder text.
        if (note.PhotoIds.Count > 0 || StyleAnalysisV4Projection.Applies(style.Analysis)) stack.Children.Add(OverviewSources(style, note.PhotoIds, version, ct));
        return stack;
    }
}
