/*
 * Loads a garment's basic attributes (category, fit, length, colors, features) through a cloud
 * client, shows them as a summary and turns each color into a selectable choice that carries its
 * source asset ids. It also renders the catalog pairing strip, where the current garment can be
 * paired with a companion of the other role, and checks whether director looks are supported.
 * Async loads capture the current garment, request or client before awaiting and check them again
 * afterwards, so late results for a different garment are dropped. The _productColorChanging and
 * _catalogChanging flags are raised around programmatic updates of their selectors.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Documents;
using System.Runtime.InteropServices;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Models;
using Windows.ApplicationModel.DataTransfer;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    /// <summary>
    /// Returns the attribute area to its unloaded state. The null check lets this run even when the
    /// color selector does not exist.
    /// </summary>
    private void ClearBasicAttributes()
    {
        _basicAttributes = default; _basicAttributeReport = null; _basicAttributesLoaded = false;
        BasicAttributesSummary.Text = "品类、颜色和版型尚未填写";
        BasicAttributesButton.IsEnabled = false;
        if (ProductColorChoice is not null) { ProductColorChoice.Items.Clear(); ProductColorChoice.Visibility = Visibility.Collapsed; }
    }
    /// <summary>
    /// Yields an Undefined element when the value is not an object or the key is missing, so
    /// lookups can be chained without checks, e.g. a lookup on default returns default.
    /// </summary>
    private static JsonElement AttributeObject(JsonElement value, string key) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(key, out var child) ? child : default;
    /// <summary>
    /// Any non-array child, including a missing key, becomes an empty sequence, so a garment
    /// without "colors" simply produces no color lines or choices.
    /// </summary>
    private static IEnumerable<JsonElement> AttributeArray(JsonElement value, string key)
    {
        var child = AttributeObject(value, key);
        return child.ValueKind == JsonValueKind.Array ? child.EnumerateArray().ToArray() : Array.Empty<JsonElement>();
    }
    private CloudGarmentClient AttributeClient()
    {
        // Outside demo mode the shared client is used. In demo mode a preview client is built only
        // when the URL is absolute, loopback and plain http and the token is not blank; otherwise
        // null is returned, which the caller treats as no client.
        if (!_demo) return _client!;
        var url = Environment.GetEnvironmentVariable("AIVIDEO_GARMENT_ATTRIBUTES_PREVIEW_URL");
        var token = Environment.GetEnvironmentVariable("AIVIDEO_GARMENT_ATTRIBUTES_PREVIEW_TOKEN");
        return Uri.TryCreate(url, UriKind.Absolute, out var endpoint) && endpoint.IsLoopback && endpoint.Scheme == Uri.UriSchemeHttp
            && !string.IsNullOrWhiteSpace(token) ? new CloudGarmentClient(Services.HttpClient, url!, token) : null!;
    }
    /// <summary>
    /// Captures the current product view request and read token before awaiting, so an answer that
    /// arrives after the user switched garment or view is discarded. State is reset first, so the
    /// edit button stays disabled until a load succeeds.
    /// </summary>
    private async Task LoadBasicAttributesAsync()
    {
        var request = _productViews.Current;
        var cancellationToken = ProductReadToken;
        _basicAttributes = default; _basicAttributeReport = null; _basicAttributesLoaded = false;
        BasicAttributesSummary.Text = "品类、颜色和版型尚未填写"; BasicAttributesButton.IsEnabled = false;
        // With no garment or no usable client the method stops here, leaving the reset placeholder
        // state.
        if (_garment is not { } garment || AttributeClient() is not { } client) return;
        try
        {
            var data = await client.GetAttributesAsync(garment, cancellationToken);
            CheckIdentity();
            // Staleness check after the await: a different garment or a superseded view request
            // means the data belongs elsewhere.
            if (_garment != garment || (request is not null && !_productViews.IsCurrent(request))) return;
            SetBasicAttributes(data);
            // Editing is offered only after a successful load and only for non-archived garments.
            _basicAttributesLoaded = true; BasicAttributesButton.IsEnabled = !_archived;
            await RenderSourceMaterialsAsync();
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception exception)
        {
            // Failures for a stale request are dropped silently. Otherwise the error is logged and
            // the button stays disabled, so a failed read cannot lead to an edit that overwrites
            // stored attributes.
            if (request is not null && !_productViews.IsCurrent(request)) return;
            Services.Logger.Write("基础属性读取未完成：" + exception.Message);
            BasicAttributesSummary.Text = "基础属性尚未加载，请刷新后再编辑，避免覆盖已有资料。";
        }
    }
    private void SetBasicAttributes(JsonElement data)
    {
        // Clone before the JsonDocument owned by GetAttributesAsync is disposed.
        _basicAttributes = AttributeObject(data, "attributes") is { ValueKind: not JsonValueKind.Undefined } attributes ? attributes.Clone() : default;
        var report = AttributeObject(data, "report");
        // The report is kept only when it is a JSON object; any other shape becomes null.
        _basicAttributeReport = report.ValueKind == JsonValueKind.Object ? report.Clone() : null;
        // Lines follow a fixed order: category, fit, length, colors, features. Example: attributes
        // with category "shirt" and colors named "red", "" and "blue" give two lines, a category
        // line and a colors line joining "red" and "blue"; the empty name is dropped.
        var lines = new List<string>();
        foreach (var (field, label) in new[] { ("category", "品类"), ("fit", "版型"), ("length", "衣长") })
        {
            var value = Text(_basicAttributes, field);
            if (!string.IsNullOrEmpty(value)) lines.Add($"{label}：{value}");
        }
        var colors = AttributeArray(_basicAttributes, "colors").Select(c => Text(c, "name"))
            .Where(s => s.Length > 0).ToArray();
        if (colors.Length > 0) lines.Add("颜色：" + string.Join("、", colors));
        var features = Text(_basicAttributes, "features");
        if (!string.IsNullOrEmpty(features)) lines.Add("特征：" + features);
        BasicAttributesSummary.Text = lines.Count == 0 ? "品类、颜色和版型尚未填写" : string.Join("\n", lines);
        // Color choices are rebuilt after every attribute change so they match the new colors
        // array.
        RefreshProductColorChoices();
    }
    private void RefreshProductColorChoices()
    {
        // Remembers the selected color name so a rebuild can keep the user's choice.
        var previous = (ProductColorChoice.SelectedItem as ComboBoxItem)?.Content?.ToString();
        _productColorChanging = true;
        ProductColorChoice.Items.Clear();
        foreach (var color in AttributeArray(_basicAttributes, "colors"))
        {
            // Each choice's Tag holds its distinct non-blank source ids; a color without sources
            // is listed but disabled. Example: sources ["a","a"] become ["a"].
            var sources = AttributeArray(color, "source_ids").Select(v => v.GetString())
                .Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToArray();
            ProductColorChoice.Items.Add(new ComboBoxItem { Content = Text(color, "name"), Tag = sources, IsEnabled = sources.Length > 0 });
        }
        // The previous name wins by exact ordinal match, even if that item is now disabled;
        // otherwise the first enabled item is selected. With no selection the selector is hidden.
        ProductColorChoice.SelectedItem = ProductColorChoice.Items.OfType<ComboBoxItem>()
            .FirstOrDefault(item => string.Equals(item.Content?.ToString(), previous, StringComparison.Ordinal))
            ?? ProductColorChoice.Items.OfType<ComboBoxItem>().FirstOrDefault(item => item.IsEnabled);
        ProductColorChoice.Visibility = ProductColorChoice.SelectedItem is null ? Visibility.Collapsed : Visibility.Visible;
        // The flag is lowered before SelectCurrentColorFront so that step runs as a normal
        // selection.
        _productColorChanging = false;
        SelectCurrentColorFront();
    }
    private async void BasicAttributesClick(object sender, RoutedEventArgs e) => await ShowBasicAttributesAsync();
    /// <summary>
    /// Server codes map to display labels; unknown codes fall back to a generic label.
    /// </summary>
    private static string AttributeMaterialType(string type) => type switch
    { "FLAT" => "平铺 / 挂拍图", "WORN" => "上身图", "SIZE_CHART" => "尺寸表", "DETAIL" => "面料 / 局部细节",
      "COMPOSITION_LABEL" => "成分标签", "BACK" => "背面图", "MIXED" => "混合详情图", _ => "其他资料" };
    private static string AttributeSourceLabel(string type) => type switch
    { "PRODUCT_SOURCE" => "商品原图", "WEAR_REFERENCE" => "穿版参考图", "SIZE_CHART" => "尺寸表",
      "COMPOSITION_LABEL" => "成分标签", "DETAIL" => "细节图", _ => "其他资料" };
    /// <summary>
    /// Anything other than HIGH or MEDIUM, including empty text, is shown as needing confirmation.
    /// </summary>
    private static string AttributeConfidence(string value) => value switch
    { "HIGH" => "依据较充分", "MEDIUM" => "有一定依据", _ => "需补充确认" };
    /// <summary>
    /// Unknown fields fall back to the raw field name instead of a generic label.
    /// </summary>
    private static string AttributeFieldLabel(string field) => field switch
    { "category" => "品类", "colors" => "颜色", "fit" => "宽松程度", "length" => "长度",
      "features" => "关键特征", "summary" => "版型简述", _ => field };

    /// <summary>
    /// Uses the name of the group whose group_id equals _detailGroupId, and a fixed history label
    /// when no group matches.
    /// </summary>
    private string DetailProductGroupName => _productGroups.FirstOrDefault(g => Text(g, "group_id") == _detailGroupId) is { ValueKind: JsonValueKind.Object } group ? Text(group, "name") : "历史商品";
    private string ProductImageOutputPath(JsonElement asset) =>
        GarmentImageOutput.FilePath(App.ResolveOutputDirectory(), DetailProductGroupName, Heading.Text, asset);
    /// <summary>
    /// Returns null when no account token is set. The base URL comes from the environment variable,
    /// then settings, then a built-in default. Every exception, cancellation included, also yields
    /// null, so callers cannot tell a missing token from a failed call.
    /// </summary>
    private static async Task<int?> TryReadBalanceCentAsync(CancellationToken cancellationToken)
    {
        try
        {
            var settings = Services.Settings;
            if (string.IsNullOrWhiteSpace(settings.CloudAccountToken))
                return null;
            var lifecycle = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") is { Length: > 0 } url
                ? url : settings.CloudBaseUrl ?? "https://studio-cloud.example:18444/cloud";
            return (await new CloudAccountClient(Services.HttpClient, null).MeAsync(
                lifecycle, settings.CloudAccountToken, cancellationToken)).Item1.BalanceCent;
        }
        catch { return null; }
    }

    /// <summary>
    /// Clearing the cached source id when the image element loads makes the next render start a
    /// fresh thumbnail load into it.
    /// </summary>
    private void CatalogPrimaryImageLoaded(object sender, RoutedEventArgs e) { _catalogPrimaryThumbnailSource = null; RenderCatalogPair(); }
    /// <summary>
    /// Index 1 of the pair mode selector means paired mode.
    /// </summary>
    private bool CatalogPaired => CatalogPairMode?.SelectedIndex == 1;
    /// <summary>
    /// Single mode is always ready; paired mode needs a chosen companion object.
    /// </summary>
    private bool CatalogReady => !CatalogPaired || _catalogCompanion.ValueKind == JsonValueKind.Object;
    /// <summary>
    /// UPPER pairs with LOWER; any other role, LOWER included, pairs with UPPER.
    /// </summary>
    private string CatalogOtherRole => _catalogPrimaryRole == "UPPER" ? "LOWER" : "UPPER";
    private static bool IsGenerationMaterial(JsonElement record) => GarmentMaterialPresentation.IsGenerationReference(
        Text(Payload(record), "asset_type"), Text(Payload(record), "reference_role"),
        Text(Payload(record), "source_material_type"), Text(Payload(record), "source_view"),
        Text(Payload(record), "source_duplicate_of"));
    private static bool IsPrimaryMaterial(JsonElement record) => GarmentMaterialPresentation.IsPrimaryReference(
        Text(Payload(record), "asset_type"), Text(Payload(record), "reference_role"),
        Text(Payload(record), "source_material_type"), Text(Payload(record), "source_view"),
        Text(Payload(record), "source_duplicate_of"));
    /// <summary>
    /// Keeps undeleted asset records usable for generation that are not prepared references, with
    /// primary materials first; OrderBy is stable, so ties keep their original order.
    /// </summary>
    private static JsonElement[] CatalogOriginals(IEnumerable<JsonElement> records) =>
        records.Where(x => Text(x, "kind") == "ASSET" && IsGenerationMaterial(x) && !IsSourceDeleted(x) && !IsPreparedReference(x))
            .OrderBy(x => IsPrimaryMaterial(x) ? 0 : 1).ToArray();
    private async Task<List<JsonElement>> CatalogRecordsAsync(string garment)
    {
        // Demo mode never fetches: it returns cached records for the garment or falls back to the
        // current _records.
        if (_demo)
        {
            return _catalogRecords.TryGetValue(garment, out var records) ? records : _records;
        }
        var response = await _client!.ListAsync($"garments/{Uri.EscapeDataString(garment)}/records", _lifetime.Token);
        // The identity check runs before caching, and the fresh list replaces any earlier cache
        // entry for that garment.
        CheckIdentity(); _catalogRecords[garment] = response; return response;
    }
    private void ResetCatalogPair()
    {
        // The flag covers the programmatic reset to single mode; the primary role restarts from
        // _targetScope and the companion is cleared.
        _catalogChanging = true; _catalogCompanion = default; _catalogPrimaryRole = _targetScope;
        _catalogCollapsed = false; _catalogPrimaryThumbnailSource = null; CatalogPairMode.SelectedIndex = 0; _catalogChanging = false;
        RenderCatalogPair();
    }
    private void RenderCatalogPair()
    {
        if (CatalogPairStrip == null) return;
        // The strip appears only while the detail panel is visible on the first tab; collapsing
        // swaps it for the expand button and removes the row spacing.
        var show = DetailPanel.Visibility == Visibility.Visible && ContentTabs.SelectedIndex == 0;
        CatalogPairStrip.Visibility = show && !_catalogCollapsed ? Visibility.Visible : Visibility.Collapsed;
        CatalogExpandButton.Visibility = show && _catalogCollapsed ? Visibility.Visible : Visibility.Collapsed;
        DetailPanel.RowSpacing = show && !_catalogCollapsed ? 16 : 0;
        CatalogPrimaryName.Text = ScopeLabel(_catalogPrimaryRole) + " · " + Heading.Text;
        // Prefers the record of the current color's front view and falls back to the cover chosen
        // from all records.
        var thumbnail = _records.FirstOrDefault(r => Id(r) == CurrentColorFrontId());
        if (thumbnail.ValueKind != JsonValueKind.Object) thumbnail = GarmentMaterialPresentation.SelectCover(_records);
        // A swatch change calls this render path again; without this guard the same preview is decoded again.
        if (thumbnail.ValueKind == JsonValueKind.Object && _catalogPrimaryThumbnailSource != Id(thumbnail))
        {
            _catalogPrimaryThumbnailSource = Id(thumbnail); CatalogPrimaryImage.Source = null;
            LoadSourceThumbnailAsync(CatalogPrimaryImage, thumbnail);
        }
        else if (thumbnail.ValueKind != JsonValueKind.Object) { _catalogPrimaryThumbnailSource = null; CatalogPrimaryImage.Source = null; }
        CatalogPlus.Visibility = CatalogCompanionPanel.Visibility = CatalogPaired ? Visibility.Visible : Visibility.Collapsed;
        var picked = _catalogCompanion.ValueKind == JsonValueKind.Object;
        CatalogCompanionName.Text = picked ? ScopeLabel(CatalogOtherRole) + " · " + Text(_catalogCompanion, "name") : $"未选择{ScopeLabel(CatalogOtherRole)}";
        CatalogChooseButton.Content = picked ? "更换" : $"从商品库选择{ScopeLabel(CatalogOtherRole)}";
        CatalogRemoveButton.Visibility = picked ? Visibility.Visible : Visibility.Collapsed;
        // Pair controls are disabled while busy or during a programmatic change.
        CatalogRemoveButton.IsEnabled = CatalogChooseButton.IsEnabled = CatalogPairMode.IsEnabled = !_busy && !_catalogChanging;
        if (!picked) CatalogCompanionImage.Source = null;
    }
    private void CatalogCollapseClick(object sender, RoutedEventArgs e) { _catalogCollapsed = true; RenderCatalogPair(); }
    private void CatalogExpandClick(object sender, RoutedEventArgs e) { _catalogCollapsed = false; RenderCatalogPair(); }
    private void CatalogStripSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Below 650 pixels wide, the products block moves to the second row and spans both
        // columns; otherwise it sits beside the header in column 1.
        var narrow = e.NewSize.Width < 650;
        Grid.SetRow(CatalogStripProducts, narrow ? 1 : 0); Grid.SetColumn(CatalogStripProducts, narrow ? 0 : 1);
        Grid.SetColumnSpan(CatalogStripProducts, narrow ? 2 : 1);
    }
    /// <summary>
    /// SetEnabled runs because removing the companion can make a paired catalog not ready again.
    /// </summary>
    private void CatalogRemoveClick(object sender, RoutedEventArgs e) { _catalogCompanion = default; RenderCatalogPair(); SetEnabled(); }

    /// <summary>
    /// Joins the names of the look's locked products with a plus sign; a look without that array
    /// yields empty text.
    /// </summary>
    private static string CatalogLookLabel(JsonElement look)
    {
        if (look.ValueKind == JsonValueKind.Object && Payload(look).TryGetProperty("locked_products", out var locked) && locked.ValueKind == JsonValueKind.Array)
            return string.Join(" ＋ ", locked.EnumerateArray().Select(p => Text(p, "name")));
        return "";
    }
    private async Task RefreshDirectorAvailabilityAsync(string garment, CloudGarmentClient client)
    {
        var token = _lifetime.Token;
        try
        {
            var available = await client.SupportsDirectorLookAsync(garment, token);
            // The answer is applied only if the page is still loaded, the token is live and the
            // client and garment are unchanged, so a late reply cannot overwrite the state of
            // another garment.
            if (_loaded && !token.IsCancellationRequested && ReferenceEquals(_client, client) && _garment == garment)
            {
                _directorAvailable = available;
                SetEnabled();
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception exception) { Services.Logger.Write("新版搭配能力检查失败：" + exception.Message); }
    }
    /// <summary>
    /// True when the STYLE record's style_reference has a usable outfit photo. With a references
    /// array, a photo counts if it has an asset_id and either no usable roles array or a role of
    /// "outfit"; e.g. roles ["face"] fails, no reference_scope passes. Without the array, a single
    /// asset_id on the reference suffices.
    /// </summary>
    private bool HasDirectorOutfitReference(string styleId)
    {
        var style = _records.FirstOrDefault(x => Id(x) == styleId && Text(x, "kind") == "STYLE");
        if (style.ValueKind != JsonValueKind.Object) return false;
        var payload = Payload(style);
        if (!payload.TryGetProperty("style_reference", out var reference) || reference.ValueKind != JsonValueKind.Object)
            return false;
        return reference.TryGetProperty("references", out var photos) && photos.ValueKind == JsonValueKind.Array
            ? photos.EnumerateArray().Any(photo => photo.ValueKind == JsonValueKind.Object && Text(photo, "asset_id").Length > 0
                && (!photo.TryGetProperty("reference_scope", out var scope) || scope.ValueKind != JsonValueKind.Object
                    || !scope.TryGetProperty("roles", out var roles) || roles.ValueKind != JsonValueKind.Array
                    || roles.EnumerateArray().Any(role => role.GetString() == "outfit")))
            : Text(reference, "asset_id").Length > 0;
    }
}
