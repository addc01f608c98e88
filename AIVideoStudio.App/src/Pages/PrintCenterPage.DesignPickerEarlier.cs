/*
 * Event handlers and small helper classes for the print center's design picker dialog and its job
 * list. Opening, searching, paging and trash actions reset or adjust the picker's selection and
 * offset, then call Load, which fetches one page of 40 designs and renders it. A shared loading
 * flag blocks overlapping actions. An epoch counter makes a response drop its result when a newer
 * load started or the dialog closed in the meantime. Use handlers fetch the design again before
 * accepting it, then set use and allowClose so the dialog can hide. Job helpers act directly on
 * the owning page and replace its current design.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage : Page
{
    private sealed partial class DesignPicker
    {
        /// <summary>
        /// Starts a fresh listing by clearing the selection and known ids and loading from offset
        /// zero; it is ignored while a load or trash change is running.
        /// </summary>
        internal async void Open_Click(object sender, RoutedEventArgs e)
        {
            if (loading) return;
            selected.Clear(); known.Clear(); offset = 0; Msg("", InfoBarSeverity.Informational);
            await Load();
        }

        /// <summary>
        /// Only Enter starts a search, and the key is marked handled even when a load blocks the
        /// search.
        /// </summary>
        internal async void Search_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key != VirtualKey.Enter) return;
            e.Handled = true;
            if (loading) return;
            selected.Clear(); known.Clear(); offset = 0; Msg("", InfoBarSeverity.Informational);
            await Load();
        }

        /// <summary>
        /// Steps back one page of 40, clamped at zero: offset 40 becomes 0 and 0 stays 0. The
        /// selection is kept across pages.
        /// </summary>
        internal async void Previous_Click(object sender, RoutedEventArgs e) { if (loading) return; offset = Math.Max(0, offset - 40); Msg("", InfoBarSeverity.Informational); await Load(); }

        /// <summary>
        /// Advances by 40 with no upper bound, so a page past the end loads with zero items.
        /// </summary>
        internal async void Next_Click(object sender, RoutedEventArgs e) { if (loading) return; offset += 40; Msg("", InfoBarSeverity.Informational); await Load(); }

        /// <summary>
        /// Closing is checked in order: an open confirmation is dismissed first, then an open
        /// preview, and each cancels this close. While loading, closing is blocked unless a Use
        /// handler set allowClose or the dialog tag is probe-close.
        /// </summary>
        internal void Dialog_Closing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            if (confirmOpen) { args.Cancel = true; ConfirmClose(false); return; }
            if (previewOpen) { args.Cancel = true; ClosePreview(); return; }
            if (loading && !allowClose && !Equals(dialog.Tag, "probe-close")) args.Cancel = true;
        }

        /// <summary>
        /// Buttons runs before the first Load so the controls match the current state at once.
        /// Focus is skipped if the dialog closed during the await.
        /// </summary>
        internal async void Dialog_Opened(ContentDialog sender, ContentDialogOpenedEventArgs e)
        {
            Buttons();
            await Load();
            if (!closed) search.Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// Bumping epoch here makes any running Load drop its result, because the epoch it captured
        /// no longer matches.
        /// </summary>
        internal void Dialog_Closed(ContentDialog sender, ContentDialogClosedEventArgs e) { closed = true; epoch++; }

        internal JsonElement[] CurrentItems() { return pageItems; }

        internal void TrashItems(JsonElement[] items) { ConfirmTrash(items); }

        internal void CancelConfirm() { ConfirmClose(false); }

        /// <summary>
        /// Each call takes a new epoch. After the await, a closed dialog or a changed epoch means a
        /// later action owns the view, so neither Render nor the error view runs. The finally block
        /// clears loading on every path, including that early return.
        /// </summary>
        private async Task Load()
        {
            if (closed || loading) { return; }
            var currentEpoch = ++epoch;
            loading = true;
            Buttons();
            rows.Children.Clear();
            rowChecks.Clear();
            rowCards.Clear();
            rows.Children.Add(Quiet("正在加载印花…"));
            try
            {
                // For example, offset 80 in trash mode with an empty search gives
                // designs?limit=40&offset=80&trash_only=true&q=. The search text is trimmed and
                // escaped.
                var path = $"designs?limit={40}&offset={offset}&trash_only={(modeIndex == 1 ? "true" : "false")}&q={Uri.EscapeDataString(search.Text.Trim())}";
                var response = await owner.Api(path);
                pageItems = TryArray(response, "items");
                if (closed || currentEpoch != epoch) return;
                Render();
                scroll.ChangeView(null, 0, null);
                // The page number is offset / 40 + 1, so offset 80 shows page 3.
                page.Text = $"第 {offset / 40 + 1} 页 · 本页 {pageItems.Length} 个";
            }
            catch (Exception ex)
            {
                if (!closed && currentEpoch == epoch)
                {
                    rows.Children.Clear();
                    rowChecks.Clear();
                    rowCards.Clear();
                    rows.Children.Add(Failed());
                    Msg(ex.Message, InfoBarSeverity.Error);
                }
            }
            finally
            {
                loading = false;
                if (!closed) Buttons();
            }
        }

        /// <summary>
        /// Trashes or restores the given ids and then reloads; an empty array does nothing. On
        /// success the ids leave selected and known, and mutated is set; on failure only the
        /// message is shown. loading is cleared in finally before Load, because Load refuses to run
        /// while it is set.
        /// </summary>
        internal async Task SetTrash(string[] ids, bool restore)
        {
            if (loading || ids.Length == 0) return;
            loading = true; Buttons();
            try { await owner.ChangeDesignTrash(ids, restore); mutated = true; foreach (var id in ids) { selected.Remove(id); known.Remove(id); }
                Msg(restore ? $"已恢复 {ids.Length} 个印花。" : $"已把 {ids.Length} 个印花移入回收站；可随时从“回收站”恢复。", InfoBarSeverity.Success);
            }
            catch (Exception ex) { Msg(ex.Message, InfoBarSeverity.Error); }
            finally { loading = false; Buttons(); }
            await Load();
        }
    }

    /// <summary>
    /// Use handler tied to one design. It fetches the design again by id so that a trashed design
    /// is rejected, and it closes the preview before hiding the dialog.
    /// </summary>
    private sealed class DesignUse
    {
        public JsonElement design;
        public DesignPicker picker;

        internal async void Use_Click(object sender, RoutedEventArgs e)
        {
            if (picker.loading) return;
            picker.loading = true;
            picker.Buttons();
            try
            {
                var fresh = await picker.owner.Api($"designs/{Uri.EscapeDataString(S(design, "id"))}");
                if (!UsableDesign(fresh)) throw new InvalidOperationException("该印花已移入回收站，请先恢复。");
                // allowClose lets Dialog_Closing accept this Hide while loading is still true.
                picker.use = fresh; picker.allowClose = true; picker.ClosePreview(); picker.dialog.Hide();
            }
            catch (Exception ex) { picker.Msg(ex.Message, InfoBarSeverity.Error); }
            finally
            {
                // If the dialog closed during the await, loading and the buttons are left
                // untouched.
                if (!picker.closed)
                {
                    picker.loading = false;
                    picker.Buttons();
                }
            }
        }
    }

    private sealed class DesignItem
    {
        public JsonElement design;
        public DesignPicker picker;

        internal void Preview_Click(object sender, RoutedEventArgs e) { picker.OpenPreview(design); }
    }

    /// <summary>
    /// Holds one row's id, used for selection and API calls, and the checkbox and card whose look
    /// follows that selection.
    /// </summary>
    private sealed class DesignRow
    {
        public string id;
        public CheckBox check;
        public Border card;
        public DesignItem item;

        internal async void Restore_Click(object sender, RoutedEventArgs e)
        {
            if (item.picker.loading) return;
            await item.picker.SetTrash(new[] { id }, true);
        }

        internal async void Use_Click(object sender, RoutedEventArgs e)
        {
            var picker = item.picker;
            if (picker.loading) return;
            picker.loading = true;
            picker.Buttons();
            try
            {
                var fresh = await picker.owner.Api($"designs/{Uri.EscapeDataString(id)}");
                if (!UsableDesign(fresh)) throw new InvalidOperationException("该印花已移入回收站，请先恢复。");
                // As in DesignUse, allowClose is set so the Hide is not cancelled while loading.
                picker.use = fresh; picker.allowClose = true; picker.dialog.Hide();
            }
            catch (Exception ex) { picker.Msg(ex.Message, InfoBarSeverity.Error); }
            finally
            {
                if (!picker.closed)
                {
                    picker.loading = false;
                    picker.Buttons();
                }
            }
        }

        internal async void Trash_Click(object sender, RoutedEventArgs e)
        {
            if (item.picker.loading) return;
            // The row is moved to the trash only when the confirmation returns true.
            if (await item.picker.ConfirmTrash([item.design]))
                await item.picker.SetTrash(new[] { id }, false);
        }

        /// <summary>
        /// Adds the row to the selection, capped at 100 ids; an id that is already selected passes
        /// the cap check. While syncing is set the handler does nothing, and during a load the
        /// check is undone.
        /// </summary>
        internal void Check_Checked(object sender, RoutedEventArgs e)
        {
            var picker = item.picker;
            if (picker.syncing) return;
            if (picker.loading) { check.IsChecked = false; return; }
            if (picker.selected.Count >= 100 && !picker.selected.Contains(id))
            {
                check.IsChecked = false;
                picker.Msg("每批最多选择 100 个印花。", InfoBarSeverity.Warning);
                return;
            }
            picker.selected.Add(id);
            card.BorderBrush = Accent;
            card.BorderThickness = new Thickness(1.5);
            card.Background = Ink(50, 46, 60);
            picker.Buttons();
        }

        /// <summary>
        /// Restores the unselected card look. During a load the handler returns early, so the id
        /// stays in selected while the box shows unchecked.
        /// </summary>
        internal void Check_Unchecked(object sender, RoutedEventArgs e)
        {
            var picker = item.picker;
            if (picker.syncing) return;
            if (picker.loading) return;
            picker.selected.Remove(id);
            card.BorderBrush = Line;
            card.BorderThickness = new Thickness(1);
            card.Background = Surface;
            picker.Buttons();
        }
    }

    /// <summary>
    /// Use button for one job. It reads the job again and accepts its result only when the status
    /// is succeeded.
    /// </summary>
    private sealed class JobUse
    {
        public JsonElement job;
        public Button button;
        public PrintCenterPage owner;

        internal async void Use_Click(object sender, RoutedEventArgs e)
        {
            button.IsEnabled = false;
            try
            {
                var current = await owner.Api("jobs/" + S(job, "id"));
                if (S(current, "status") == "succeeded")
                {
                    var design = PrintJsonExtensions.TryField(current, "result");
                    if (S(design, "status") == "trashed") throw new InvalidOperationException("此印花已移入回收站，请先从素材管理恢复。");
                    // When the page's _canDesignTrash flag is set, the design is fetched again by
                    // id and checked once more.
                    if (owner._canDesignTrash)
                    {
                        design = await owner.Api("designs/" + Uri.EscapeDataString(S(design, "id")));
                        if (!UsableDesign(design)) throw new InvalidOperationException("此印花已移入回收站，请先恢复。");
                    }
                    // RememberEdit runs before the swap. Width, offset and center reset to 24, 8
                    // and 0 only when the design id differs, so choosing the same design again
                    // keeps its placement.
                    var changed = S(owner._design, "id") != S(design, "id");
                    owner.RememberEdit();
                    if (changed)
                    {
                        owner._width = 24;
                        owner._offset = 8;
                        owner._center = 0;
                    }
                    owner._design = design;
                    owner.ChangedDevelopment();
                    owner.SaveFace();
                    button.Content = "已选中此印花";
                }
                else
                {
                    // Any other status shows the status and error text on the button itself.
                    button.Content = S(current, "status") + " · " + S(current, "error");
                }
            }
            catch (Exception ex) { button.Content = ex.Message; }
            finally { button.IsEnabled = true; }
        }
    }

    /// <summary>
    /// Resubmits the page's pending job request, parsed from its stored JSON text, and reports the
    /// outcome on the retry button.
    /// </summary>
    private sealed class JobRetry
    {
        public Button retry;
        public PrintCenterPage owner;

        internal async void Retry_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                retry.IsEnabled = false;
                await owner.Api("jobs", JsonSerializer.Deserialize<JsonElement>(owner._pendingRequest));
                retry.Content = "原任务已确认，请重新刷新列表";
            }
            catch (Exception ex) { retry.Content = ex.Message; }
            finally { retry.IsEnabled = true; }
        }
    }

    private sealed partial class SaveStyle
    {
        public PrintCenterPage owner;
        public ComboBox groups;
        public TextBox name;
        public TextBlock result;
        public Func<Task> reload;

        /// <summary>
        /// Both methods switch the owning page to a named view, styles or confirm.
        /// </summary>
        internal Task ShowStyles() { return owner.Show("styles"); }

        internal Task ShowConfirm() { return owner.Show("confirm"); }
    }
}
