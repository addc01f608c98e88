/*
 * Builds the batch colour-selection dialog from a preview JSON. It makes one card for each entry
 * in the preview's "items" array, and every card points to a single shared BatchSelection that
 * holds the chosen set, the unit price, the totals text and the cover-loading state. Cover loads
 * are queued while the cards are built and start only when the dialog's Opened event fires. The
 * Closed event stops them through the same selection. Pre-ticking happens after all handlers are
 * attached, so it goes through the normal Checked path.
 */
using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// The product colours of a batch preview as cards to tick, with the running total; the
    /// secondary button confirms what is ticked into <paramref name="chosen"/>. Archived products
    /// are shown but cannot be ticked. A continuation retries failed colours of an earlier batch.
    /// </summary>
    private ContentDialog BatchSelectionDialog(JsonElement preview, HashSet<string> chosen, bool checkAll = false,
        bool continuation = false, int resumeCount = 0, bool sampled = false)
    {
        // The cover token source is linked to the page lifetime, so closing the page also cancels
        // pending cover loads. The semaphore has 4 slots.
        var selection = new BatchSelection
        {
            fullWorkflow = StylingBatchReview.IsFullWorkflow(preview),
            preview = preview,
            chosen = chosen,
            unit = BatchUnitPrice(preview),
            totals = Text("", 13),
            continuation = continuation,
            sampled = sampled,
            all = new Button { Content = "全选" },
            clear = new Button { Content = "全不选" },
            eligible = [],
            owner = this,
            coverLifetime = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token),
            coverGate = new SemaphoreSlim(4),
            coverTasks = [],
            coverStarts = [],
            coverDispatcher = DispatcherQueue,
        };
        var grid = new OverviewWrapPanel { MinimumCellWidth = 200, MaximumColumns = 4 };
        // A preview that is not an object, or has no "items" array, gives zero cards. The dialog
        // still opens, with only the buttons and the totals.
        var items = preview.ValueKind == JsonValueKind.Object && preview.TryGetProperty("items", out var list) && list.ValueKind == JsonValueKind.Array
            ? list.EnumerateArray().ToArray() : [];
        var preselected = new List<CheckBox>();
        foreach (var item in items)
        {
            // The match is an exact, case-sensitive comparison with "ARCHIVED". An archived card
            // is disabled, is left out of eligible, and is never pre-ticked, even when checkAll is
            // true.
            var archived = BatchText(item, "reason") == "ARCHIVED";
            var product = new BatchProductCard
            {
                item = item,
                id = GroupStyleSelection.Id(item),
                checkbox = new CheckBox { Content = GroupStyleSelection.Color(item), IsEnabled = !archived },
                cover = new Image { Height = 160, Stretch = Stretch.Uniform },
                placeholder = Text(archived ? "已归档，不再生成" : "正在加载商品图片…", 11),
                counts = Text("", 11),
                selection = selection,
            };
            var panel = new StackPanel { Spacing = 4 };
            panel.Children.Add(new Grid { Children = { product.cover, product.placeholder } });
            panel.Children.Add(Text(BatchText(item, "name"), 13));
            panel.Children.Add(product.checkbox);
            panel.Children.Add(product.counts);
            product.card = new Border { Child = panel, Padding = new Thickness(8), CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(1) };
            // Brushes are set before the Checked and Unchecked handlers are attached, so the card
            // starts in its unticked look.
            product.UpdateCardBrushes();
            product.checkbox.Checked += product.OnChecked;
            product.checkbox.Unchecked += product.OnUnchecked;
            if (!archived) selection.eligible.Add(product.checkbox);
            if (!archived && (checkAll || chosen.Contains(product.id))) preselected.Add(product.checkbox);
            // This stores the method without calling it. Nothing downloads until StartCovers runs
            // on Opened.
            selection.coverStarts.Add(product.LoadCoverAsync);
            grid.Children.Add(product.card);
        }
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { selection.all, selection.clear } };
        selection.all.Click += selection.SelectAll;
        selection.clear.Click += selection.ClearAll;
        var content = new StackPanel { Spacing = 10 };
        // The retry note appears only for a continuation that has already been resumed. A
        // continuation with resumeCount 0 shows no note.
        if (continuation && resumeCount > 0) content.Children.Add(Text($"这个批次已重试 {resumeCount} 次；只列出仍可重试的颜色。", 12));
        content.Children.Add(buttons);
        content.Children.Add(grid);
        content.Children.Add(selection.totals);
        var dialog = selection.dialog = MatchConfirmation(continuation ? "重试失败的颜色" : "选择要生成的商品颜色", Scroll(content), "确认生成");
        dialog.Opened += selection.StartCovers;
        dialog.Closed += selection.StopCovers;
        // Ticking raises Checked, which adds the id and refreshes the totals.
        foreach (var check in preselected) check.IsChecked = true;
        // This runs even when nothing was pre-ticked, so the totals text is filled from its empty
        // start.
        selection.UpdateTotals();
        return dialog;
    }
}
