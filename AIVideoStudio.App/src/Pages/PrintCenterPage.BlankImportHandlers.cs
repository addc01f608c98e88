/*
 * Event handlers and small binding helpers behind two modal dialogs on the print center page: a
 * blank-garment supplier import console and a design library browser. The import handlers steer a
 * shared import session through analyze, review and upload by its phase and last run phase, then
 * redraw through ShowStyle, RefreshRows and ShowPhase. The entry and control classes bind single
 * styles and images to their checkboxes, usage pickers and color boxes, writing edits straight
 * into the model objects and re-rendering through the owning console. The design library part
 * holds that dialog's state and paints tabs, buttons, selection checks, thumbnails, empty states
 * and layered Escape handling from it.
 */
using System.Text.Json;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage : Page
{
    private sealed partial class BlankImportConsole
    {
        /// <summary>
        /// Marks the current style as selected and selects exactly those of its images that
        /// SupplierImportPolicy.IsAnalyzable accepts, clearing the rest, then redraws the style and
        /// its row.
        /// </summary>
        internal void SelectAnalyzableImages(object sender, RoutedEventArgs e)
        {
            // With no style on screen there is nothing to select.
            if (currentStyle == null) return;
            currentStyle.Selected = true;
            foreach (var image in currentStyle.Images)
                image.Selected = SupplierImportPolicy.IsAnalyzable(image);
            // While rendering is true, StyleSelection ignores Checked and Unchecked, so checkboxes
            // set by ShowStyle do not write back into style.Selected. The finally block clears the flag
            // even if ShowStyle throws.
            rendering = true;
            try { ShowStyle(currentStyle); }
            finally { rendering = false; }
            // The row is refreshed after the flag is cleared, so it reflects the new image
            // selection.
            RefreshStyleRow(currentStyle);
        }
        /// <summary>
        /// Deselects every image of the current style but leaves style.Selected as it is; rendering
        /// is guarded the same way as in SelectAnalyzableImages.
        /// </summary>
        internal void ClearImageSelection(object sender, RoutedEventArgs e)
        {
            if (currentStyle == null) return;
            foreach (var image in currentStyle.Images) image.Selected = false;
            rendering = true;
            try { ShowStyle(currentStyle); }
            finally { rendering = false; }
            RefreshStyleRow(currentStyle);
        }
        /// <summary>
        /// Wraps fire-and-forget work started from button clicks so its exception is caught here:
        /// the message goes into reviewStatus and the phase view is redrawn.
        /// </summary>
        internal async Task GuardAsync(Func<Task> action)
        {
            try { await action(); }
            catch (Exception exception)
            {
                // If the dialog has already closed, the failure is dropped without touching its
                // controls.
                if (page._blankImportDialog == null) return;
                reviewStatus!.Text = exception.Message;
                ShowPhase();
            }
        }
        /// <summary>
        /// Each tick redraws the phase view, so progress of a running session appears without other
        /// events.
        /// </summary>
        internal void TimerTick(object sender, object e)
        {
            ShowPhase();
        }
        internal void StopClicked(object sender, RoutedEventArgs e)
        {
            session.Stop();
            ShowPhase();
        }
        /// <summary>
        /// Closing while idle releases and disposes the session; in any other phase the session
        /// stays alive after the dialog closes.
        /// </summary>
        internal void CloseButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            if (session.Phase == BlankImportPhase.Idle)
            {
                _blankImportSession = null;
                session.Dispose();
            }
        }
        internal void PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Cancelling keeps the dialog open, since analysis and saving report their progress
            // inside it.
            args.Cancel = true;
            // Idle, or a failed or stopped run that never reached uploading, restarts the earlier
            // step through AnalyzeAsync. A run that failed or stopped during upload, or one waiting in
            // review, retries the save instead.
            if (session.Phase == BlankImportPhase.Idle || (session.Phase is BlankImportPhase.PrintFailed or BlankImportPhase.Stopped && session.LastRunPhase != BlankImportPhase.Uploading))
            {
                _ = GuardAsync(AnalyzeAsync);
                return;
            }
            // Reached only when the first test failed, so a failed or stopped run here is one
            // whose last run phase was Uploading; other phases do nothing.
            if (session.Phase is BlankImportPhase.ReviewingPrint or BlankImportPhase.PrintFailed or BlankImportPhase.Stopped)
                _ = GuardAsync(SaveAsync);
        }
        internal void DialogClosed(ContentDialog sender, ContentDialogClosedEventArgs args)
        {
            // Clearing _blankImportDialog is the signal GuardAsync and SaveAsync check to stop
            // touching the closed dialog.
            page._blankImportTimer?.Stop();
            page._blankImportTimer = null;
            page._blankImportDialog = null;
            if (session.Phase == BlankImportPhase.Idle && !session.Running)
            {
                // The shared reference is cleared only if it still points at this session, so a
                // newer session is not dropped.
                if (ReferenceEquals(_blankImportSession, session)) _blankImportSession = null;
                session.Dispose();
            }
        }
        /// <summary>
        /// Uploads the selected styles that still have at least one selected image; on success it
        /// shows a notice, hides the dialog, reloads the page and releases the session.
        /// </summary>
        internal async Task SaveAsync()
        {
            var client = new CloudPrintCenterClient(Services.HttpClient, Endpoint, Token);
            var styles = session.SelectedStyles.Where(style => style.Selected && style.Images.Any(image => image.Selected)).ToArray();
            // Thrown before any session run starts; GuardAsync shows this message in the review
            // status.
            if (styles.Length == 0) throw new InvalidOperationException("请至少保留一个款式和一张图片后再保存。");
            // Color variants are built for each style before the upload run begins.
            foreach (var style in styles) BlankImportWorkflow.ColorVariants(style);
            var run = session.StartAsync(BlankImportPhase.Uploading, BlankImportPhase.Completed, token => SaveBlankStylesInSessionAsync(client, styles, session, token));
            // Redraws right away so the Uploading phase shows while the run proceeds.
            ShowPhase();
            try
            {
                await run;
            }
            catch
            {
                // A failed run is not rethrown, so GuardAsync never sees it; the view is only
                // redrawn if the dialog is still open.
                if (page._blankImportDialog != null) ShowPhase();
                return;
            }
            // A run that ends in any phase other than Completed, such as after Stop, leaves the
            // dialog and session as they are.
            if (session.Phase != BlankImportPhase.Completed)
                return;
            // If the dialog closed during upload, no notice, reload or cleanup happens here.
            if (page._blankImportDialog == null)
                return;
            page._notice.Message = $"已导入 {styles.Length} 款胚衫，版型和可印区位置可继续编辑。"; page._notice.Severity = InfoBarSeverity.Success; page._notice.IsOpen = true;
            dialog?.Hide();
            await page.Reload();
            page.Render();
            if (ReferenceEquals(_blankImportSession, session)) _blankImportSession = null;
            // _blankImportIdentity is cleared only while it still equals Session.
            if (_blankImportIdentity == Session) _blankImportIdentity = null;
            session.Dispose();
        }
    }
    /// <summary>
    /// Ties a style card to its console; editable decides whether image checkboxes on the card can
    /// be enabled.
    /// </summary>
    private sealed class StyleEntry
    {
        public SupplierImportStyle style = null!;
        public bool editable;
        public BlankImportConsole owner = null!;
    }
    /// <summary>
    /// Handlers for one image's checkbox: each writes image.Selected, then redraws the card's style
    /// and all rows.
    /// </summary>
    private sealed class ImageEntry
    {
        public SupplierImportImage image = null!;
        public StyleEntry card = null!;
        internal void Select(object sender, RoutedEventArgs e)
        {
            image.Selected = true;
            card.owner.ShowStyle(card.style);
            card.owner.RefreshRows();
        }
        internal void Deselect(object sender, RoutedEventArgs e)
        {
            image.Selected = false;
            card.owner.ShowStyle(card.style);
            card.owner.RefreshRows();
        }
    }
    /// <summary>
    /// Controls for one image in the review view, with handlers that write user edits into
    /// entry.image.
    /// </summary>
    private sealed class ImageControls
    {
        public Image preview = null!;
        public ComboBox usage = null!;
        public CheckBox check = null!;
        public TextBox color = null!;
        public ImageEntry entry = null!;
        internal async void LoadPreview(object sender, RoutedEventArgs e)
        {
            try
            {
                // The preview is requested at 240 and uses the page's lifetime token; cancellation
                // or any load failure leaves the preview empty.
                preview.Source = await LocalBitmap.LoadAsync(entry.image.Path, 240, entry.card.owner.page._life.Token);
            }
            catch (OperationCanceledException) { }
            catch { }
        }
        internal void UsageChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 and 2 are front and back product source images, 3 to 5 are size chart,
            // composition label and color collection, all stored as CLOUD; any other index,
            // including 0 or -1 for no selection, becomes UNKNOWN, OTHER and AUTO.
            switch (usage.SelectedIndex)
            {
                case 1:
                    entry.image.View = "FRONT";
                    entry.image.Kind = "PRODUCT_SOURCE";
                    entry.image.StorageDisposition = "CLOUD";
                    break;
                case 2:
                    entry.image.View = "BACK";
                    entry.image.Kind = "PRODUCT_SOURCE";
                    entry.image.StorageDisposition = "CLOUD";
                    break;
                case 3:
                    entry.image.View = "UNKNOWN";
                    entry.image.Kind = "SIZE_CHART";
                    entry.image.StorageDisposition = "CLOUD";
                    break;
                case 4:
                    entry.image.View = "UNKNOWN";
                    entry.image.Kind = "COMPOSITION_LABEL";
                    entry.image.StorageDisposition = "CLOUD";
                    break;
                case 5:
                    entry.image.View = "UNKNOWN";
                    entry.image.Kind = "COLOR_COLLECTION";
                    entry.image.StorageDisposition = "CLOUD";
                    break;
                default:
                    entry.image.View = "UNKNOWN";
                    entry.image.Kind = "OTHER";
                    entry.image.StorageDisposition = "AUTO";
                    break;
            }
            // After the usage changes, the checkbox is enabled only for an editable card whose
            // image is still analyzable; a disabled checkbox also forces the image out of the
            // selection.
            check.IsEnabled = entry.card.editable && SupplierImportPolicy.IsAnalyzable(entry.image);
            if (!check.IsEnabled)
                entry.image.Selected = false;
            entry.card.owner.ShowStyle(entry.card.style);
            entry.card.owner.RefreshRows();
        }
        internal void ColorChanged(object sender, TextChangedEventArgs e)
        {
            // Stores trimmed text and refreshes rows only, so the style view is not rebuilt on
            // each keystroke.
            entry.image.Color = color.Text.Trim();
            entry.card.owner.RefreshRows();
        }
    }
    /// <summary>
    /// Checkbox handlers for a whole style, writing style.Selected and redrawing.
    /// </summary>
    private sealed class StyleSelection
    {
        public SupplierImportStyle style = null!;
        public BlankImportConsole owner = null!;
        internal void Checked(object sender, RoutedEventArgs e)
        {
            // Ignore changes raised while ShowStyle re-renders the style.
            if (owner.rendering) return;
            style.Selected = true;
            owner.ShowStyle(style);
            owner.RefreshRows();
        }
        internal void Unchecked(object sender, RoutedEventArgs e)
        {
            if (owner.rendering) return;
            style.Selected = false;
            owner.ShowStyle(style);
            owner.RefreshRows();
        }
    }
    private sealed partial class DesignLibraryDialog
    {
        public InfoBar status = null!;
        /// <summary>
        /// Value 1 is the trash view; any other value is treated as the available list.
        /// </summary>
        public int modeIndex;
        public Button availableTab = null!;
        public Button trashTab = null!;
        public ProgressRing progress = null!;
        public bool loading;
        public Button find = null!;
        public TextBox search = null!;
        public Button all = null!;
        /// <summary>
        /// A page holds at most 40 items; RefreshControls treats exactly 40 as a sign a further
        /// page may exist.
        /// </summary>
        public JsonElement[] pageItems = [];
        public Button clear = null!;
        public HashSet<string> selected = [];
        public Button previous = null!;
        public int offset;
        public Button next = null!;
        public Button bulk = null!;
        public PrintCenterPage owner = null!;
        public TextBlock count = null!;
        public TextBlock hint = null!;
        /// <summary>
        /// True while SyncChecks writes IsChecked on the row checkboxes.
        /// </summary>
        public bool syncing;
        public Dictionary<string, CheckBox> rowChecks = [];
        public Dictionary<string, Border> rowCards = [];
        public bool allowClose;
        public ContentDialog dialog = null!;
        public bool confirmOpen;
        public bool previewOpen;
        public Grid confirmLayer = null!;
        public Grid content = null!;
        /// <summary>
        /// Completed once by CloseConfirm with whether the confirm layer was accepted.
        /// </summary>
        public TaskCompletionSource<bool>? confirmResult;
        public Grid root = null!;
        public Grid previewLayer = null!;
        public JsonElement use;
        public bool closed;
        public bool mutated;
        public Dictionary<string, JsonElement> known = [];
        public StackPanel rows = null!;
        public long epoch;
        public ScrollViewer scroll = null!;
        public TextBlock page = null!;
        public Func<string, JsonElement> lookup = null!;

        internal void ShowStatus(string text, InfoBarSeverity severity = InfoBarSeverity.Informational)
        {
            status.Message = text;
            status.Severity = severity;
            // An empty message hides the bar instead of showing a blank one.
            status.IsOpen = text.Length > 0;
        }
        internal void PaintTabs()
        {
            // The active tab gets the highlight: accent for the available tab, amber for the trash
            // tab.
            bool trash = modeIndex == 1;
            availableTab.Background = trash ? Ink(38, 38, 42) : Accent;
            availableTab.Foreground = trash ? Muted : Ink(24, 24, 28);
            availableTab.BorderBrush = trash ? Line : Accent;
            trashTab.Background = trash ? Ink(238, 178, 90) : Ink(38, 38, 42);
            trashTab.Foreground = trash ? Ink(38, 30, 18) : Muted;
            trashTab.BorderBrush = trash ? Ink(238, 178, 90) : Line;
        }
        /// <summary>
        /// Derives every button's enabled state and the mode-specific texts from loading, mode,
        /// page, offset and selection, so it is called after any of them change.
        /// </summary>
        internal void RefreshControls()
        {
            PaintTabs();
            progress.IsActive = loading;
            progress.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
            availableTab.IsEnabled = !loading;
            trashTab.IsEnabled = !loading;
            find.IsEnabled = !loading;
            search.IsEnabled = !loading;
            // While loading, every control below is disabled so a second request cannot start.
            all.IsEnabled = !loading && pageItems.Length != 0;
            clear.IsEnabled = !loading && selected.Count > 0;
            previous.IsEnabled = !loading && offset > 0;
            // A full page of 40 enables Next; for example 17 items means this is the last page and
            // Next stays disabled.
            next.IsEnabled = !loading && pageItems.Length == 40;
            // Bulk trash or restore also needs the page's _canDevelop permission.
            bulk.IsEnabled = !loading && selected.Count > 0 && owner._canDevelop;
            bulk.Content = modeIndex == 1 ? "恢复所选" : "移入回收站";
            bulk.Foreground = modeIndex == 1 ? Accent : Ink(238, 126, 126);
            // The count is shown against 100.
            count.Text = $"已选 {selected.Count} / 100";
            hint.Text = modeIndex == 1 ? "恢复后的印花可重新用于开发；已开发的款式不会改变。" : "移入回收站后可随时恢复；已开发的款式和商品快照不会改变。";
            search.PlaceholderText = modeIndex == 1 ? "搜索回收站中的印花" : "搜索印花名称";
        }
        internal void SyncChecks()
        {
            // The flag stays set across the loop so handlers can tell these IsChecked writes apart
            // from user clicks.
            syncing = true;
            foreach (var (id, check) in rowChecks)
            {
                bool isSelected = selected.Contains(id);
                // IsChecked is written only when it differs, so unchanged rows raise no check
                // events.
                if (check.IsChecked != isSelected)
                    check.IsChecked = isSelected;
                // Rows without a card entry still get their checkbox synced but no highlight.
                if (rowCards.TryGetValue(id, out var card))
                {
                    card.BorderBrush = isSelected ? Accent : Line;
                    card.BorderThickness = new Thickness(isSelected ? 1.5 : 1);
                    card.Background = isSelected ? Ink(50, 46, 60) : Surface;
                }
            }
            syncing = false;
        }
        internal Border Thumbnail(string file)
        {
            FrameworkElement child;
            // An empty file name shows a text placeholder instead of loading a photo.
            if (file.Length > 0)
            {
                // Requested at 64 to fit inside the 72-pixel frame after its padding and border,
                // with uniform stretch keeping the aspect ratio.
                var image = owner.Photo(file, 64, null);
                image.Stretch = Stretch.Uniform;
                image.HorizontalAlignment = HorizontalAlignment.Center;
                image.VerticalAlignment = VerticalAlignment.Center;
                child = image;
            }
            else
            {
                var text = Label("无图", 11);
                text.Foreground = Muted;
                text.HorizontalAlignment = HorizontalAlignment.Center;
                text.VerticalAlignment = VerticalAlignment.Center;
                child = text;
            }
            return new Border { Width = 72, Height = 72, Background = Ink(28, 28, 32), BorderBrush = Line, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(8), Padding = new Thickness(4), Child = child, VerticalAlignment = VerticalAlignment.Center };
        }
        internal UIElement EmptyState()
        {
            // Title, hint and badge icon differ between the trash view and an empty search result.
            bool trash = modeIndex == 1;
            var title = Label(trash ? "回收站暂无印花" : "暂无匹配的印花", 15);
            var detail = Quiet(trash ? "移入回收站的印花会保留在这里，可随时恢复。" : "可尝试更换关键词，或先在开发页上传 / AI 生成印花。", 12);
            var badge = new Border
            {
                Width = 52, Height = 52, CornerRadius = new CornerRadius(26), Background = Ink(50, 46, 58), BorderBrush = Line, BorderThickness = new Thickness(1), HorizontalAlignment = HorizontalAlignment.Center,
                Child = new TextBlock { Text = trash ? "♻" : "✦", FontSize = 22, Foreground = trash ? Ink(238, 178, 90) : Accent, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }
            };
            var stack = new StackPanel { Spacing = 8, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            stack.Children.Add(badge);
            stack.Children.Add(title);
            stack.Children.Add(detail);
            return new Border { Background = Ink(40, 40, 44), BorderBrush = Line, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(10), Padding = new Thickness(32), Margin = new Thickness(0, 8, 0, 8), Child = stack };
        }
        internal void CloseClicked(object sender, RoutedEventArgs e)
        {
            // Closing is refused while a request is loading.
            if (loading) return;
            // Flags the close as requested by the user before hiding.
            allowClose = true;
            dialog.Hide();
        }
        internal void EscapeInvoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
        {
            // Escape is always consumed and closes only the topmost layer: the confirm layer
            // first, then the preview, then the dialog unless loading.
            args.Handled = true;
            if (confirmOpen)
            {
                CloseConfirm(false);
                return;
            }
            if (previewOpen)
            {
                ClosePreview();
                return;
            }
            if (!loading)
            {
                allowClose = true;
                dialog.Hide();
            }
        }
        internal void CloseConfirm(bool accepted)
        {
            // Returns early when no confirm is open, so repeated calls complete nothing twice.
            if (!confirmOpen) return;
            confirmOpen = false;
            confirmLayer.Visibility = Visibility.Collapsed;
            confirmLayer.Children.Clear();
            // Re-enables input on the content that the confirm layer had blocked.
            content.IsHitTestVisible = true;
            // The pending result is taken and cleared before completing it, so a waiter resumes
            // once with the answer and a later confirm starts fresh.
            var result = confirmResult;
            confirmResult = null;
            result?.TrySetResult(accepted);
        }
    }
}
