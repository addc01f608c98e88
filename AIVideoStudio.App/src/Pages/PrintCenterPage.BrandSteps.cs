using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using System.Net.Http;
using System.Text.Json;
using Windows.Foundation;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage
{
    // The brand dialog's save, load and delete steps (its closure class BrandManager, .BrandManager.cs).
    sealed partial class BrandManager
    {
    // A second copy of the brand save that AddBrand (PrintCenterPage.BrandDialog.cs) hooks, which sends the fields the print service takes.
#if false
    async void EditBrand()
    {
        if (logoId.Length == 0) { SetStatus("请先上传品牌 Logo。", InfoBarSeverity.Warning); return; }
        try
        {
            var body = new
            {
                name = name.Text.Trim(),
                logoUrl = logoId,
                promptText = brandText.Text.Trim(),
                promptSource = new[] { "follow", "warp", "handmade", "deconstruct" }[Math.Max(0, style.SelectedIndex)],
                strengthLevel = new[] { "light", "medium", "deep" }[Math.Max(0, strength.SelectedIndex)],
                styleConfig = new { },
                isDefault = isDefault.IsChecked == true
            };
            // A non-empty editingId means an update via PUT; otherwise a new brand is created via
            // POST.
            if (editingId.Length > 0)
                await page.Api("brands/" + Uri.EscapeDataString(editingId), body, HttpMethod.Put);
            else
                await page.Api("brands", body);
            // The form is reset only after the request succeeds, so a failure keeps the user's
            // input.
            ResetEditor();
            await LoadAsync();
            SetStatus("品牌已保存。", InfoBarSeverity.Success);
        }
        catch (Exception ex) { SetStatus(ex.Message, InfoBarSeverity.Error); }
    }
#endif
    internal async Task LoadAsync()
    {
        try
        {
            var result = await page.Api("brands");
            items = A(result, "items").ToList();
            Render();
            if (items.Count == 0) SetStatus("还没有品牌。先添加一个，AI 工作台才能选择品牌。", InfoBarSeverity.Informational);
        }
        catch (Exception ex) { SetStatus(ex.Message, InfoBarSeverity.Error); }
    }
    // Second copies of the brand list's 编辑 and 删除 handlers that Render (PrintCenterPage.BrandManager.cs) builds.
#if false
    Task EditBrandItem(JsonElement brand)
    {
        Edit(brand);
        return Task.CompletedTask;
    }
    Task ConfirmDeleteBrand(string id)
    {
        // Setting deleteId re-renders the list so that brand shows its confirm state; the actual
        // delete happens in DeleteBrand.
        deleteId = id;
        Render();
        return Task.CompletedTask;
    }
#endif
    async Task DeleteBrand(string id)
    {
        await page.Api("brands/" + Uri.EscapeDataString(id), null, HttpMethod.Delete);
        // Exceptions are not caught here, so callers must handle failed deletes.
        deleteId = "";
        await LoadAsync();
        SetStatus("品牌已删除。", InfoBarSeverity.Success);
    }
    }
    void ShowBlank()
    {
        details.Children.Clear();
        var blank = P(_blank);
        // P(_blank) is taken before this check, so P has to cope with a non-object value.
        if (_blank.ValueKind != JsonValueKind.Object)
        {
            details.Children.Add(Label("先导入一件胚衫，保存底图和印花区域标定。", 14));
            return;
        }
        details.Children.Add(Label(S(blank, "name"), 20));
        details.Children.Add(Quiet(S(blank, "code") + "   ·   " +
            (S(_blank, "status") == "active" ? "可开发" : "已归档"), 12));
        details.Children.Add(SurfaceCard(Photo(FirstFile(_blank), 250), 8));
        var colors = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        foreach (var v in A(blank, "variants").Take(4))
            colors.Children.Add(Thumb(S(PrintJsonExtensions.TryField(v, "front"), "file_id"), S(v, "color"), 42));
        details.Children.Add(colors);
        foreach (var label in new[] { "fabric", "weight", "sizes", "supplier" })
            details.Children.Add(Property(label == "fabric" ? "面料成分" : label == "weight" ? "面料克重" :
                label == "sizes" ? "尺码范围" : "供应商", S(blank, label).Length > 0 ? S(blank, label) : "未填写"));
        details.Children.Add(Property("可用颜色", string.Join("、", A(blank, "variants").Select(v => S(v, "color")))));
        var edit = Action("编辑资料 / 印花区域标定", () => EditBlank(_blank)); edit.IsEnabled = _canManage; details.Children.Add(edit);
        var archive = Action(S(_blank, "status") == "active" ? "归档胚衫" : "恢复胚衫", ArchiveBlank); archive.IsEnabled = _canManage; details.Children.Add(archive);
        var delete = Action("删除胚衫", DeleteBlank); delete.IsEnabled = _canManage;
        details.Children.Add(delete);
        details.Children.Add(Label("此处管理未印花胚衫，成品款式另存商品中心。", 14));
    }
    // A second copy of the blank list over page fields, with its filter and card handlers; Blanks (PrintCenterPage.cs) builds the list with its own.
#if false
    void RenderBlanks()
    {
        cards.Items.Clear();
        string text = search.Text.Trim();
        foreach (var item in _blanks.Where(d =>
            (archived.IsChecked == true || S(d, "status") == "active") &&
            (category.SelectedIndex == 0 || S(P(d), "target_scope") == new[] { "", "UPPER", "LOWER", "FULL_BODY", "SET" }[category.SelectedIndex]) &&
            (text.Length == 0 || P(d).GetRawText().Contains(text, StringComparison.OrdinalIgnoreCase))))
        {
            var brand = P(item);
            var card = SurfaceCard(Stack(
                Photo(FirstFile(item), 190),
                Label(S(brand, "name"), 15),
                Quiet(S(brand, "code") + " · " + S(brand, "fabric"), 12),
                Quiet(string.Join(" / ", A(brand, "variants").Select(v => S(v, "color"))), 12)), 10);
            card.Width = cardWidth; card.Margin = new Thickness(0, 0, 8, 12); card.Tag = item;
            // The selected card is matched by id and gets the accent border at double thickness.
            card.BorderBrush = S(item, "id") == S(_blank, "id") ? Accent : Line; card.BorderThickness = new Thickness(S(item, "id") == S(_blank, "id") ? 2 : 1);
            cards.Items.Add(card);
        }
        // An empty result shows a label in place of cards.
        if (cards.Items.Count == 0) cards.Items.Add(Label("暂无符合条件的胚衫。", 14));
    }
    void BlankClicked(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is not FrameworkElement { Tag: JsonElement blank }) return;
        // Choosing a blank discards the design, style, colors and faces picked for the previous
        // one, so none of them carry over.
        _blank = blank;
        _design = default;
        _style = default;
        _colors.Clear();
        _faces.Clear();
        _styleName = _styleCode = "";
        ShowBlank();
        // Re-rendering moves the highlighted border to the newly chosen card.
        RenderBlanks();
    }
    void SearchChanged(object sender, TextChangedEventArgs e) => RenderBlanks();
    void ArchivedChecked(object sender, RoutedEventArgs e) => RenderBlanks();
    void ArchivedUnchecked(object sender, RoutedEventArgs e) => RenderBlanks();
    void CategoryChanged(object sender, SelectionChangedEventArgs e) => RenderBlanks();
    void CardsSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Three cards per row with a 150 floor; for example a 508-wide list gives (508 - 28) / 3 -
        // 14 = 146, which is raised to 150.
        double width = Math.Max(150, (cards.ActualWidth - 28) / 3 - 14);
        // Changes of 3 or less are ignored so small resizes do not rebuild every card.
        if (Math.Abs(width - cardWidth) > 3)
        {
            cardWidth = width;
            RenderBlanks();
        }
    }
