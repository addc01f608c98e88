/*
 * Backs two dialogs on the style library page with state objects whose fields the page fills in
 * before wiring their handlers. ExtractionSubmitState submits a photo extraction or a style
 * analysis request keyed by a GUID, and records the outcome in its flags for the caller to read
 * after the dialog closes. A submission journal holds the pending request, so a failed or
 * cancelled attempt can continue with the same key. AccessoryDialogState runs rename, remove and
 * reuse through one shared runner that reloads the style afterwards and blocks closing while work
 * is running.
 */
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    private sealed partial class ExtractionSubmitState
    {
        /// <summary>
        /// True only while OnSubmitClick is running, between its start and its finally block.
        /// </summary>
        public bool submitting;
        public StyleLibraryPage page = null!;
        public bool analysis;
        public bool forceRefresh;
        public bool legacy;
        /// <summary>
        /// Holds the pending submission per style. The analysis path reads it back through this
        /// journal, and the extraction path writes it before sending and clears it after.
        /// </summary>
        public StyleAnalysisSubmissionJournal journal = null!;
        public string? retryFromJobId;
        public int analysisPrice;
        public int depthVersion;
        /// <summary>
        /// Outcome flags: quoteChanged means the price must be confirmed again, and submitted means
        /// the request went through. Both are set just before the dialog is allowed to close.
        /// </summary>
        public bool quoteChanged;
        public bool submitted;
        public StyleLibraryStyle style = null!;
        public CloudStyleLibraryClient client = null!;
        /// <summary>
        /// Kept across clicks. On the extraction path, a request left here by a failed attempt is
        /// sent again with its key and photo list, not the current checkbox selection.
        /// </summary>
        public StyleExtractionSubmission? pending;
        public int maxPhotos;
        public ProgressBar batchProgress = null!;
        public TextBlock message = null!;
        public ContentDialog dialog = null!;
        public List<(CheckBox cb, StyleLibraryPhoto p)> options = [];
        public CancellationToken ct;

        public async void OnSubmitClick(object sender, ContentDialogButtonClickEventArgs args)
        {
            // Keeps the dialog open by default. Only the paths that succeed or need a new quote
            // set this back to false.
            args.Cancel = true;
            // The deferral makes the dialog wait for the async work. It is completed in finally on
            // every path.
            var deferral = args.GetDeferral();
            submitting = true;
            dialog.IsPrimaryButtonEnabled = false;
            if (analysis) { page._analysisSubmitting = true; page.UpdateAnalysisButton(); }
            foreach (var (cb, _) in options) cb.IsEnabled = false;
            bool hasOrder = false;
            try
            {
                batchProgress.IsIndeterminate = true;
                message.Text = "正在提交批量请求…";
                ct.ThrowIfCancellationRequested();
                page.CheckSession();
                // The IDs are taken before any await, while the checkboxes are disabled and cannot
                // change.
                var selected = options.Where(o => o.cb.IsChecked == true).Select(o => o.p.PhotoId).ToArray();
                if (analysis)
                    pending = await journal.ReadAsync(style.StyleId, ct);
                hasOrder = pending != null;
                // A new request gets a fresh GUID key. Extraction uses depth version 3 with no
                // price or retry job, while analysis carries the quoted price and retry job ID.
                if (pending == null)
                    pending = new StyleExtractionSubmission(style.StyleId, selected, Guid.NewGuid().ToString(),
                        analysis ? depthVersion : 3,
                        analysis ? analysisPrice : null,
                        analysis ? retryFromJobId : null);
                // The extraction request is written to the journal before the network call, so its
                // key survives a crash or failure. Analysis passes the journal to the client
                // instead.
                if (!analysis)
                    await journal.WriteAsync(pending, ct);
                message.Text = "正在确认提取请求…";
                StyleLibraryStyle updated;
                if (analysis)
                {
                    var analysisResult = await client.SubmitAnalysisAsync(pending, journal, hasOrder, ct,
                        forceRefresh && !hasOrder);
                    ct.ThrowIfCancellationRequested();
                    page.CheckSession();
                    updated = analysisResult.Style;
                    // The server repriced the request. The style is refreshed and pending is
                    // dropped, so the next confirmation builds a new request at the new price, and
                    // the dialog closes with quoteChanged set.
                    if (analysisResult.QuoteChanged)
                    {
                        page.UpdateStyle(updated);
                        pending = null;
                        quoteChanged = true;
                        args.Cancel = false;
                        message.Text = "免费缓存已失效，请重新确认费用。";
                        return;
                    }
                }
                else
                    updated = legacy
                        ? await client.ExtractAsync(style.StyleId, pending.PhotoIds, pending.Key, ct)
                        : await client.ExtractAccessoriesAsync(style.StyleId, pending.PhotoIds, pending.Key, ct);
                ct.ThrowIfCancellationRequested();
                page.CheckSession();
                page.UpdateStyle(updated);
                // Clearing the journal with the same key ends that request's retry cycle.
                if (!analysis)
                    await journal.ClearAsync(style.StyleId, pending.Key, ct);
                submitted = true;
                args.Cancel = false;
            }
            catch (StyleAnalysisQuoteRefreshException ex)
            {
                // Same outcome as the QuoteChanged branch.
                pending = null; quoteChanged = true; args.Cancel = false; message.Text = ex.Message;
            }
            catch (OperationCanceledException) { message.Text = "提交结果需刷新确认，请勿重新创建请求。"; }
            catch (Exception ex)
            {
                var error = ex;
                // Assumes a request may exist. Only the analysis path checks the journal again,
                // and a failed read keeps this assumption.
                hasOrder = true;
                if (analysis) try { pending = await journal.ReadAsync(style.StyleId, ct); hasOrder = pending != null; } catch (Exception) { }
                message.Text = error.Message + (hasOrder ? " 原请求号已保留，继续时只查询原请求。" : " 尚未提交分析，可稍后重新确认。");
            }
            finally
            {
                submitting = false; batchProgress.IsIndeterminate = false;
                if (analysis) { page._analysisSubmitting = false; page.UpdateAnalysisButton(); }
                // The primary button is enabled again only when between 1 and maxPhotos photos are
                // checked.
                dialog.IsPrimaryButtonEnabled = options.Count(o => o.cb.IsChecked == true) > 0 && options.Count(o => o.cb.IsChecked == true) <= maxPhotos;
                deferral.Complete();
            }
        }
    }

    private sealed partial class AccessoryDialogState
    {
        public StyleLibraryPage page = null!; public StyleLibraryItem item = null!; public CancellationToken ct; public CloudStyleLibraryClient client = null!;
        public ContentDialog dialog = null!; public Button reuse = null!; public ComboBox target = null!; public bool working;
        public Button rename = null!, remove = null!; public TextBlock message = null!; public bool removed; public TextBox name = null!;
        public Func<Task>? renameAction; public Func<Task>? reuseAction; public Func<Task>? removeAction;

        public async void OnImportStyleClick(object sender, RoutedEventArgs e)
        {
            // The dialog is hidden first, then the item is imported. The third argument is true
            // for the style import and false for the item import.
            dialog.Hide();
            await page.ImportStylingItemAsync(item, null, true);
        }

        public async void OnImportItemClick(object sender, RoutedEventArgs e)
        {
            dialog.Hide();
            await page.ImportStylingItemAsync(item, null, false);
        }

        /// <summary>
        /// Reuse stays disabled until a target style is selected.
        /// </summary>
        public void OnTargetSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            reuse.IsEnabled = target.SelectedIndex >= 0;
        }

        /// <summary>
        /// Closing is refused while an action runs, unless the token has been cancelled.
        /// </summary>
        public void OnDialogClosing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            args.Cancel = working && !ct.IsCancellationRequested;
        }

        /// <summary>
        /// Runs one action, then reloads the style from the server so the page shows the result. A
        /// cancelled action or a failure is reported in the message text and does not close the
        /// dialog.
        /// </summary>
        public async Task RunAsync(Func<Task> action, string success)
        {
            working = true;
            try
            {
                message.Text = "处理中…";
                await action();
                page.UpdateStyle(await client.GetAsync(item.StyleId, ct));
                // After a removal, no success text is written.
                if (!removed) message.Text = success;
            }
            catch (OperationCanceledException) { message.Text = "处理结果需刷新确认，请稍后刷新。"; }
            catch (Exception ex) { message.Text = ex.Message; }
            finally { working = false; }
        }

        /// <summary>
        /// Each lambda is built on the first click and cached in its field by ??=. The empty
        /// success text clears the message.
        /// </summary>
        public async void OnRenameClick(object sender, RoutedEventArgs e) => await RunAsync(renameAction ??= async () =>
        {
            if (string.IsNullOrWhiteSpace(name.Text)) throw new InvalidOperationException("请输入名称。");
            await client.RenameAccessoryAsync(item.ItemId, name.Text.Trim(), ct);
        }, "");

        public async void OnRemoveClick(object sender, RoutedEventArgs e) => await RunAsync(removeAction ??= async () =>
        {
            await client.RemoveAccessoryAsync(item.ItemId, ct);
            removed = true;
        }, "");

        public async void OnReuseClick(object sender, RoutedEventArgs e) => await RunAsync(reuseAction ??= async () =>
        {
            var selected = target.SelectedItem as ComboBoxItem;
            // The selected item's Tag string is the mode sent to the server. If no item is
            // selected, the action fails with a prompt before any call is made.
            var mode = selected?.Tag as string ?? throw new InvalidOperationException("请选择目标风格。");
            var updated = await client.ReuseAccessoryAsync(item.ItemId, mode, ct);
            // The returned style is shown at once, and RunAsync then loads it again.
            page.UpdateStyle(updated);
        }, "已加入所选风格，不额外收费。");
    }
}
