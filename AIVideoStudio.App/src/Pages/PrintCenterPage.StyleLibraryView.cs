/*
 * Builds the style library view: a toolbar with a search box, status filter chips and a new-style
 * button, a count line, and a grid of style cards drawn from _styles. Local functions share the
 * captured filter, search box, card width and host grid. RenderStyles redraws the chips with
 * per-status totals, and RenderCards filters the styles and rebuilds every card. A chip click runs
 * both functions, while typing or a large resize reruns only RenderCards. Development is handed to
 * the card open handlers; it loads the chosen style's payload into the page's editing fields and
 * then switches view.
 */
using System.Net.Http;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Text.Json;
using Windows.UI;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage : Page
{
    private UIElement StyleLibrary()
    {
        var search = Search("搜索名称或款号");
        // The lambdas below capture and reassign this value, so a chip click or the empty-state
        // action changes what the next RenderCards call shows.
        var filter = "all";
        var chips = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        var count = Quiet("");
        var cardWidth = 280d;
        // Holds the card grid width at the last resize-triggered render, so SizeChanged rebuilds
        // cards only after the width moves by more than 20 pixels.
        var lastCardsWidth = 0d;
        var cards = new GridView { SelectionMode = ListViewSelectionMode.None, IsItemClickEnabled = false, Padding = new Thickness(0, 0, 0, 14) };
        var host = new Grid();
        // Looks up the blank and design by id, which gives the default when no id matches. It then
        // rebuilds _colors by expanding each colors entry through BlankImportWorkflow.Colors.
        // Style-level width and offsets are set before faces are read, because each face falls
        // back to them.
        Task Development(JsonElement s)
        {
            _style = s;
            var payload = P(s);
            _blank = _blanks.FirstOrDefault(x => S(x, "id") == S(payload, "blank_id"));
            _design = _designs.FirstOrDefault(x => S(x, "id") == S(payload, "design_id"));
            _colors.Clear();
            foreach (var item in A(payload, "colors")) foreach (var color in BlankImportWorkflow.Colors(item.ToString())) _colors.Add(color);
            // Numbers are parsed with the invariant culture, so "12.5" reads the same in any
            // locale. A missing or unparseable value leaves the field as it was, so an earlier
            // style's _width can carry over.
            if (double.TryParse(S(payload, "width_cm"), System.Globalization.CultureInfo.InvariantCulture, out var width)) _width = width;
            if (double.TryParse(S(payload, "offset_cm"), System.Globalization.CultureInfo.InvariantCulture, out var offset)) _offset = offset;
            if (double.TryParse(S(payload, "center_offset_cm"), System.Globalization.CultureInfo.InvariantCulture, out var center)) _center = center;
            _side = S(payload, "side"); _process = S(payload, "process"); _styleName = S(payload, "name"); _styleCode = S(payload, "code");
            // Clearing first stops faces from a previously opened style from lingering; if faces
            // is not a JSON object the dictionary stays empty.
            _faces.Clear();
            var faces = payload.TryField("faces");
            // Face entries fall back to the style-level width and offsets when width_cm,
            // offset_cm or center_offset_cm lacks a parseable number.
            if (faces.ValueKind == JsonValueKind.Object) foreach (var face in faces.EnumerateObject())
                _faces[face.Name] = new(JsonSerializer.SerializeToElement(new { design_id = S(face.Value, "design_id"), design_snapshot = face.Value.TryField("design_snapshot") }), double.TryParse(S(face.Value, "width_cm"), System.Globalization.CultureInfo.InvariantCulture, out var faceWidth) ? faceWidth : _width, double.TryParse(S(face.Value, "offset_cm"), System.Globalization.CultureInfo.InvariantCulture, out var faceOffset) ? faceOffset : _offset, double.TryParse(S(face.Value, "center_offset_cm"), System.Globalization.CultureInfo.InvariantCulture, out var faceCenter) ? faceCenter : _center, S(face.Value, "process"));
            // Confirmed styles open in the export view and every other status opens in confirm.
            return Show(S(s, "status") == "confirmed" ? "export" : "confirm");
        }
        void RenderStyles()
        {
            chips.Children.Clear();
            // The all total counts every style that is not trashed, including any status other
            // than draft or confirmed.
            var active = _styles.Count(s => S(s, "status") != "trashed");
            var drafts = _styles.Count(s => S(s, "status") == "draft");
            var confirmed = _styles.Count(s => S(s, "status") == "confirmed");
            var trash = _styles.Count(s => S(s, "status") == "trashed");
            foreach (var item in new[] { ("all", "全部", active), ("draft", "草稿", drafts), ("confirmed", "已确认", confirmed), ("trashed", "回收站", trash) })
            {
                var (value, text, total) = item;
                var b = new Button
                {
                    Content = $"{text} {total}",
                    MinHeight = 32,
                    Padding = new Thickness(14, 4, 14, 4),
                    FontSize = 13,
                    CornerRadius = new CornerRadius(16),
                    BorderThickness = new Thickness(1)
                };
                // Only the chip whose value equals the current filter gets the accent styling.
                if (filter == value)
                {
                    b.Background = Ink(52, 46, 72);
                    b.Foreground = Accent;
                    b.BorderBrush = Accent;
                }
                else
                {
                    b.Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
                    b.Foreground = Muted;
                    b.BorderBrush = Line;
                }
                var selected = value;
                // Cards are rebuilt first, then the chips are redrawn so the highlight moves to
                // the new selection.
                b.Click += (_, _) => { filter = selected; RenderCards(); RenderStyles(); };
                chips.Children.Add(b);
            }
        }
        void RenderCards()
        {
            cards.Items.Clear();
            var q = search.Text.Trim();
            var filtered = _styles.Where(s => MatchesStyleFilter(s, filter, q)).ToArray();
            count.Text = $"共 {filtered.Length} 款";
            const double gutter = 14;
            // One column per matching style, capped at 4; an empty result still uses 1, so the
            // division below never divides by zero.
            var columns = Math.Min(4, Math.Max(1, filtered.Length));
            // Before the grid is measured (ActualWidth of 10 or less) the page width minus 100 is
            // used, with a floor of 600.
            var usableWidth = cards.ActualWidth > 10 ? cards.ActualWidth - 20 : Math.Max(600, ActualWidth - 100);
            // Example: a usable width of 1180 with 4 columns gives (1180 - 42) / 4 = 284.5. A
            // single style at the same width computes 1180, which clamps to 366.
            cardWidth = Math.Clamp((usableWidth - gutter * (columns - 1)) / columns, 240, 366);
            foreach (var s in filtered)
            {
                var payload = P(s);
                var status = S(s, "status");
                var previews = A(payload, "previews");
                var front = previews.FirstOrDefault();
                var image = Photo(S(front, "file_id"), 154, 480);
                if (status == "trashed") image.Opacity = 0.55;
                var preview = new Grid();
                preview.Children.Add(new Border
                {
                    Child = image,
                    Background = Ink(246, 246, 248),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(8),
                    Height = 170
                });
                var badge = StatusBadge(status);
                badge.HorizontalAlignment = HorizontalAlignment.Left;
                badge.VerticalAlignment = VerticalAlignment.Top;
                badge.Margin = new Thickness(8);
                preview.Children.Add(badge);
                // Marking the tap handled keeps it from bubbling to parent elements.
                preview.Tapped += (_, pointer) => { pointer.Handled = true; OpenUnlessTrashed(s, status, Development); };
                var title = Label(S(payload, "name").Length > 0 ? S(payload, "name") : "未命名款式", 16);
                title.FontWeight = FontWeights.SemiBold;
                var meta = Quiet($"{(S(payload, "code").Length > 0 ? $"款号 {S(payload, "code")}" : "未填写款号")} · {A(payload, "colors").Length} 色", 12);
                var blank = S(payload.TryField("blank_snapshot"), "name");
                // Empty parts are dropped before joining, so a style with no blank name shows no
                // leading separator.
                var detail = string.Join(" · ", new[] { blank.Length > 0 ? $"胚衫 {blank}" : "", UpdatedText(s) }.Where(x => x.Length > 0));
                var main = new StackPanel { Spacing = 5, Children = { title, meta } };
                if (detail.Length > 0) main.Children.Add(Quiet(detail, 11));
                // A trashed style's button restores it; the others open it.
                var open = Action(status == "trashed" ? "恢复款式" : status == "confirmed" ? "打开并存档" : "打开款式", () => RestoreOrOpenStyleAsync(s, status, Development), true);
                open.MinHeight = 34; open.FontSize = 13; open.HorizontalAlignment = HorizontalAlignment.Stretch;
                FrameworkElement actions = open;
                if (status != "trashed")
                {
                    var trash = Action("移入回收站", () => TrashStyleAsync(s), false);
                    trash.MinHeight = 34; trash.FontSize = 13; trash.Padding = new Thickness(10, 4, 10, 4);
                    // The open button takes the stretching column and the trash button sizes to
                    // its content.
                    actions = Row((open, 1), (trash, -1));
                }
                var card = SurfaceCard(new StackPanel { Spacing = 9, Children = { preview, main, actions } }, 12);
                card.Width = cardWidth;
                card.Margin = new Thickness(0, 0, gutter, gutter);
                // The style element is kept on the card's Tag alongside the visual.
                card.Tag = s;
                cards.Items.Add(card);
            }
            // Every host child after the scroll viewer is removed, so repeated renders never stack
            // more than one empty-state card.
            cards.Visibility = filtered.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
            while (host.Children.Count > 1) host.Children.RemoveAt(host.Children.Count - 1);
            if (filtered.Length == 0)
            {
                // All returns true on an empty list, so a library with no styles at all gets the
                // same first-style prompt as one where everything is trashed.
                var allEmpty = _styles.All(s => S(s, "status") == "trashed");
                var empty = Label(filter == "trashed" ? "回收站是空的" : "没有符合筛选的款式", 20);
                empty.FontWeight = FontWeights.SemiBold;
                var detail = Quiet(allEmpty ? "还没有开发款式。先从胚衫库选择一款开始开发。" : "换个关键词或筛选条件试试；草稿和已确认款式都会保留在这里。", 12);
                // The action receives a setter for the captured filter plus the search box and
                // both render functions, so it can reset state and redraw.
                var action = Action(allEmpty ? "从胚衫库开始开发" : "清除筛选", () => EmptyLibraryAction(allEmpty, value => filter = value, search, RenderStyles, RenderCards), true);
                var content = SurfaceCard(Stack(empty, detail, action), 24);
                content.MaxWidth = 460; content.HorizontalAlignment = HorizontalAlignment.Center; content.VerticalAlignment = VerticalAlignment.Center;
                host.Children.Add(content);
            }
        }
        var toolbar = SurfaceCard(new Grid { ColumnSpacing = 12, ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1.6, GridUnitType.Star), MinWidth = 260 }, new ColumnDefinition{Width=new GridLength(1.05,GridUnitType.Star),MinWidth=190}, new ColumnDefinition { Width = GridLength.Auto } }, Children = { search, Field("筛选状态", chips, chipsLabel: true), Action("新建款式", () => Show("develop"), true) } }, 18);
        // Places the three toolbar children into columns 0 to 2 in order: search, chips field and
        // new-style button. The cast relies on the card's Child being the Grid passed in above.
        for (var c = 0; c < 3; c++) Grid.SetColumn((FrameworkElement)((Grid)toolbar.Child).Children[c], c);
        // Added before any render, so the scroll viewer is always host child 0 and survives the
        // empty-state cleanup.
        host.Children.Add(new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = cards });
        // The first render runs before the handlers are attached, so the view is filled once on
        // creation.
        RenderStyles(); RenderCards();
        search.TextChanged += (_, _) => RenderCards();
        // The 20-pixel threshold keeps small layout jitters from rebuilding every card.
        cards.SizeChanged += (_, _) => { if (Math.Abs(cards.ActualWidth - lastCardsWidth) > 20) { lastCardsWidth = cards.ActualWidth; RenderCards(); } };
        // The result stacks the toolbar, the count line and the card host.
        return Stack(toolbar, count, host);
    }
}