#endif
    sealed class ResponsiveColumns
    {
        internal PrintCenterPage page = null!;
        internal Grid grid = null!;
        internal (FrameworkElement Element, double Weight)[] items = [];
        internal void Layout()
        {
            // Below 1000 wide, items stack into one star column with an auto-height row each;
            // otherwise they take one row with columns sized by Weight.
            bool narrow = page.ActualWidth < 1000;
            grid.RowDefinitions.Clear();
            for (int i = 0; i < items.Length; i++)
            {
                Grid.SetColumn(items[i].Element, narrow ? 0 : i);
                Grid.SetRow(items[i].Element, narrow ? i : 0);
                if (narrow) grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            grid.ColumnDefinitions.Clear();
            if (narrow)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                return;
            }
            foreach (var item in items)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(item.Weight, GridUnitType.Star) });
        }
        internal void Loaded(object sender, RoutedEventArgs e) => Layout();
        internal void SizeChanged(object sender, SizeChangedEventArgs e)
        {
            bool narrow = page.ActualWidth < 1000;
            // Comparison binds before !=, so this reads (Count == 1) != narrow: relayout only when
            // the current column count disagrees with the width mode, not on every resize.
            if (grid.ColumnDefinitions.Count == 1 != narrow) Layout();
        }
    }
}
sealed class PrintEditorDialog {
    internal Slider brush = null!;                internal Canvas? mask;
    internal List<(List<Point> Pts,double S,Canvas L)> strokes=new();
    List<Point>? current; Canvas? currentMarks;
    void Mask(Point p) {
        var d=new Ellipse{Width=brush.Value,Height=brush.Value,Fill=new SolidColorBrush(Windows.UI.Color.FromArgb(140,255,50,70))};
        Canvas.SetLeft(d,p.X-brush.Value/2); Canvas.SetTop(d,p.Y-brush.Value/2);currentMarks?.Children.Add(d);
    } internal void Start(object o,PointerRoutedEventArgs a){current=new();currentMarks=new Canvas{IsHitTestVisible=false};mask!.Children.Add(currentMarks);strokes.Add((current,brush.Value,currentMarks));
        // Capturing the pointer keeps Move events arriving even when the pointer leaves the mask.
        var p=a.GetCurrentPoint(mask!).Position;current.Add(p);Mask(p);mask!.CapturePointer(a.Pointer);a.Handled=true;} internal void Move(object o,PointerRoutedEventArgs a){
            // A segment from the last point fills gaps between samples, using the width recorded
            // when the stroke began.
            if(current==null)return;var p=a.GetCurrentPoint(mask!).Position;var l=new Line{X1=current[^1].X,Y1=current[^1].Y,X2=p.X,Y2=p.Y,Stroke=new SolidColorBrush(Windows.UI.Color.FromArgb(140,255,50,70)),StrokeThickness=strokes[^1].S};
            currentMarks?.Children.Add(l);current.Add(p);Mask(p);a.Handled=true;} internal void Stop(object o,PointerRoutedEventArgs a){current=null;mask?.ReleasePointerCapture(a.Pointer);}
    internal void Cancel(object o,PointerRoutedEventArgs a){current=null;}
    /// <summary>
    /// Undo removes only the most recent stroke and its canvas; it does nothing when there are no
    /// strokes.
    /// </summary>
    internal void Clear(object o,RoutedEventArgs a){strokes.Clear();mask?.Children.Clear();} internal void Undo(object o,RoutedEventArgs a){if(strokes.Count==0)return;mask?.Children.Remove(strokes[^1].L);strokes.RemoveAt(strokes.Count-1);}
}
