/*
 * Builds a WinUI picker that reads garment groups, styles and products through the cloud client
 * and keeps a multi-selection that survives filter changes. InitializeAsync fills the group list,
 * then LoadAsync fetches styles (on a group change) and the product rows, and Render rebuilds the
 * list from those rows filtered by the search text. Selections are kept in a dictionary keyed by
 * garment_id, so changing group, style or search does not drop them. A lifetime token ends all
 * requests on Dispose, and a per-load token lets a newer load supersede an older one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Controls;

/// <summary>Multi-group/style remote catalog picker.</summary>
public sealed class CatalogProductSelector : IDisposable
{
    private readonly CloudGarmentClient _client;
    private readonly ComboBox _style;
    private readonly TextBox _search;
    private readonly ListView _products;
    private readonly TextBlock _status;
    /// <summary>
    /// Keyed by garment_id; rows stay here even after a reload removes them from _loaded.
    /// </summary>
    private readonly Dictionary<string, JsonElement> _selected = new();
    /// <summary>
    /// Replaced on each load and emptied while one runs, so rows from the previous filter are not
    /// shown.
    /// </summary>
    private List<JsonElement> _loaded = new();
    private readonly CancellationTokenSource _lifetime;
    /// <summary>
    /// Allows at most three thumbnail downloads at once.
    /// </summary>
    private readonly SemaphoreSlim _previewGate = new(3, 3);
    /// <summary>
    /// Token source of the newest load; a finishing load compares its own source against this to
    /// learn whether it was superseded.
    /// </summary>
    private CancellationTokenSource? _request;
    /// <summary>
    /// _changing stops the SelectionChanged handlers while code refills the combo boxes; _busy is
    /// true while a load runs.
    /// </summary>
    private bool _changing, _busy;

    public Grid View { get; }
    public ComboBox Group { get; }
    public event Action? Changed;
    public bool Ready => !_busy;
    /// <summary>
    /// Returns a copy, so later selection edits do not show through it.
    /// </summary>
    public IReadOnlyList<JsonElement> Selected => _selected.Values.ToArray();

    /// <summary>
    /// A missing property yields "". A JSON true yields "True", a string "true" yields "true", and
    /// a number yields its digits.
    /// </summary>
    private static string Text(JsonElement row, string name) => row.TryGetProperty(name, out var v) ? v.ToString() : "";
    /// <summary>
    /// Yields "" for the "all" entries, whose Tag is "", and when nothing is selected.
    /// </summary>
    private static string Key(ComboBox box) => (box.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";

    public CatalogProductSelector(CloudGarmentClient client, CancellationToken ct)
    {
        _client = client;
        _lifetime = CancellationTokenSource.CreateLinkedTokenSource(ct);
        View = new Grid { RowSpacing = 10 };
        // Rows are filters, actions, the product list (star height, takes the remaining space) and
        // status.
        for (int i = 0; i < 4; i++) View.RowDefinitions.Add(new() { Height = i == 2 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
        Group = new ComboBox { Header = "商品分组", MinWidth = 180 };
        _style = new ComboBox { Header = "风格筛选", MinWidth = 180 };
        _search = new TextBox { PlaceholderText = "搜索款式名称" };
        _products = new ListView { SelectionMode = ListViewSelectionMode.None, HorizontalContentAlignment = HorizontalAlignment.Stretch };
        _status = new TextBlock { TextWrapping = TextWrapping.Wrap };
        var filters = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        filters.Children.Add(Group); filters.Children.Add(_style);
        View.Children.Add(filters);
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var all = new Button { Content = "全选筛选结果" };
        var clear = new Button { Content = "清空已选" };
        var reload = new Button { Content = "重新读取" };
        actions.Children.Add(_search); actions.Children.Add(all); actions.Children.Add(clear); actions.Children.Add(reload);
        _search.MinWidth = 180;
        Grid.SetRow(actions, 1); View.Children.Add(actions);
        Grid.SetRow(_products, 2); View.Children.Add(_products);
        Grid.SetRow(_status, 3); View.Children.Add(_status);
        // A group change also reloads the style list; a style change keeps it.
        Group.SelectionChanged += async (_, _) => { if (!_changing) await LoadAsync(true); };
        _style.SelectionChanged += async (_, _) => { if (!_changing) await LoadAsync(false); };
        _search.TextChanged += (_, _) => Render();
        // Adds only rows passing the current search. It is ignored while loading, when _loaded is
        // empty.
        all.Click += (_, _) => { if (_busy) return; foreach (var p in Visible()) _selected[Text(p, "garment_id")] = p; Render(); };
        // Also removes selected items that are not currently visible.
        clear.Click += (_, _) => { _selected.Clear(); Render(); };
        reload.Click += async (_, _) => await LoadAsync(true);
    }

    /// <summary>
    /// Call once after construction. A group whose group_id is not found falls back to the "all
    /// groups" entry at index 0.
    /// </summary>
    public async Task InitializeAsync(string group)
    {
        // Prevents filling and selecting group items from starting a load; the one explicit load
        // follows.
        _changing = true;
        try
        {
            var groups = await _client.ListPagesAsync("garment-groups", 100, null, _lifetime.Token);
            Group.Items.Add(new ComboBoxItem { Content = "全部分组", Tag = "" });
            foreach (var g in groups) Group.Items.Add(new ComboBoxItem { Content = Text(g, "name"), Tag = Text(g, "group_id") });
            Group.SelectedItem = Group.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Tag?.ToString() == group) ?? Group.Items[0];
        }
        finally { _changing = false; }
        await LoadAsync(true);
    }

    private async Task LoadAsync(bool refreshStyles)
    {
        // Cancels the previous load so its late results are discarded.
        _request?.Cancel();
        using var request = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        // Render with an empty _loaded clears the list while reading.
        _request = request; _busy = true; _loaded = new(); Render();
        _status.Text = "正在读取款式…"; Changed?.Invoke();
        try
        {
            var group = Key(Group);
            if (refreshStyles)
            {
                var styles = await _client.GetOutfitCatalogStylesAsync(group, request.Token);
                // A newer load may have cancelled this one while the call was pending.
                request.Token.ThrowIfCancellationRequested();
                _changing = true;
                try
                {
                    _style.Items.Clear(); _style.Items.Add(new ComboBoxItem { Content = "全部风格", Tag = "" });
                    foreach (var s in styles) _style.Items.Add(new ComboBoxItem { Content = Text(s, "name") + " · " + Text(s, "product_count") + "款", Tag = Text(s, "style_key") });
                    // Runs under _changing, so it starts no nested load, and the product query
                    // below uses all styles.
                    _style.SelectedIndex = 0;
                }
                finally { _changing = false; }
            }
            var style = Key(_style);
            // With a style, the outfit-catalog endpoint gets both parameters, even an empty
            // group_id. Without one, group "g1" gives "garments?group_id=g1" and no group gives
            // "garments".
            var url = style.Length > 0
                ? "garments/outfit-catalog/products?group_id=" + Uri.EscapeDataString(group) + "&style_key=" + Uri.EscapeDataString(style)
                : "garments" + (group.Length > 0 ? "?group_id=" + Uri.EscapeDataString(group) : "");
            var rows = await _client.ListPagesAsync(url, 100, null, request.Token);
            request.Token.ThrowIfCancellationRequested();
            // Drops archived rows in any of the three forms Text can return, and keeps the first
            // row per garment_id.
            _loaded = rows.Where(p => Text(p, "archived") is not ("true" or "True" or "1")).DistinctBy(p => Text(p, "garment_id")).ToList();
            _busy = false; Render();
        }
        catch (OperationCanceledException) when (request.IsCancellationRequested) { }
        catch (Exception ex)
        {
            // Only the current load reports an error; a superseded one stays silent, and its own
            // cancellation is swallowed above.
            if (request == _request) { _busy = false; _status.Text = "款式读取失败：" + ex.Message; Changed?.Invoke(); }
        }
        finally { if (request == _request) _request = null; }
    }

    /// <summary>
    /// Case-insensitive substring match on name; an empty or blank search matches every row.
    /// </summary>
    private IEnumerable<JsonElement> Visible() => _loaded.Where(p => Text(p, "name").Contains(_search.Text.Trim(), StringComparison.OrdinalIgnoreCase));

    private void Render()
    {
        // Rebuilt from scratch on each call, including every keystroke in the search box.
        _products.Items.Clear();
        var visible = Visible().ToArray();
        foreach (var product in visible)
        {
            var id = Text(product, "garment_id");
            var image = new Image { Width = 44, Height = 54, Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill };
            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
            row.Children.Add(image);
            row.Children.Add(new TextBlock { Text = Text(product, "name"), VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap });
            // Check state comes from _selected, so choices persist across reloads and searches.
            var selector = new CheckBox { Content = row, IsChecked = _selected.ContainsKey(id), HorizontalAlignment = HorizontalAlignment.Stretch };
            AutomationProperties.SetName(selector, "选择款式：" + Text(product, "name"));
            selector.Checked += (_, _) => { _selected[id] = product; UpdateCount(visible.Length); };
            selector.Unchecked += (_, _) => { _selected.Remove(id); UpdateCount(visible.Length); };
            var item = new ListViewItem { Content = selector, Tag = product };
            _products.Items.Add(item);
            // The thumbnail loads when the item is realized, waiting on the gate first. entered
            // makes sure the gate is released only if it was acquired. The IsLoaded check skips
            // the download if the image left the tree while waiting. Failures leave the image
            // empty.
            item.Loaded += async (_, _) =>
            {
                var entered = false;
                try
                {
                    await _previewGate.WaitAsync(_lifetime.Token);
                    entered = true;
                    if (!image.IsLoaded) return;
                    var bytes = await _client.DownloadThumbnailAsync(id, ct: _lifetime.Token);
                    _lifetime.Token.ThrowIfCancellationRequested();
                    using var ms = new MemoryStream(bytes); using var stream = ms.AsRandomAccessStream();
                    // Decodes at a width of 80 pixels.
                    var bitmap = new BitmapImage { DecodePixelWidth = 80 }; await bitmap.SetSourceAsync(stream); image.Source = bitmap;
                }
                catch { }
                finally { if (entered) _previewGate.Release(); }
            };
        }
        UpdateCount(visible.Length);
    }

    private void UpdateCount(int count) { _status.Text = $"筛选结果 {count} 款 · 已选 {_selected.Count} 款（切换筛选保留已选）"; Changed?.Invoke(); }
    /// <summary>
    /// Cancelling _lifetime also cancels every linked load token and any pending gate wait.
    /// </summary>
    public void Dispose() { _lifetime.Cancel(); _request?.Cancel(); _lifetime.Dispose(); }
}
