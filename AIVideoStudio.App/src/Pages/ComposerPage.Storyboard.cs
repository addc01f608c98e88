/*
 * Holds the controls and selections of one bulk-add flyout, which ShowBulkAdd fills in before it
 * wires up the handlers. UpdateSummary recomputes the summary text and the add button's state from
 * the checked categories, staged and picker.materialCache.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Text.Json;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    private sealed partial class BulkAddState
    {
        public Flyout popup;
        public CancellationTokenSource bulkLifetime;
        public List<CheckBox> typeChecks;
        public HashSet<string> staged;
        public TextBlock summary;
        public Button add;
        public List<CheckBox> checks;
        public string[] bulkCategories;
        public TextBlock hint;
        public CatalogPickerState picker;
        public RoutedEventHandler typeCheckedHandler; public RoutedEventHandler typeUncheckedHandler;

        internal void OnCloseClick(object a, RoutedEventArgs b) => popup.Hide();
        internal void OnPopupClosed(object a, object b)
        {
            // Cancelling bulkLifetime stops ShowBulkAdd's color-loading loop.
            bulkLifetime.Cancel(); bulkLifetime.Dispose();
        }
        /// <summary>
        /// Categories are read from the checkbox text, and empty text is dropped.
        /// </summary>
        internal string[] CheckedCategories() => [.. typeChecks.Where(c => c.IsChecked == true).Select(c => c.Content?.ToString() ?? "").Where(t => t.Length > 0)];
        internal IReadOnlyList<JsonElement> VisibleMatches()
        {
            var categories = CheckedCategories();
            // With no category checked the result is empty; otherwise every cached material row is
            // filtered.
            return categories.Length == 0 ? [] : CatalogSkuSelection.Visible(picker.materialCache.Values.SelectMany(r => r), staged, categories);
        }
        internal void UpdateSummary()
        {
            var categories = CheckedCategories();
            var visible = VisibleMatches();
            // With two colors matching 3 and 4 images, the text reads "将添加 2 个颜色 · 7 张", counting
            // distinct garment_id and color keys.
            summary.Text = staged.Count == 0 ? "尚未选择颜色" + (categories.Length > 0 ? "（将添加：" + string.Join("、", categories) + "）" : "")
                : categories.Length == 0 ? "请至少选择一个图片类别"
                : $"将添加 {visible.Select(r => CatalogSkuSelection.SkuKey(CatalogText(r, "garment_id"), CatalogText(r, "catalog_sku_color"))).Distinct().Count()} 个颜色 · {visible.Count} 张（{string.Join("、", categories)}）";
            // Adding is possible only when at least one image matches.
            add.IsEnabled = visible.Count > 0;
        }
        internal void OnTypeChecked(object a, RoutedEventArgs b) => UpdateSummary();
    }
}
