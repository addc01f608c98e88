/*
 * Runs a demo-only self-check of the import batch editor and keeps the gallery and
 * material-extraction controls in step with page state. The replay sets the filter, toggle and
 * scope, presses the settings button, and measures the batch panel. It then clicks through
 * select-all, paging, clear, apply and undo, records each outcome as a boolean, and writes two
 * JSON reports under AppPaths.RootDirectory. The gallery helpers share _galleryLayoutRevision and
 * _galleryLayoutCompleted so only the newest scroll restore can run, and arrangement requests
 * collapse into one low-priority dispatcher call. The material helpers turn package and board
 * state into a label and busy flag, which UpdateMaterialActions puts on the buttons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    /// <summary>
    /// Returns false at once outside demo mode. Otherwise it returns true only when all thirteen
    /// checks pass; the non-short-circuit &amp; in the return means each check was already computed
    /// and reported.
    /// </summary>
    async Task<bool> ReplayImportBatchAsync(Grid panel, ComboBox filter, GridView gallery, SupplierImportPlan plan, AppBarToggleButton toggle,
        ImportBatchControls batch, Button next, Expander attributes, AppBarButton settings, Grid editor)
    {
        if (!_demo) return false;
        // Selection flags are snapshotted so that the independence check near the end can confirm
        // batch editing left style and image selection untouched.
        bool[] flags = plan.Styles.Select(s => s.Selected).ToArray();
        bool[] imageFlags = plan.Styles.SelectMany(s => s.Images).Select(i => i.Selected).ToArray();
        filter.SelectedIndex = 3;
        toggle.IsChecked = true;
        batch.Scope.SelectedIndex = 1;
        attributes.IsExpanded = true;
        panel.UpdateLayout();
        ((IInvokeProvider)new AppBarButtonAutomationPeer(settings).GetPattern(PatternInterface.Invoke)).Invoke();
        await Task.Delay(100);
        panel.UpdateLayout();
        Point batchPoint = batch.Apply.TransformToVisual(editor).TransformPoint(new Point(0, 0));
        // Layout passes only when the editor is at least 90 tall, the batch panel is visible and
        // no wider than the window, and Apply sits wholly inside the editor vertically and is at
        // least 30 tall.
        bool batchLayout = editor.ActualHeight >= 90 && batch.Panel.ActualHeight > 0 && batch.Panel.ActualWidth <= panel.XamlRoot.Size.Width &&
            batchPoint.Y >= 0 && batchPoint.Y + batch.Apply.ActualHeight <= editor.ActualHeight && batch.Apply.ActualHeight >= 30;
        await File.WriteAllTextAsync(Path.Combine(AppPaths.RootDirectory, "import-batch-layout-last.json"),
            JsonSerializer.Serialize(new { ok = batchLayout, editorHeight = editor.ActualHeight, applyY = batchPoint.Y, applyHeight = batch.Apply.ActualHeight }));
        ((IInvokeProvider)new AppBarButtonAutomationPeer(settings).GetPattern(PatternInterface.Invoke)).Invoke();
        await Task.Delay(70);
        panel.UpdateLayout();
        // Editable targets are the images routed to REVIEW that SupplierImportBatchEdit.CanEdit
        // accepts. Every other image, with its original values, goes into hidden so the end check
        // can prove it was not changed.
        SupplierImportBatchEntry[] expected = plan.Styles.SelectMany(s => s.Images.Where(i => SupplierImportPolicy.Destination(i) == "REVIEW")
            .Select(i => new SupplierImportBatchEntry(s, i))).Where(SupplierImportBatchEdit.CanEdit).ToArray();
        var hidden = plan.Styles.SelectMany(s => s.Images).Except(expected.Select(e => e.Image)).Select(i => (i, i.Kind, i.StorageDisposition, i.Color, i.View)).ToArray();
        // The page checks assume 16 cards per page. For example, 20 editable images give 16
        // selected on page one and 4 on page two, so 16 or fewer cannot exercise paging.
        if (expected.Length <= 16) throw new InvalidOperationException("Batch replay requires a fixture spanning multiple pages.");
        // First throws if the filtered gallery has no card.
        var loaded = gallery.Items.OfType<StackPanel>().First();
        gallery.SelectedItems.Add(loaded);
        bool selectedFromCard = batch.Selected.Count == 1;
        await ClickAsync(batch.SelectAll);
        // SelectAll must select across pages: batch.Selected holds every expected entry while the
        // gallery shows only its 16 visible cards selected.
        bool allPages = batch.Selected.Count == expected.Length && gallery.SelectedItems.Count == 16;
        await ClickAsync(next);
        bool secondPage = gallery.SelectedItems.Count == expected.Length - 16;
        await ClickAsync(batch.Clear);
        bool cleared = batch.Selected.Count == 0 && gallery.SelectedItems.Count == 0;
        await ClickAsync(batch.SelectAll);
        batch.Kind.SelectedIndex = 3;
        batch.Storage.SelectedIndex = 2;
        // Colour is unchecked and View is at index 0, so this apply should change only Kind and
        // Storage. The check after it expects the fixture's colour and FRONT view to stay.
        bool partial = !batch.ChangeColor.IsChecked.GetValueOrDefault() && batch.View.SelectedIndex == 0;
        await ClickAsync(batch.Apply);
        bool applied = expected.All(e => e.Image.Kind == "DETAIL" && e.Image.StorageDisposition == "CLOUD" && e.Image.Color == "卡其" && e.Image.View == "FRONT") &&
            batch.Selected.Count == 0 && batch.Changes.Count == expected.Length;
        // With the filter still at index 3, the edited images are expected to drop out of the
        // gallery entirely.
        bool filteredAway = gallery.Items.OfType<StackPanel>().Count() == 0;
        await ClickAsync(batch.Undo);
        // Undo must restore the fixture's OTHER kind and AUTO storage and empty the change list.
        bool undo = expected.All(e => e.Image.Kind == "OTHER" && e.Image.StorageDisposition == "AUTO") && batch.Changes.Count == 0;
        await ClickAsync(batch.SelectAll);
        // The second pass leaves Kind and Storage at index 0 and changes only view and colour, so
        // Kind must stay OTHER.
        batch.Kind.SelectedIndex = 0;
        batch.Storage.SelectedIndex = 0;
        batch.View.SelectedIndex = 2;
        batch.ChangeColor.IsChecked = true;
        batch.Color.Text = "黑色";
        await ClickAsync(batch.Apply);
        bool colorView = expected.All(e => e.Image.Color == "黑色" && e.Image.View == "BACK" && e.Image.Kind == "OTHER");
        await ClickAsync(batch.Undo);
        await ClickAsync(batch.SelectAll);
        // Changing the filter is expected to clear the batch selection.
        filter.SelectedIndex = 0;
        bool scopeClears = batch.Selected.Count == 0;
        bool unchangedHidden = hidden.All(e => e.i.Kind == e.Kind && e.i.StorageDisposition == e.StorageDisposition && e.i.Color == e.Color && e.i.View == e.View);
        bool independent = plan.Styles.Select(s => s.Selected).SequenceEqual(flags) && plan.Styles.SelectMany(s => s.Images).Select(i => i.Selected).SequenceEqual(imageFlags);
        // Controls go back to defaults so the replay leaves the page as a user would find it.
        batch.Kind.SelectedIndex = 0;
        batch.Storage.SelectedIndex = 0;
        batch.View.SelectedIndex = 0;
        batch.ChangeColor.IsChecked = false;
        batch.Color.Text = "";
        toggle.IsChecked = false;
        batch.Scope.SelectedIndex = 0;
        panel.UpdateLayout();
        var result = new { ok = batchLayout, expandedHeight = panel.ActualHeight, batchRows = panel.Children.OfType<FrameworkElement>().Select(e => new { type = e.GetType().Name, row = Grid.GetRow(e), height = e.ActualHeight }),
            galleryHeight = gallery.ActualHeight, batchHeight = batch.Panel.ActualHeight, selectedFromCard, allPages, secondPage, cleared, partial, applied, filteredAway, undo, colorView, scopeClears, unchangedHidden, independent };
        await File.WriteAllTextAsync(Path.Combine(AppPaths.RootDirectory, "import-batch-replay-last.json"), JsonSerializer.Serialize(result));
        return batchLayout & selectedFromCard & allPages & secondPage & cleared & partial & applied & filteredAway & undo & colorView & scopeClears & unchangedHidden & independent;
    }

    /// <summary>
    /// Bumping the revision makes any already-queued restore see a mismatch and skip. Detaching the
    /// handler stops a pending one-shot from firing.
    /// </summary>
    void CancelGalleryLayout()
    {
        _galleryLayoutRevision++;
        if (_galleryLayoutCompleted != null)
        {
            GalleryScroll.LayoutUpdated -= _galleryLayoutCompleted;
            _galleryLayoutCompleted = null;
        }
    }

    /// <summary>
    /// Restores the scroll offset once, after the next layout pass. The captured revision, garment
    /// and tab make the queued call do nothing if any of them changed, if the page unloaded, or if
    /// its lifetime was cancelled.
    /// </summary>
    void RestoreGalleryOffsetAfterLayout(double offset)
    {
        CancelGalleryLayout();
        int revision = _galleryLayoutRevision;
        string? garment = _garment;
        int tab = ContentTabs.SelectedIndex;
        EventHandler<object>? completed = null;
        completed = (_, _) =>
        {
            // The handler unsubscribes itself so it runs for one layout pass only.
            GalleryScroll.LayoutUpdated -= completed;
            // The field is cleared only if no newer handler has replaced it.
            if (ReferenceEquals(_galleryLayoutCompleted, completed)) _galleryLayoutCompleted = null;
            DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
            {
                if (!IsLoaded || _lifetime.IsCancellationRequested || revision != _galleryLayoutRevision || garment != _garment || tab != ContentTabs.SelectedIndex) return;
                // The offset is clamped to the new content. For example, 900 with a
                // ScrollableHeight of 600 scrolls to 600, and the view change is not animated.
                GalleryScroll.ChangeView(null, Math.Clamp(offset, 0, GalleryScroll.ScrollableHeight), null, true);
            });
        };
        _galleryLayoutCompleted = completed;
        GalleryScroll.LayoutUpdated += completed;
    }

    void QueueGalleryArrangement()
    {
        // At most one arrangement is queued at a time; repeated calls before it runs are dropped.
        if (_galleryArrangementQueued) return;
        _galleryArrangementQueued = true;
        // If enqueueing fails, the flag is reset so a later call can try again.
        if (!DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            _galleryArrangementQueued = false;
            if (!IsLoaded || _lifetime.IsCancellationRequested || ContentTabs.SelectedIndex == 3) return;
            // The gallery is rearranged only when the current width maps to a different column
            // count. Tab 3 is skipped.
            if (GalleryColumns(GalleryScroll.ActualWidth) != _galleryColumns) ArrangeGallery();
        }))
            _galleryArrangementQueued = false;
    }

    /// <summary>
    /// Height is width times ratio, so width 200 and ratio 1.25 give 250. It is not set for zero
    /// width or a non-finite result, and not when it is already within 0.5.
    /// </summary>
    static void SetGalleryAspectHeight(FrameworkElement element, double width, double ratio)
    {
        double height = width * ratio;
        if (width > 0 && double.IsFinite(height) && (!double.IsFinite(element.Height) || Math.Abs(element.Height - height) > 0.5))
            element.Height = height;
    }

    /// <summary>
    /// True while any package is recognizing, or any entry is in a state other than DRAFT, FAILED
    /// or SUCCEEDED.
    /// </summary>
    bool MaterialsActive => _materialPackages.Any(p => Text(p, "state") == "RECOGNIZING" ||
        MaterialEntries(p).Any(i => Text(i, "state") is not ("DRAFT" or "FAILED" or "SUCCEEDED")));

    (string Label, bool Busy) MaterialActionState(string board)
    {
        // Local in-flight sets take precedence over the package's server state.
        if (_materialRecognizing.Contains(board)) return ("识别中…", true);
        if (_materialSubmitting.Contains(board)) return ("提取中…", true);
        var package = _materialPackages.FirstOrDefault(p => Text(p, "board_id") == board);
        // FirstOrDefault yields a default JsonElement when no package matches, and its ValueKind
        // is not Object.
        if (package.ValueKind != JsonValueKind.Object)
            return (_materialRecognitionFailed.Contains(board) ? "重试识别" : "一键抽取搭配 · 50分", false);
        // A save error recorded under the atlas asset id overrides the ATLAS_READY busy label with
        // a retry.
        if (Text(package, "state") == "ATLAS_READY" && _materialSaveErrors.ContainsKey(Text(package, "atlas_asset_id")))
            return ("重试保存 · 免费", false);
        // Unlisted states fall through to a busy label. FAILED with no entries offers recognition
        // again rather than extraction.
        return Text(package, "state") switch
        {
            "RECOGNIZING" => ("识别中…", true),
            "LOCATING" => ("定位素材中…", true),
            "LOCATION_FAILED" => ("重试提取 · 免费", false),
            "ATLAS_READY" => ("保存中…", true),
            "SUCCEEDED" => ("提取完成", false),
            "FAILED" => (MaterialEntries(package).Length == 0 ? "重试识别" : "重试提取 · 50分", false),
            "READY" or "DRAFT" => ("一键抽取搭配 · 50分", false),
            _ => ("提取中…", true)
        };
    }

    void UpdateMaterialActions()
    {
        foreach (var (board, button) in _materialBoardButtons)
        {
            button.Content = MaterialActionContent(MaterialActionState(board).Label);
            ToolTipService.SetToolTip(button, "点击查看提取进度或管理搭配素材");
            // Only recognition disables a board button; a board that is submitting stays
            // clickable.
            button.IsEnabled = !_materialRecognizing.Contains(board);
        }
        if (_materialExtractionAction == null || _materialPackageId == null) return;
        var package = _materialPackages.FirstOrDefault(p => Text(p, "package_id") == _materialPackageId);
        if (package.ValueKind != JsonValueKind.Object) return;
        var state = MaterialActionState(Text(package, "board_id"));
        bool pendingEntries = MaterialEntries(package).Any(i => Text(i, "state") is "DRAFT" or "FAILED");
        string packageState = Text(package, "state");
        // Offers extraction again when idle and the package either failed, or is READY or DRAFT
        // with draft or failed entries left.
        bool again = !state.Busy && (packageState == "FAILED" || (packageState is "READY" or "DRAFT" && pendingEntries));
        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        content.Children.Add(new SymbolIcon(Symbol.Refresh));
        content.Children.Add(new TextBlock { Text = again ? "再次提取 · 50分" : state.Label, FontSize = 16, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center });
        _materialExtractionAction.Content = content;
        // Disabled while busy and once the completed label is shown.
        _materialExtractionAction.IsEnabled = !state.Busy && state.Label != "提取完成";
        ToolTipService.SetToolTip(_materialExtractionAction, again ? "重新提取整套搭配，提交前确认50分费用" : state.Label);
    }
}
