/*
 * Replays a JSON list of board completions into the page's records while a 25 ms dispatcher timer
 * measures how long the UI thread goes without ticking, then writes a summary file and logs it.
 * The other methods keep the product color choice, the source type and color filters and the
 * source library grid in step. Source records are picked from _records by the selected type and
 * color, ordered by order_index, and the two filter combo boxes are rebuilt from that result. The
 * _sourceFiltersLoading and _productColorChanging flags are set while the code itself changes
 * selections, so that the selection-changed handlers skip those changes.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Pickers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    /// <summary>
    /// All steps start together under WhenAll, so each delay_ms is an offset from the same start,
    /// not a gap after the previous step; steps of 200 and 500 ms finish at about 200 and 500 ms.
    /// </summary>
    async Task ReplayBoardCompletionsAsync(JsonElement replay)
    {
        var maximumGap = 0d;
        var lastTick = Stopwatch.GetTimestamp();
        var heartbeat = DispatcherQueue.CreateTimer();
        heartbeat.Interval = TimeSpan.FromMilliseconds(25);
        heartbeat.Tick += (_, _) => {
            var now = Stopwatch.GetTimestamp();
            // The timer ticks on the UI thread, so a large gap between ticks means that thread was
            // blocked for that long.
            maximumGap = Math.Max(maximumGap, Stopwatch.GetElapsedTime(lastTick, now).TotalMilliseconds);
            lastTick = now;
        };
        try
        {
            await Task.Delay(1000, _lifetime.Token);
            // The timestamp is reset after the one-second wait so that the wait is not counted as
            // a gap.
            lastTick = Stopwatch.GetTimestamp();
            heartbeat.Start();
            await Task.WhenAll(replay.EnumerateArray().Select(async step =>
            {
                await Task.Delay(step.GetProperty("delay_ms").GetInt32(), _lifetime.Token);
                var key = step.GetProperty("key").GetString();
                var id = step.GetProperty("look_id").GetString();
                // Clone makes each record independent of the replay's JSON document before it is
                // stored in _records.
                _records.AddRange(step.GetProperty("records").EnumerateArray().Select(x => x.Clone()));
                _pending.RemoveAll(x => x.Key == key);
                BoardOrder.BindResult(key, id);
                await _completionRefresh.RequestAsync(LoadRecordsAsync, _lifetime.Token);
            }));
            // responsive is true only when the largest gap is under 500 ms, so a gap of 120 gives
            // true and 640 gives false.
            await File.WriteAllTextAsync(Path.Combine(AppPaths.RootDirectory, "completion-replay.json"), JsonSerializer.Serialize(new { cards = _cards.Count, pending = _pending.Count, maximum_input_gap_ms = maximumGap, responsive = maximumGap < 500 }), _lifetime.Token);
            Services.Logger.Write($"离线20图完成回放：卡片{_cards.Count}，输入心跳最大间隔{maximumGap:F0}ms。");
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception failure) { Services.Logger.Write("离线完成回放失败：" + failure); }
        finally { heartbeat.Stop(); }
    }

    /// <summary>
    /// Selections made by SelectSourceColor raise this handler with the flag set, and are skipped
    /// here.
    /// </summary>
    void ProductColorChanged(object sender, SelectionChangedEventArgs e) { if (!_productColorChanging) SelectCurrentColorFront(); }
    /// <summary>
    /// The selected item's Tag holds the ids for that color. The result is the first id whose
    /// record is not deleted, has a FRONT view and is primary material, or null when the Tag is not
    /// a string array or no id matches.
    /// </summary>
    string CurrentColorFrontId() => (ProductColorChoice.SelectedItem as ComboBoxItem)?.Tag is not string[] ids ? null : ids.FirstOrDefault(id => _records.Any(r => Id(r) == id && !IsSourceDeleted(r) && SourceView(r) == "FRONT" && IsPrimaryMaterial(r)));

    void SelectCurrentColorFront()
    {
        var id = CurrentColorFrontId();
        if (id == null) return;
        _selectedSource = id;
        // The flag keeps SourceFilterChanged from re-rendering while both filters are reset to the
        // covers item and the all-colors item.
        _sourceFiltersLoading = true;
        var allMaterial = SourceTypeFilter.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag?.ToString() == "__covers");
        if (allMaterial != null) SourceTypeFilter.SelectedItem = allMaterial;
        var allColors = SourceColorFilter.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag?.ToString() == "");
        if (allColors != null) SourceColorFilter.SelectedItem = allColors;
        _sourceFiltersLoading = false;
        // The grid is re-rendered only when source records have already been loaded.
        if (_sourceLibraryRecords.Count > 0) RenderSourceLibraryGrid();
        RenderCatalogPair();
    }

    void SelectSourceColor(JsonElement record)
    {
        if (SourceDisplayType(record) != "PRODUCT_FRONT") return;
        var colors = SourceColors(Id(record));
        // A record with zero colors, or with more than one, leaves the color choice as it is.
        if (colors.Length != 1) return;
        var match = ProductColorChoice.Items.OfType<ComboBoxItem>().FirstOrDefault(item => item.IsEnabled && item.Content?.ToString() == colors[0]);
        if (match == null) return;
        // The flag stops ProductColorChanged from selecting a front image again in reply to this
        // selection.
        _productColorChanging = true;
        ProductColorChoice.SelectedItem = match;
        _productColorChanging = false;
        RenderCatalogPair();
    }

    bool IsDisplayDuplicate(JsonElement record)
    {
        var preferred = Text(Payload(record), "source_duplicate_of");
        // A record counts as a duplicate only if its payload names another id that is a live ASSET
        // record. An empty name gives false.
        return preferred.Length > 0 && _records.Any(r => Id(r) == preferred && Text(r, "kind") == "ASSET" && !IsSourceDeleted(r));
    }

    string SourceView(JsonElement record) => GarmentMaterialPresentation.View(Text(Payload(record), "source_view"), Id(record), _basicAttributeReport);

    string SourceDisplayType(JsonElement record)
        => GarmentMaterialPresentation.DisplayType(Text(Payload(record), "asset_type"), Id(record), Text(Payload(record), "source_view"), Text(Payload(record), "source_material_type"), _basicAttributeReport);

    /// <summary>
    /// The ids come from _sourceLibraryRecords, so each First lookup finds its record in that same
    /// list.
    /// </summary>
    HashSet<string> SourceColorCovers() => GarmentMaterialPresentation.ColorCovers(_basicAttributes, _sourceLibraryRecords.Select(Id), id => SourceView(_sourceLibraryRecords.First(r => Id(r) == id))).ToHashSet();

    string[] SourceColors(string id)
    {
        var source = _records.FirstOrDefault(r => Id(r) == id);
        // FirstOrDefault on JsonElement yields a default element whose kind is Undefined when
        // nothing matches, so the kind is checked before the payload is read.
        var linkedMap = source.ValueKind == JsonValueKind.Object
            ? AttributeArray(Payload(source), "source_color_names").Select(s => s.GetString() ?? "")
            : Array.Empty<string>();
        var linked = linkedMap;
        // Names from attribute colors whose source_ids contain this id are joined with the
        // record's own linked names. Blank names and duplicates are then dropped, so "Red" plus
        // "Red" and "" gives ["Red"].
        return AttributeArray(_basicAttributes, "colors").Where(c => AttributeArray(c, "source_ids").Any(s => s.GetString() == id)).Select(c => Text(c, "name")).Concat(linked).Where(n => n.Length > 0).Distinct().ToArray();
    }

    string SourceDescription(JsonElement record) => GarmentMaterialPresentation.Label(SourceDisplayType(record)) + (SourceColors(Id(record)) is { Length: > 0 } names ? " · " + string.Join(" / ", names) : "");

    Task RenderSourceMaterialsAsync()
    {
        if (SourceTypeFilter == null) return Task.CompletedTask;
        var sameGarment = _sourceLibraryGarment == _garment;
        var type = sameGarment ? (SourceTypeFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString() : "";
        var color = sameGarment ? (SourceColorFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString() : "";
        // When the garment has changed, the old filter values and selection belong to another
        // garment, so they are cleared and the visible limit goes back to 12.
        if (!sameGarment) { _selectedSource = null; _sourceVisibleLimit = 12; }
        _sourceLibraryGarment = _garment;
        // An empty type or "__covers" keeps only FRONT views. "__unassigned" keeps records with no
        // colors or with the generic color. An order_index that is missing or not an integer sorts
        // last as int.MaxValue.
        _sourceLibraryRecords = _records.Where(r => !IsSourceDeleted(r) && (string.IsNullOrEmpty(type) || type == "__covers" ? SourceView(r) == "FRONT" : SourceDisplayType(r) == type) && (string.IsNullOrEmpty(color) || color == "__unassigned" ? (SourceColors(Id(r)).Length == 0 || SourceColors(Id(r)).Contains("通用")) : SourceColors(Id(r)).Contains(color))).OrderBy(attr => Text(Payload(attr), "order_index") is var order && int.TryParse(order, out var attributeOrder) ? attributeOrder : int.MaxValue).ToList();
        _sourceFiltersLoading = true;
        SourceTypeFilter.Items.Clear();
        var hasColorCovers = SourceColorCovers().Count > 0;
        // The covers filter is chosen automatically only when covers first appear for the same
        // garment and no type was selected.
        if (sameGarment && !_sourceHasColorCovers && hasColorCovers && string.IsNullOrEmpty(type)) type = "__covers";
        _sourceHasColorCovers = hasColorCovers;
        if (hasColorCovers) SourceTypeFilter.Items.Add(new ComboBoxItem { Content = "颜色主图（每色一张正面）", Tag = "__covers" });
        SourceTypeFilter.Items.Add(new ComboBoxItem { Content = "全部资料", Tag = "" });
        foreach (var group in _sourceLibraryRecords.GroupBy(SourceDisplayType)) SourceTypeFilter.Items.Add(new ComboBoxItem { Content = $"{GarmentMaterialPresentation.Label(group.Key)} ({group.Count()})", Tag = group.Key });
        // If the old type is gone or the garment changed, the first item is chosen: covers when
        // present, otherwise all material.
        SourceTypeFilter.SelectedItem = (sameGarment ? SourceTypeFilter.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag?.ToString() == type) : null) ?? SourceTypeFilter.Items[0];
        SourceColorFilter.Items.Clear();
        SourceColorFilter.Items.Add(new ComboBoxItem { Content = "全部颜色", Tag = "" });
        var colors = GarmentMaterialPresentation.AvailableColors(_basicAttributes, _sourceLibraryRecords);
        for (var index = 0; index < colors.Length; index++)
        {
            var name = colors[index];
            SourceColorFilter.Items.Add(new ComboBoxItem { Content = name, Tag = name });
        }
        SourceColorFilter.Items.Add(new ComboBoxItem { Content = "未关联颜色 / 通用资料", Tag = "__unassigned" });
        // A color that is no longer offered falls back to the all-colors item.
        SourceColorFilter.SelectedItem = SourceColorFilter.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag?.ToString() == color) ?? SourceColorFilter.Items[0];
        _sourceFiltersLoading = false;
        RenderSourceLibraryGrid();
        return Task.CompletedTask;
    }

    void SourceFilterChanged(object sender, SelectionChangedEventArgs e)
    {
        // Changes made while filters are being rebuilt, or before the thumbnail grid exists, are
        // ignored.
        if (_sourceFiltersLoading || SourceThumbnails == null) return;
        // A filter change by the user resets the number of visible thumbnails to 12.
        _sourceVisibleLimit = 12;
        RenderSourceLibraryGrid();
    }
}
