/*
 * Builds and drives the style-gallery boards and the style-choice cards of the garment library
 * page, and lays out its styling side panel. Selecting a board puts it into the card's main host
 * and enables actions from its completion, pending requests and the page's `_busy`, `_demo` and
 * `_archived` flags. Adding a board either requeues a pending BOARD request or takes the style,
 * sources and model from the completed board's parent look, then calls QueueDirectBoardAsync with
 * a count of 1. Style cards and chips share the `_selected` set and the `_styleChoiceCards` map.
 * The panel switches between a fixed column and a drawer at a width of 1000.
 */
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>
    /// Shows the board for `item` and syncs the card's buttons to it. `state.Boards` must already
    /// hold an entry for `item.Id`, or the indexer throws.
    /// </summary>
    void SelectStyleGalleryBoard(StyleGalleryCard state, GarmentStyleGallery.Item item)
    {
        var board = state.Boards[item.Id];
        // The board is re-hosted only when a different element is showing. The old content is
        // cleared before the new board is assigned.
        if (!ReferenceEquals(state.Main.Content, board)) { state.Main.Content = null; state.Main.Content = board; }
        state.Selected = item.Id; state.Slot = item.Slot;
        // Adding is allowed for a completed board, or for one with a visible BOARD request that
        // carries a style, as long as the page is not busy, a demo or archived. For example, an
        // unfinished board whose request has an empty Style stays disabled.
        state.Add.IsEnabled = (item.Completed || VisibleGenerationRequests().Any(x => x.Key == item.Id && x.Kind == "BOARD" && !string.IsNullOrEmpty(x.Style))) && !_busy && !_demo && !_archived;
        state.GroupGenerate.IsEnabled = item.Completed && !_busy && !_demo && !_archived;
        state.GroupProgress.IsEnabled = !_demo;
        state.Materials.Content = MaterialActionContent(MaterialActionState(item.Id).Label);
        state.Materials.IsEnabled = item.Completed && !_materialRecognizing.Contains(item.Id);
        state.Materials.Tag = item.Id;
        // Drops every other id mapped to this card's Materials button, so the button is keyed only
        // by the selected id. ToArray collects the keys first, because removing entries while
        // enumerating the dictionary would throw.
        foreach (var key in _materialBoardButtons.Where(x => x.Value == state.Materials).Select(x => x.Key).ToArray())
            _materialBoardButtons.Remove(key);
        _materialBoardButtons[item.Id] = state.Materials;
        SizeStyleGalleryImage(board);
        foreach (var (id, value) in state.Thumbnails) SetThumbnailSelection(value.Button, id == item.Id);
    }

    /// <summary>
    /// Marks a thumbnail as selected with an opaque coloured border, or clears it with a
    /// transparent one. The frame Border gets the brush when it is the button's content; otherwise
    /// the button's own border does.
    /// </summary>
    static void SetThumbnailSelection(Button button, bool selected)
    {
        var brush = new SolidColorBrush(selected ? Windows.UI.Color.FromArgb(255, 160, 135, 240) : Colors.Transparent);
        if (button.Content is Border frame) frame.BorderBrush = brush; else button.BorderBrush = brush;
    }

    /// <summary>
    /// Applies only to boards shaped as a Border around a StackPanel; the panel's first child is
    /// treated as the image.
    /// </summary>
    void SizeStyleGalleryImage(FrameworkElement board)
    {
        if (board is Border border && border.Child is StackPanel panel && panel.Children.FirstOrDefault() is FrameworkElement image)
        {
            // Height follows the gallery's scroll viewer with a floor of 220. For example, an
            // ActualHeight of 600 gives 450, and 300 gives 220.
            var height = Math.Max(220, GalleryScroll.ActualHeight - 150);
            // Changes under half a pixel are skipped, so repeated calls with the same viewer
            // height leave MaxHeight untouched.
            if (Math.Abs(image.MaxHeight - height) > 0.5) image.MaxHeight = height;
        }
    }

    /// <summary>
    /// Creates one more board for the selected gallery item and shows a warning instead when it
    /// cannot.
    /// </summary>
    async Task AddStyleGalleryBoardAsync(StyleGalleryCard state)
    {
        var selected = state.Items.FirstOrDefault(x => x.Id == state.Selected);
        var pendingBoard = selected is not null && !selected.Completed
            ? VisibleGenerationRequests().FirstOrDefault(x => x.Key == state.Selected && x.Kind == "BOARD") : null;
        // An unfinished board reuses its pending request's style and sources. The model currently
        // picked in the panel wins over the request's model.
        if (pendingBoard is not null)
        {
            if (pendingBoard.Companions is { Length: > 0 })
            { Message("这条记录包含双商品组合，请先回到单个目标商品规划；原任务保留。", InfoBarSeverity.Warning); return; }
            if (string.IsNullOrWhiteSpace(pendingBoard.Style))
            { Message("这条记录没有可用的风格信息，无法生成新搭配；请从已完成的搭配图重新选择。", InfoBarSeverity.Warning); return; }
            await QueueDirectBoardAsync(pendingBoard.Style, pendingBoard.Sources,
                SelectedStylingModel ?? pendingBoard.ModelReference, 1, state);
            return;
        }
        // When no record matches, FirstOrDefault returns a default JsonElement whose ValueKind is
        // Undefined, so this warning path is taken.
        var board = _records.FirstOrDefault(x => Id(x) == state.Selected);
        if (board.ValueKind != JsonValueKind.Object) { Message("请先选择一张已完成的搭配图。", InfoBarSeverity.Warning); return; }
        // The style comes from the payload of the board's parent look record, not from the board
        // itself.
        var look = _records.FirstOrDefault(x => Id(x) == Text(board, "parent_id"));
        var style = Text(Payload(look), "style_id");
        if (string.IsNullOrWhiteSpace(style)) { Message("这张搭配图没有关联风格，无法按风格生成新搭配。", InfoBarSeverity.Warning); return; }
        var references = CatalogBoardReferences.FromLook(_garment, look);
        if (references?.Companions is { Length: > 0 })
        { Message("这张图包含双商品组合，请先选择单个目标商品规划；原图保留。", InfoBarSeverity.Warning); return; }
        // Catalog references supply the sources when they have any; otherwise the look's own
        // `source_ids` are used.
        var sources = references?.Sources is { Length: > 0 } ? references.Sources : LookSourceIds(look);
        await QueueDirectBoardAsync(style, sources, ModelForAdditionalBoard(look), 1, state);
    }

    /// <summary>
    /// Returns an empty array for a non-object look, a missing property or a non-array value. Null
    /// and empty entries are dropped, so ["a", null, ""] yields ["a"].
    /// </summary>
    static string[] LookSourceIds(JsonElement look)
    {
        if (look.ValueKind != JsonValueKind.Object || !look.TryGetProperty("source_ids", out var value) || value.ValueKind != JsonValueKind.Array) return [];
        return value.EnumerateArray().Select(x => x.GetString() ?? "").Where(x => x.Length > 0).ToArray();
    }

    /// <summary>
    /// Loads the library's SIDE styles for the current garment. The scope is captured before the
    /// await, and the result is discarded if `_scope` has changed by the time it arrives, so styles
    /// fetched for an earlier scope are not rendered.
    /// </summary>
    async void ChooseLibraryStyleClick(object sender, RoutedEventArgs e)
    {
        if (_busy || _demo || _archived || _client is not { } client || _garment is not { } garment) return;
        var scope = _scope;
        await RunAsync(async () =>
        { var styles = await client.ListStylesAsync("SIDE", garment, CancellationToken.None); if (_scope != scope) return; _styles = styles; RenderStyles(); }, checkIdentity: true);
    }

    /// <summary>
    /// Builds one selectable style card and registers it in `_styleChoiceCards` under the style's
    /// id.
    /// </summary>
    FrameworkElement CreateStyleChoiceCard(JsonElement style, bool generated)
    {
        var id = Id(style);
        var title = new TextBlock { Text = Text(Payload(style), "name"), FontSize = 14, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, MaxLines = 2, TextTrimming = TextTrimming.CharacterEllipsis };
        var character = Text(Payload(style), "style_character");
        var text = new StackPanel { Spacing = 6 };
        text.Children.Add(title);
        if (!string.IsNullOrWhiteSpace(character)) text.Children.Add(new TextBlock { Text = character, FontSize = 11, TextWrapping = TextWrapping.Wrap, MaxLines = 1, TextTrimming = TextTrimming.CharacterEllipsis, Style = (Style)Application.Current.Resources["CaptionStyle"] });
        var gender = Text(Payload(style), "gender") == "MALE" ? "男生" : "女生";
        text.Children.Add(new TextBlock { Text = gender + (generated ? " · 已出图" : ""), FontSize = 12, Style = (Style)Application.Current.Resources["CaptionStyle"] });
        var choice = new CheckBox
        {
            Content = text, IsChecked = _selected.Contains(id), HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Top,
            Padding = new Thickness(0), MinWidth = 0
        };
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(choice, "选择风格：" + title.Text);
        var row = new Grid { ColumnSpacing = 8 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.Children.Add(choice);
        // The details button shows only when the style has `style_character` text to expand.
        var detail = new Button { Content = "详情", Padding = new Thickness(6, 4, 6, 4), FontSize = 12, MinWidth = 0, MinHeight = 32, Style = (Style)Resources["StyleSourceButton"], Visibility = string.IsNullOrWhiteSpace(character) ? Visibility.Collapsed : Visibility.Visible };
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(detail, "查看风格详情：" + title.Text);
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        actions.Children.Add(detail);
        Grid.SetColumn(actions, 1);
        row.Children.Add(actions);
        // Expansion is kept per id in `_expandedStyleDetails`, so a card rebuilt by a re-render
        // opens in the same state.
        var expanded = new StackPanel { Spacing = 10, Visibility = _expandedStyleDetails.Contains(id) ? Visibility.Visible : Visibility.Collapsed };
        detail.Content = expanded.Visibility == Visibility.Visible ? "收起" : "详情";
        expanded.Children.Add(new TextBlock { Text = character, FontSize = 13, TextWrapping = TextWrapping.Wrap });
        var favorite = FavoriteButton(id, null);
        var más = new Button { Content = new SymbolIcon(Symbol.More) { Width = 16, Height = 16 }, Padding = new Thickness(6, 4, 6, 4), FontSize = 12, MinWidth = 32, MinHeight = 32, Style = (Style)Resources["StyleSourceButton"] };
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(más, "风格更多操作：" + title.Text);
        // The favourite control sits inside this button's flyout rather than on the card itself.
        más.Flyout = new Flyout { Content = favorite };
        actions.Children.Add(más);
        var content = new StackPanel { Spacing = 8 };
        content.Children.Add(row);
        content.Children.Add(expanded);
        var word = new Border { Child = content, Padding = new Thickness(10), CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(1) };
        // A later card with the same id replaces the earlier entry in the map.
        _styleChoiceCards[id] = word;
        detail.Click += (_, _) =>
        {
            expanded.Visibility = expanded.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            if (expanded.Visibility == Visibility.Visible) _expandedStyleDetails.Add(id); else _expandedStyleDetails.Remove(id);
            detail.Content = expanded.Visibility == Visibility.Visible ? "收起" : "详情";
        };
        // IsChecked was set before these handlers were attached, so building the card does not
        // change `_selected` or call SetEnabled.
        choice.Checked += (_, _) => { _selected.Add(id); SetEnabled(); };
        choice.Unchecked += (_, _) => { _selected.Remove(id); SetEnabled(); };
        return word;
    }

    /// <summary>
    /// Refreshes the selected-of-total counter, for example 2 of 5 cards, and the card styles. The
    /// toggle offers to clear only when there is at least one card and every card id is selected.
    /// </summary>
    void UpdateStyleSelectionDisplay()
    {
        if (StyleSelectedCount is null) return;
        StyleSelectedCount.Text = $"已选 {_selected.Count} / {_styleChoiceCards.Count}";
        SelectAllStylesButton.Content = _styleChoiceCards.Count > 0 && _styleChoiceCards.Keys.All(_selected.Contains) ? "取消全选" : "全选";
        foreach (var (id, card) in _styleChoiceCards)
            card.Style = (Style)Resources[_selected.Contains(id) ? "StyleChoiceCardSelected" : "StyleChoiceCard"];
        UpdateSelectedStyleChips();
    }

    /// <summary>
    /// Rebuilds one removable chip per selected id. The label is the name from the newest STYLE
    /// record with that id, falling back to a generic label when no name is found.
    /// </summary>
    void UpdateSelectedStyleChips()
    {
        if (SelectedStyleChips is null) return;
        SelectedStyleChips.Children.Clear();
        foreach (var id in _selected)
        {
            var style = _records.Where(x => Text(x, "kind") == "STYLE" && Id(x) == id).OrderByDescending(CreatedAtValue).FirstOrDefault();
            var label = style.ValueKind == JsonValueKind.Object ? Text(Payload(style), "name") : "";
            if (string.IsNullOrWhiteSpace(label)) label = "风格";
            var styleId = id;
            var chip = new Button { Content = label + "  ×", Style = (Style)Resources["StyleSourceButtonSelected"], HorizontalAlignment = HorizontalAlignment.Left, MinHeight = 28, Padding = new Thickness(10, 4, 10, 4), FontSize = 12 };
            ToolTipService.SetToolTip(chip, "移除风格：" + label);
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(chip, "移除风格：" + label);
            // Removal is ignored while busy. Otherwise it re-renders the styles, so the matching
            // card is unchecked.
            chip.Click += (_, _) => { if (_busy) return; _selected.Remove(styleId); RenderStyles(); SetEnabled(); };
            SelectedStyleChips.Children.Add(chip);
        }
    }

    /// <summary>
    /// Clears the whole `_selected` set once every card id is in it; otherwise adds all card ids.
    /// With no cards, All is true, so the set is cleared.
    /// </summary>
    void SelectAllStylesClick(object sender, RoutedEventArgs e)
    {
        if (_busy) return;
        if (_styleChoiceCards.Keys.All(_selected.Contains)) _selected.Clear();
        else _selected.UnionWith(_styleChoiceCards.Keys);
        RenderStyles(); SetEnabled();
    }

    /// <summary>
    /// The library mode button only reloads library styles through the same guarded handler.
    /// </summary>
    void StyleSourceModeClick(object sender, RoutedEventArgs e) => ChooseLibraryStyleClick(sender, e);
    void AnalyzeStyleModeClick(object sender, RoutedEventArgs e) => SetStyleSourceMode(false);

    /// <summary>
    /// Library mode hides the analysis options. The library options panel is collapsed in both
    /// modes.
    /// </summary>
    void SetStyleSourceMode(bool library)
    {
        LibraryModeButton.Style = (Style)Resources[library ? "StyleSourceButtonSelected" : "StyleSourceButton"];
        MoreStyleOptionsButton.Content = library ? "更多风格选项" : "更多风格选项 · 分析新风格";
        AnalyzeStyleOptions.Visibility = library ? Visibility.Collapsed : Visibility.Visible;
        LibraryStyleOptions.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Below 270 wide, the analyze button moves to a second row spanning both columns, and rows get
    /// 8 of spacing.
    /// </summary>
    void AnalyzeStyleOptionsSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (AnalyzeButton is null || StyleCount is null) return;
        var narrow = e.NewSize.Width < 270;
        Grid.SetRow(AnalyzeButton, narrow ? 1 : 0);
        Grid.SetColumn(AnalyzeButton, narrow ? 0 : 1);
        Grid.SetColumnSpan(AnalyzeButton, narrow ? 2 : 1);
        Grid.SetColumnSpan(StyleCount, narrow ? 2 : 1);
        AnalyzeStyleOptions.RowSpacing = narrow ? 8 : 0;
    }

    /// <summary>
    /// Under 1000, the action panel becomes a right-aligned drawer. At 1000 or more it is a column
    /// 360 wide from 1250 upward, and 340 below that. For example, 1100 gives 340, and a narrow 300
    /// gives a drawer min(360, max(260, 284)) = 284 wide.
    /// </summary>
    void ApplyStylePanelLayout(double width)
    {
        _stylePanelNarrow = width < 1000;
        Grid.SetRow(ContentHeaderActions, _stylePanelNarrow ? 1 : 0);
        Grid.SetColumn(ContentHeaderActions, _stylePanelNarrow ? 0 : 1);
        Grid.SetColumnSpan(ContentHeaderActions, _stylePanelNarrow ? 2 : 1);
        Grid.SetColumnSpan(ContentTabs, _stylePanelNarrow ? 2 : 1);
        StyleDrawerButton.Visibility = _stylePanelNarrow ? Visibility.Visible : Visibility.Collapsed;
        CloseStyleDrawerButton.Visibility = _stylePanelNarrow ? Visibility.Visible : Visibility.Collapsed;
        ActionColumn.Width = new GridLength(_stylePanelNarrow ? 0 : width >= 1250 ? 360 : 340);
        // Widening out of drawer mode resets the open flag, so narrowing again starts with the
        // drawer closed.
        if (!_stylePanelNarrow) _styleDrawerOpen = false;
        Grid.SetColumn(ActionPanel, _stylePanelNarrow ? 0 : 2);
        Grid.SetColumnSpan(ActionPanel, _stylePanelNarrow ? 3 : 1);
        ActionPanel.HorizontalAlignment = _stylePanelNarrow ? HorizontalAlignment.Right : HorizontalAlignment.Stretch;
        ActionPanel.Width = _stylePanelNarrow ? Math.Min(360, Math.Max(260, width - 16)) : double.NaN;
        ActionPanel.Visibility = !_stylePanelNarrow || _styleDrawerOpen ? Visibility.Visible : Visibility.Collapsed;
        StyleDrawerBackdrop.Visibility = _stylePanelNarrow && _styleDrawerOpen ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// The flag is set before the layout runs, so the panel is visible before it is scrolled and
    /// focused.
    /// </summary>
    void OpenStyleDrawerClick(object sender, RoutedEventArgs e)
    {
        _styleDrawerOpen = true;
        ApplyStylePanelLayout(DetailPanel.ActualWidth);
        ShowStylingSettingsClick(sender, e);
    }

    void ShowStylingSettingsClick(object sender, RoutedEventArgs e)
    {
        // Jumps to the top without animation, then focuses the colour choice when shown, or the
        // gender choice otherwise.
        StylePanelScroll.ChangeView(null, 0, null, true);
        (ProductColorChoice.Visibility == Visibility.Visible ? ProductColorChoice : StylingGender).Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// Focus returns to the button that opens the drawer.
    /// </summary>
    void CloseStyleDrawerClick(object sender, RoutedEventArgs e)
    {
        _styleDrawerOpen = false;
        ApplyStylePanelLayout(DetailPanel.ActualWidth);
        StyleDrawerButton.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// Read from the environment on every access; the value is null when the variable is unset.
    /// </summary>
    static string? StylingPreferenceEndpoint => Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL");
}
