/*
 * Wires up the interactive pieces of two editing rows on the garment library page: a color entry
 * whose pictures are chosen in a grid picker, and a source review row whose choices are written
 * into a review draft. For a color entry, one shared set of assigned ids drives everything. The
 * picker checkboxes add and remove ids, the summary button and thumbnails redraw from the set, and
 * opening the picker snapshots it so the cancel callback can restore it. For a review row, each
 * combo box or text change updates the draft and then shows or hides its validation error.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    /// <summary>
    /// Every handler below is a closure over these parameters. The columns parameter acts as
    /// mutable state: SizeChanged overwrites it, and later AppendOptions calls lay out with the new
    /// count.
    /// </summary>
    private void ConnectColorPictures(
        TextBox box, StackPanel row, HashSet<string> assigned,
        Button pictures, StackPanel selectedPictures, TextBlock selectedCount,
        TextBlock pickerTitle, StackPanel picker, ComboBox filter, Grid grid,
        Button clear, Button remove, int columns,
        IEnumerable<JsonElement> originals, Func<string, bool> isUnavailable,
        Action<FrameworkElement, Action>? showPicturePicker,
        List<(TextBox Box, HashSet<string> Assigned)> colorFields, Panel colorPanel)
    {
        void Selection()
        {
            int unavailable = assigned.Count(isUnavailable);
            pictures.Content = assigned.Count == 0 ? "选择对应图片" : $"已选 {assigned.Count} 张 · 更换" + (unavailable > 0 ? $"（{unavailable}张不可用）" : "");
            selectedPictures.Children.Clear();
            // Tiles follow the order of originals, not the order of selection, and at most four
            // are shown. Ids counted as unavailable are reported in text instead.
            foreach (JsonElement record in originals.Where(r => assigned.Contains(Id(r))).Take(4))
            {
                Grid tile = new() { Width = 74, Height = 74 };
                tile.Children.Add(_previewService.SourceThumbnail(record, 70, 70, false, true));
                ToolTipService.SetToolTip(tile, "双击查看原图 · " + _previewService.SourceDescription(record));
                tile.DoubleTapped += async (_, args) => { args.Handled = true; await _previewService.PreviewAsync(Id(record)); };
                selectedPictures.Children.Add(tile);
            }
            if (unavailable > 0)
                selectedPictures.Children.Add(new TextBlock { Text = $"{unavailable}张历史图片不可用", TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });
        }
        // Call this after every change to the assigned set so the summary button and the picker's
        // count line stay in step.
        void Reflow()
        {
            Selection();
            selectedCount.Text = $"已选 {assigned.Count} 张；勾选图片关联到当前颜色。";
        }
        void AppendOptions()
        {
            // Rows and columns are cleared together with the children so that repeated rebuilds do
            // not pile up grid definitions.
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Clear();
            for (int i = 0; i < columns; i++) grid.ColumnDefinitions.Add(new ColumnDefinition());
            string type = (filter.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            // Display duplicates are hidden unless already assigned, so an assigned duplicate
            // still shows and can be unchecked. An empty filter tag means no type filtering.
            var records = originals
                .Where(r => !_previewService.IsDisplayDuplicate(r) || assigned.Contains(Id(r)))
                .Where(r => type.Length == 0 || _previewService.SourceDisplayType(r) == type).ToArray();
            // Each cell gets an equal share of the width after 8px gaps and 12px padding. For
            // example, width 500 with 2 columns gives (500-8-12)/2 = 240. The minimum is 100, and
            // 150 is used before layout, when ActualWidth is 0.
            double cell = picker.ActualWidth > 0 ? Math.Max(100, (picker.ActualWidth - 8 * (columns - 1) - 12) / columns) : 150;
            for (int i = 0; i < records.Length; i++)
            {
                // A row is added at the start of each run of columns; with 3 columns, item i=4
                // lands in row 1, column 1.
                if (i % columns == 0) grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                JsonElement r = records[i]; string id = Id(r);
                StackPanel body = new() { Spacing = 4, MaxWidth = cell };
                Image thumb = _previewService.SourceThumbnail(r, 0, 115, false, true);
                string[] colors = _previewService.SourceColors(id);
                string view = _previewService.SourceView(r);
                string label = (colors.Length == 1 ? colors[0] : colors.Length > 1 ? "多色" : "未标注颜色") + (view == "FRONT" ? " · 正面" : view == "BACK" ? " · 背面" : "");
                body.Children.Add(new TextBlock { Text = label, FontSize = 12, MaxLines = 1, TextTrimming = TextTrimming.CharacterEllipsis });
                // IsChecked is set here, before the Checked/Unchecked handlers are attached, so a
                // rebuild does not fire them or call Reflow again.
                CheckBox check = new() { Content = "关联此图", IsChecked = assigned.Contains(id), HorizontalContentAlignment = HorizontalAlignment.Stretch };
                Button preview = new() { Content = thumb, Padding = new Thickness(2), HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch }; ToolTipService.SetToolTip(preview, _previewService.SourceDescription(r));
                // Clicking the thumbnail only flips the checkbox, so every assignment change goes
                // through the checkbox handlers.
                preview.Click += (_, __) => check.IsChecked = !(check.IsChecked ?? false);
                check.Checked += (_, __) => { assigned.Add(id); Reflow(); }; check.Unchecked += (_, __) => { assigned.Remove(id); Reflow(); };
                AutomationProperties.SetName(check, "关联图片 · " + _previewService.SourceDescription(r));
                StackPanel cellPanel = new() { Spacing = 4, Width = cell };
                cellPanel.Children.Add(preview); cellPanel.Children.Add(body); cellPanel.Children.Add(check);
                Button open = Btn("查看原图", null);
                open.Click += async (_, __) => await _previewService.PreviewAsync(id);
                cellPanel.Children.Add(open);
                Grid.SetColumn(cellPanel, i % columns); Grid.SetRow(cellPanel, i / columns); grid.Children.Add(cellPanel);
            }
            if (records.Length == 0) grid.Children.Add(new TextBlock { Text = "此类型没有图片，请选择全部资料。", TextWrapping = TextWrapping.Wrap });
        }
        void SizeChanged(object _, SizeChangedEventArgs args)
        {
            // A width of 520 or more gives 3 columns. The grid is rebuilt when the count changes
            // or the width moves by more than 1px, because cell width depends on the current
            // width.
            int next = args.NewSize.Width >= 520 ? 3 : 2;
            if (columns != next || Math.Abs(args.NewSize.Width - args.PreviousSize.Width) > 1) { columns = next; AppendOptions(); }
        }
        void OpenPicker()
        {
            // This copy is what the cancel callback restores, undoing every toggle made while the
            // picker was open.
            string[] before = assigned.ToArray();
            pickerTitle.Text = "选择“" + box.Text + "”对应的图片";
            AppendOptions();
            Reflow();
            // If no picker callback is supplied, the grid is still built but nothing shows it.
            showPicturePicker?.Invoke(picker, () => { assigned.Clear(); assigned.UnionWith(before); Reflow(); AppendOptions(); });
        }
        pictures.Click += (_, __) => OpenPicker();
        // Removes only this entry, matched by its TextBox reference, and its row from the panel.
        remove.Click += (_, __) => { colorFields.RemoveAll(c => c.Box == box); colorPanel.Children.Remove(row); };
        // The rebuild after clearing recreates the checkboxes unchecked, so the grid matches the
        // empty set.
        clear.Click += (_, __) => { assigned.Clear(); Reflow(); AppendOptions(); };
        filter.SelectionChanged += (_, __) => AppendOptions(); picker.SizeChanged += SizeChanged;
    }

    private void ConnectSourceReview(
        string id, GarmentSourceReview draft, TextBlock hint,
        ComboBox kindChoice, ComboBox viewChoice, TextBox color,
        UIElement thumbnail, Button open, CheckBox select,
        ICollection<string> selectedSources, IReadOnlyList<string> reviewKinds)
    {
        thumbnail.DoubleTapped += async (_, args) => { args.Handled = true; await _previewService.PreviewAsync(id); };
        open.Click += async (_, __) => await _previewService.PreviewAsync(id);
        select.Checked += (_, __) => selectedSources.Add(id);
        select.Unchecked += (_, __) => selectedSources.Remove(id);
        void Validate()
        {
            // A null error counts as valid, and the hint is collapsed while it is empty.
            hint.Text = draft.ValidationError() ?? "";
            hint.Visibility = hint.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        kindChoice.SelectionChanged += (_, __) =>
        {
            // SelectedIndex is -1 when nothing is selected, and the previous Kind is then kept.
            // Otherwise the index maps by position into reviewKinds, so the combo items must
            // follow that order.
            if (kindChoice.SelectedIndex >= 0) draft.Kind = reviewKinds[kindChoice.SelectedIndex];
            Validate();
        };
        viewChoice.SelectionChanged += (_, __) =>
        {
            // Indexes 0–2 map to fixed view codes; any other index, including -1, becomes UNKNOWN.
            draft.View = viewChoice.SelectedIndex switch { 0 => "FRONT", 1 => "BACK", 2 => "MULTI", _ => "UNKNOWN" };
            Validate();
        };
        // Every edit copies the text into the draft and revalidates immediately.
        color.TextChanged += (_, __) => { draft.ColorText = color.Text; Validate(); };
    }
}
