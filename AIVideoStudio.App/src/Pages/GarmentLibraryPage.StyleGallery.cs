/*
 * Rebuilds the garment page's style gallery by collapsing the flat list of board cards into one
 * gallery card per style group. Each card in `_cards` is matched to its key, asset, parent record
 * and pending request to get a style id, a slot and a completed flag. `GarmentStyleGallery.Group`
 * then buckets those items, and `_styleGallery` and `_styleGalleryOrder` keep one
 * `StyleGalleryCard` per group, keyed by garment and group id, across calls. Thumbnails are cached
 * per board and version, so only changed boards are rebuilt. `_cards` finally holds just the
 * gallery frames, in the stored order.
 */
using System.Collections.Concurrent;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Runtime.InteropServices;
using Windows.Graphics;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using BitmapDecoder = Windows.Graphics.Imaging.BitmapDecoder;
using BitmapEncoder = Windows.Graphics.Imaging.BitmapEncoder;
using BitmapPixelFormat = Windows.Graphics.Imaging.BitmapPixelFormat;
using BitmapTransform = Windows.Graphics.Imaging.BitmapTransform;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using WinRT.Interop;
using XamlTextAlignment = Microsoft.UI.Xaml.TextAlignment;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    void GroupStyleGallery(IReadOnlyList<JsonElement> assets, PendingRequest[] tasks)
    {
        // Snapshot of the current cards, taken before `_cards` is replaced at the end of the
        // method.
        var cards = _cards.ToArray();
        var boards = new Dictionary<string, FrameworkElement>();
        var items = new List<GarmentStyleGallery.Item>();
        foreach (var card in cards)
        {
            // Every card must be a value in `_galleryCardsByKey`; `First` throws when a card has
            // no key there.
            var pair = _galleryCardsByKey.First(x => x.Value == card);
            var task = tasks.FirstOrDefault(x => x.Key == pair.Key);
            var asset = assets.FirstOrDefault(x => Id(x) == pair.Key);
            // The parent record is looked up only when an asset with this key exists; otherwise
            // `record` stays default, with `ValueKind` Undefined.
            var record = asset.ValueKind == JsonValueKind.Object
                ? _records.FirstOrDefault(x => Id(x) == Text(asset, "parent_id"))
                : default;
            // The record payload's `style_id` wins, and the pending request's style is the
            // fallback; a null result becomes "" when the item is built below.
            var styleId = record.ValueKind == JsonValueKind.Object
                ? Text(Payload(record), "style_id")
                : task?.Style ?? "";
            // A board with no pending request counts as completed; the card's `Tag` is used for
            // slot ordering when present, otherwise the key.
            var slot = BoardOrder.Slot(card.Tag?.ToString() ?? pair.Key, task == null);
            items.Add(new GarmentStyleGallery.Item(pair.Key, styleId ?? "", slot, task == null));
            // Keeps each key's original card so it can be restyled and mapped into the group's
            // `Boards` later.
            boards[pair.Key] = card;
        }
        var groups = GarmentStyleGallery.Group(items);
        // 分析可能晚于分组生成返回；搭配键已写在记录里，按当前分析结果重新归组，避免同一风格继续平铺。
        var keys = new HashSet<string>(groups.Select(g => $"{_garment}:{g.Id}"));
        // Drops gallery cards whose group vanished after regrouping, detaching their main content
        // so that element can be reparented elsewhere.
        foreach (var old in _styleGallery.Keys.Where(k => !keys.Contains(k)).ToArray())
        {
            _styleGallery[old].Main.Content = null; _styleGallery.Remove(old); _styleGalleryOrder.Remove(old);
        }
        // New group keys are prepended, so fresh groups appear first while existing ones keep
        // their relative order. Example: order [A, B] and new groups [C, A] leaves [C, A].
        var added = groups.Select(g => $"{_garment}:{g.Id}").Where(k => !_styleGalleryOrder.Contains(k)).ToArray();
        _styleGalleryOrder.InsertRange(0, added);
        foreach (var groupItem in groups)
        {
            var key = $"{_garment}:{groupItem.Id}";
            // A gallery card's controls are built once per key and reused on later regroupings;
            // only items, thumbnails and selection are refreshed.
            if (!_styleGallery.TryGetValue(key, out var state))
            {
                state = new StyleGalleryCard();
                var action = new StackPanel { Spacing = 8, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                state.AddBody = action;
                action.Children.Add(new SymbolIcon(Symbol.Add) { Width = 24, Height = 24 });
                action.Children.Add(new TextBlock { Text = "新搭配", FontSize = 11 });
                state.Add = new Button
                { Content = action, Height = 106,
                    HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Center, CornerRadius = new CornerRadius(6),
                    BorderThickness = new Thickness(1), BorderBrush = (Brush)Application.Current.Resources["StrokeAccentBrush"] };
                AutomationProperties.SetName(state.Add, "按当前风格进行新搭配，确认后客户端生成一张搭配图50分");
                ToolTipService.SetToolTip(state.Add, "按当前风格直接生成一张全身搭配图；确认后50分，可切页，完成后自动出现在右侧");
                // Copy used by the handlers, which read the card's `Selected` at click time rather
                // than at build time.
                var additionState = state;
                state.Add.Click += async (_, _) => await AddStyleGalleryBoardAsync(additionState);
                state.GroupGenerate = new Button { Content = "应用到商品分组", MinHeight = 40,
                    Style = (Style)Resources["GarmentLookAction"], HorizontalAlignment = HorizontalAlignment.Left };
                AutomationProperties.SetName(state.GroupGenerate, "将当前搭配风格应用到商品分组，提交前确认商品和费用");
                ToolTipService.SetToolTip(state.GroupGenerate,
                    "将当前大图的风格用于一个商品分组，始终跳过当前商品；每张50分");
                state.GroupGenerate.Click += async (_, _) =>
                    await GenerateGroupStyleAsync(additionState.Selected);
                state.GroupProgress = new Button { Content = "分组生成记录", MinHeight = 40, FontSize = 12, Padding = new Thickness(8, 4, 8, 4), Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent), BorderThickness = new Thickness(0), HorizontalAlignment = HorizontalAlignment.Right };
                state.GroupProgress.Click += async (_, _) => await ShowGroupStyleBatchesAsync();
                // Two-column layout: the main image and actions fill the first column, and the
                // 78-pixel second column holds the scrolling thumbnail rail.
                var actions = new Microsoft.UI.Xaml.Controls.Grid { ColumnSpacing = 10, VerticalAlignment = VerticalAlignment.Top };
                actions.ColumnDefinitions.Add(new Microsoft.UI.Xaml.Controls.ColumnDefinition());
                actions.ColumnDefinitions.Add(new Microsoft.UI.Xaml.Controls.ColumnDefinition { Width = new GridLength(78) });
                var scroll = new ScrollViewer { Content = state.Rail, VerticalAlignment = VerticalAlignment.Top,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                    MaxHeight = 520 };
                Microsoft.UI.Xaml.Controls.Grid.SetColumn(scroll, 1);
                actions.Children.Add(scroll);
                state.Materials = new Button { Content = "查看搭配素材", MinHeight = 40, FontSize = 12, Padding = new Thickness(8, 4, 8, 4), Style = (Style)Resources["GarmentSecondaryButton"] };
                state.Materials.Click += async (_, _) =>
                {
                    // Opening materials needs a selected board; with none selected the click does
                    // nothing.
                    var selectedId = additionState.Selected;
                    if (selectedId != null)
                        await OpenMaterialsAsync(selectedId);
                };
                var mainActions = new Microsoft.UI.Xaml.Controls.Grid { ColumnSpacing = 8, RowSpacing = 8 };
                mainActions.ColumnDefinitions.Add(new Microsoft.UI.Xaml.Controls.ColumnDefinition());
                mainActions.ColumnDefinitions.Add(new Microsoft.UI.Xaml.Controls.ColumnDefinition { Width = GridLength.Auto });
                mainActions.ColumnDefinitions.Add(new Microsoft.UI.Xaml.Controls.ColumnDefinition { Width = GridLength.Auto });
                mainActions.Children.Add(state.GroupGenerate);
                Microsoft.UI.Xaml.Controls.Grid.SetColumn(state.Materials, 1);
                mainActions.Children.Add(state.Materials);
                Microsoft.UI.Xaml.Controls.Grid.SetColumn(state.GroupProgress, 2);
                mainActions.Children.Add(state.GroupProgress);
                var mainActionPanel = new StackPanel { Spacing = 8 };
                mainActionPanel.Children.Add(new Border { Height = 1, Background = (Brush)Application.Current.Resources["StrokeAccentBrush"], Opacity = .3 });
                mainActionPanel.Children.Add(mainActions);
                mainActionPanel.Children.Add(new TextBlock { Text = "当前商品自动跳过；提交前确认商品数量和费用", FontSize = 12,
                    TextWrapping = TextWrapping.Wrap, Style = (Style)Application.Current.Resources["CaptionStyle"] });
                var content = new StackPanel { Spacing = 12, VerticalAlignment = VerticalAlignment.Top };
                content.Children.Add(state.Main);
                content.Children.Add(mainActionPanel);
                actions.Children.Add(content);
                mainActions.RowDefinitions.Add(new Microsoft.UI.Xaml.Controls.RowDefinition { Height = GridLength.Auto });
                mainActions.RowDefinitions.Add(new Microsoft.UI.Xaml.Controls.RowDefinition { Height = GridLength.Auto });
                // Below 430 pixels wide, the records button moves to a second row spanning all
                // three columns; otherwise it sits in column 2 of the first row.
                mainActions.SizeChanged += (_, e) =>
                {
                    var narrow = e.NewSize.Width < 430;
                    Microsoft.UI.Xaml.Controls.Grid.SetColumnSpan(state.GroupGenerate, 1);
                    Microsoft.UI.Xaml.Controls.Grid.SetRow(state.Materials, 0);
                    Microsoft.UI.Xaml.Controls.Grid.SetColumn(state.Materials, 1);
                    Microsoft.UI.Xaml.Controls.Grid.SetColumnSpan(state.Materials, 1);
                    Microsoft.UI.Xaml.Controls.Grid.SetRow(state.GroupProgress, narrow ? 1 : 0);
                    Microsoft.UI.Xaml.Controls.Grid.SetColumn(state.GroupProgress, narrow ? 0 : 2);
                    Microsoft.UI.Xaml.Controls.Grid.SetColumnSpan(state.GroupProgress, narrow ? 3 : 1);
                };
                // Caps the rail at the main image's height, but never above 520, so thumbnails
                // don't make the card taller than the image.
                state.Main.SizeChanged += (_, e) =>
                {
                    if (e.NewSize.Height > 0)
                        scroll.MaxHeight = Math.Min(520, e.NewSize.Height);
                };
                state.Frame = new Border { Child = actions, Style = (Style)Application.Current.Resources["CardBorderStyle"], Padding = new Thickness(12), VerticalAlignment = VerticalAlignment.Top };
                // Registered with handledEventsToo, so clicks that child buttons already handled
                // still mark this card as active.
                state.Frame.AddHandler(UIElement.PointerPressedEvent,
                    new PointerEventHandler((_, _) => _activeStyleGalleryCard = state), true);
                _styleGallery[key] = state;
            }
            state.Items = groupItem.Items;
            // Maps each grouped board id to its original card; ids come from `items`, so every
            // lookup in `boards` finds a value.
            state.Boards = groupItem.Items.ToDictionary(x => x.Id, x => boards[x.Id]);
            foreach (var item in groupItem.Items)
            {
                // Board cards that are `Border`s lose their card chrome, because they now sit
                // inside the gallery frame.
                if (boards[item.Id] is Border boardFrame)
                {
                    boardFrame.Style = null;
                    boardFrame.Padding = new Thickness(0);
                    boardFrame.Background = null;
                    boardFrame.BorderThickness = new Thickness(0);
                }
                var version = _galleryCardVersions.GetValueOrDefault(item.Id, "");
                // A thumbnail is reused only when its stored version matches
                // `_galleryCardVersions`; a missing version counts as "".
                if (state.Thumbnails.TryGetValue(item.Id, out var existing) && existing.Item2 == version)
                    continue;
                var task = tasks.FirstOrDefault(x => x.Key == item.Id);
                var stack = new StackPanel { Spacing = 3 };
                if (item.Completed)
                {
                    // Completed boards get an image that `FillGalleryImageAsync` fills through
                    // `AttachViewportImage`; the garment is captured now so a later garment switch
                    // uses the original one.
                    var thumb = new Image { Source = _images.GetValueOrDefault(item.Id), Height = 84, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
                    var garment = _garment;
                    AttachViewportImage(thumb, () => FillGalleryImageAsync(thumb, item.Id, garment, true));
                    stack.Children.Add(thumb); }
                else
                {
                    var placeholder = new StackPanel { Spacing = 7, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                    // Failed or paused tasks show a warning icon, and any other unfinished state
                    // shows a spinning ring. The label checks states in order: failed, paused,
                    // succeeded (refreshing), image received (saving), else generating.
                    if (task?.State == "FAILED" || task is not null && IsTaskPaused(task)) placeholder.Children.Add(new SymbolIcon(Symbol.Important));
                    else placeholder.Children.Add(new ProgressRing { IsActive = true, Width = 20, Height = 20 });
                    placeholder.Children.Add(new TextBlock { Text = task?.State == "FAILED" ? "生成失败" :
                        task is not null && IsTaskPaused(task) ? "续查已暂停" : task?.State == "SUCCEEDED" ? "刷新中" : task?.State == "IMAGE_RECEIVED" ? "保存中" : "生成中", FontSize = 11 });
                    stack.Children.Add(new Border { Height = 84, Child = placeholder });
                }
                // This number is provisional, because the renumbering loop below rewrites it for
                // every item.
                stack.Children.Add(new TextBlock { Text = $"搭配 {groupItem.Items.IndexOf(item) + 1}", FontSize = 11, HorizontalAlignment = HorizontalAlignment.Center });
                var border = new Border { BorderThickness = new Thickness(2), CornerRadius = new CornerRadius(6), BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent), Padding = new Thickness(1), Child = stack };
                var select = new Button { Content = border, Padding = new Thickness(1), HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch, BorderThickness = new Thickness(0), CornerRadius = new CornerRadius(6) };
                AutomationProperties.SetName(select, $"选择搭配 {groupItem.Items.IndexOf(item) + 1}{(item.Completed ? "" : $"，{TaskStatus(task)}")}");
                ToolTipService.SetToolTip(select, item.Completed ? "点击切换大图，抽取搭配和视频使用当前大图；选中后按 Delete 可删除" : "点击查看这张搭配的生成进度");
                var current = state;
                select.Click += (_, _) =>
                {
                    _activeStyleGalleryCard = current;
                    SelectStyleGalleryBoard(current, item);
                };
                select.GotFocus += (_, _) => _activeStyleGalleryCard = current;
                // Delete moves the board to trash only for completed boards and only outside demo
                // mode; the event is marked handled before the await.
                select.KeyDown += async (_, e) =>
                {
                    if (e.Key != Windows.System.VirtualKey.Delete || !item.Completed || _demo)
                        return;
                    e.Handled = true;
                    await ChangeBoardTrashAsync(item.Id, "delete");
                };
                state.Thumbnails[item.Id] = (select, version);
            }
            var retained = groupItem.Items.Select(x => x.Id).ToHashSet();
            // Removes cached thumbnails for boards that have left this group.
            foreach (var stale in state.Thumbnails.Keys.Where(x => !retained.Contains(x)).ToArray()) state.Thumbnails.Remove(stale);
            // Relabels reused thumbnails too, since removals shift positions. Example: if the
            // first board leaves, the old "搭配 2" becomes "搭配 1".
            for (var i = 0; i < groupItem.Items.Count; i++)
            if (state.Thumbnails[groupItem.Items[i].Id].Item1.Content is Border { Child: StackPanel stack })
            { if (stack.Children.LastOrDefault() is TextBlock label) label.Text = $"搭配 {i + 1}"; }
            // The rail should hold the thumbnails in group order with the add button always last.
            var desired = groupItem.Items.Select(x => state.Thumbnails[x.Id].Item1).Concat(new[] { state.Add }).ToArray();
            foreach (var stale in state.Rail.Children.Cast<UIElement>().Where(x => !desired.Contains(x)).ToArray()) state.Rail.Children.Remove(stale);
            // Each element is moved into place only when position i holds something else, so
            // unchanged rails are left untouched. Removing it first avoids inserting an element
            // that is already a child.
            for (var i = 0; i < desired.Length; i++)
            {
                if (i >= state.Rail.Children.Count || state.Rail.Children[i] != desired[i])
                {
                    state.Rail.Children.Remove(desired[i]); state.Rail.Children.Insert(i, desired[i]);
                }
            }
            var preferred = _preferredGallerySelection;
            // Selection is resolved from the current selection, the card's slot and any pending
            // preferred board id.
            var selected = GarmentStyleGallery.Select(groupItem.Items, state.Selected, state.Slot, preferred);
            // A preferred selection is consumed only by the group that contains it, so other
            // groups don't clear it.
            if (preferred is not null && groupItem.Items.Any(x => x.Id == preferred))
                _preferredGallerySelection = null;
            SelectStyleGalleryBoard(state, selected);
        }
        // When the active card was removed or never set, the first card with a selected board
        // becomes active; with none, it becomes null.
        if (_activeStyleGalleryCard is null || !_styleGallery.Values.Contains(_activeStyleGalleryCard))
            _activeStyleGalleryCard = _styleGallery.Values.FirstOrDefault(x => x.Selected is not null);
        // `_cards` is replaced with one frame per group in `_styleGalleryOrder` order, instead of
        // the individual board cards.
        _cards.Clear(); _cards.AddRange(_styleGalleryOrder.Select(k => _styleGallery[k].Frame));
    }
}
