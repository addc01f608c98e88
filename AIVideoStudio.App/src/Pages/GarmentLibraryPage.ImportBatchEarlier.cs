/*
 * Refreshes the import dialog's batch-edit controls and rebuilds its list of imported styles.
 * UpdateBatch flattens every style's images into batch entries, keeps those whose image is in the
 * batch selection, and derives labels, counts and enabled states from them and the busy flag.
 * RenderStyles builds one checkbox row per style, records each row's controls in styleItems,
 * restores a selection and then calls Combos.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Linq;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    private sealed partial class ImportDialog
    {
        internal void UpdateBatch()
        {
            // Selection is held per image, so entries follow plan order. Example: styles with 3
            // and 2 images, 4 selected across both, gives 4 entries and a style count of 2.
            var entries = plan.Styles.SelectMany(style => style.Images.Select(image => new SupplierImportBatchEntry(style, image))).Where(entry => batch.Selected.Contains(entry.Image)).ToArray();
            batchSettings.Visibility = batchToggle.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            batchSettings.IsEnabled = !busy;
            batchSettings.Label = batchEditor.Visibility == Visibility.Visible ? "返回图片" : $"批量设置（{entries.Length}张）";
            batch.Count.Text = $"批量已选 {entries.Length} 张 · {entries.Select(entry => entry.Style).Distinct().Count()} 款；不改变是否导入。";
            batch.Apply.Content = $"应用到 {entries.Length} 张";
            // Apply needs three things: not busy, at least one entry that CanEdit accepts, and
            // pending values for kinds.
            batch.Apply.IsEnabled = !busy && entries.Any(SupplierImportBatchEdit.CanEdit) && batch.Values(kinds).HasChanges;
            batch.Undo.IsEnabled = !busy && batch.Changes.Count > 0;
        }

        internal void RenderStyles(SupplierImportStyle? selected = null)
        {
            // Stays true only while rows are rebuilt and is cleared before the selection is set,
            // so the selection change runs with it false.
            updatingChoices = true;
            styles.Items.Clear();
            styleItems.Clear();
            foreach (var style in ImportedStyles())
            {
                var panel = new Grid { ColumnSpacing = 8, HorizontalAlignment = HorizontalAlignment.Stretch };
                panel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                panel.ColumnDefinitions.Add(new ColumnDefinition());
                var box = new CheckBox { IsChecked = style.Selected, VerticalAlignment = VerticalAlignment.Center, MinWidth = 32 };
                AutomationProperties.SetName(box, $"导入款式 {style.StyleNo}");
                var number = new TextBlock { Text = style.StyleNo, TextTrimming = TextTrimming.CharacterEllipsis };
                var meta = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap, Opacity = .8 };
                var text = new StackPanel { Spacing = 4 };
                text.Children.Add(number);
                text.Children.Add(meta);
                panel.Children.Add(box);
                Grid.SetColumn(text, 1);
                panel.Children.Add(text);
                var item = new ListViewItem { Content = panel, Tag = style, HorizontalContentAlignment = HorizontalAlignment.Stretch };
                styles.Items.Add(item);
                styleItems[style] = (box, number, meta);
                box.Checked += (_, _) => CheckStyle(style);
                box.Unchecked += (_, _) => CheckStyle(style);
            }
            updatingChoices = false;
            // Matches the previous style by instance. When it is null or no longer listed, the
            // first row is used.
            styles.SelectedItem = styles.Items.OfType<ListViewItem>().FirstOrDefault(item => ReferenceEquals(item.Tag, selected)) ?? styles.Items.OfType<ListViewItem>().FirstOrDefault();
            // An empty list leaves nothing selected, so the current style and page are reset
            // before ShowPage.
            if (styles.SelectedItem is null)
            {
                current = null;
                page = 0;
                ShowPage();
            }
            Combos();
        }
    }
}
