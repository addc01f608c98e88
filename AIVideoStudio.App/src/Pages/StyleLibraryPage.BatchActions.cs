/*
 * Shows one style's batch-outfit records in a dialog and sends the user on to one of four places:
 * a batch workbench, a continuation of the remaining images, the legacy records, or a product
 * page. Batch ids come from the server's progress list and from the local RecipeJournal, merged by
 * ordinal id. The try block stores the user's choice in three locals. After the dialog flag is
 * reset, the finally block acts on at most one of them, and only if the page lifetime token is not
 * cancelled.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Windows.Storage.Pickers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// preferred is the batch id to select first when it is in the list. Otherwise the first entry
    /// is selected.
    /// </summary>
    private async Task ShowBatchActionsAsync(StyleLibraryStyle style, string? preferred)
    {
        // Returns without doing anything while another dialog is open, while the page is busy, or
        // when there is no client. Because of this, two calls cannot run at once.
        if (_dialogOpen || _busy
            || _client is not { } client)
            return;
        // This flag is set before the first await, and the finally block clears it on every exit
        // path.
        _dialogOpen = true;
        var token = _lifetime.Token;
        string? openedProduct = null; var restoreOriginalStyling = false; var legacyHistory = false;
        try
        {
            CheckSession();
            // The journal is loaded off the UI thread. CheckSession runs again after each await,
            // before the results are used.
            var journal = await Task.Run(RecipeJournal.Load, token);
            CheckSession();
            IReadOnlyList<JsonElement> progress;
            // A server that answers 404 or 501 for the batch list is treated as having no batches,
            // so the dialog still shows journal-only ids.
            try { progress = await client.RecipeBatchesAsync(token); CheckSession(); }
            catch (StyleLibraryRequestException exception)
                when (exception.StatusCode is HttpStatusCode.NotFound
                    or HttpStatusCode.NotImplemented)
            { progress = Array.Empty<JsonElement>(); }
            var scoped = GroupStyleBatchProgress.ForStyle(progress, style.StyleId);
            // Server ids come first, then journal ids for this style. Distinct keeps the first
            // copy of each, so a batch the server knows appears once, in server order.
            var ids = scoped.Select(x => StyleLibraryPage.BatchText(x, "batch_id"))
                .Concat(journal.Where(x => x.SourceStyleId == style.StyleId).Select(x => x.BatchId))
                .Distinct(StringComparer.Ordinal).ToArray();
            var combo = new ComboBox { Header = "批量搭配批次", HorizontalAlignment = HorizontalAlignment.Stretch };
            foreach (var id in ids)
            {
                var record = scoped.FirstOrDefault(x => StyleLibraryPage.BatchText(x, "batch_id") == id);
                // Ids that only the journal has find no object here. They are labelled as pending
                // confirmation, with no group, phase or count.
                var label = record.ValueKind == JsonValueKind.Object
                    ? $"{StyleLibraryPage.BatchText(record, "group_name")} · {StyleLibraryPage.RecipePhase(record)} · {StyleLibraryPage.BatchNumber(record, "generate_count")} 张"
                    : "提交结果待确认";
                // Only the first eight characters of the id are shown, or fewer for a shorter id.
                // The full id stays in Tag.
                combo.Items.Add(new ComboBoxItem { Content = label + " · " + id[..Math.Min(8, id.Length)], Tag = id });
            }
            combo.SelectedItem = combo.Items.OfType<ComboBoxItem>().FirstOrDefault(item => (item.Tag as string) == preferred) ?? combo.Items.OfType<ComboBoxItem>().FirstOrDefault();
            var legacy = new Button { Content = "查看旧批量生成记录" };
            var panel = new StackPanel { Spacing = 12 };
            panel.Children.Add(combo);
            panel.Children.Add(StyleLibraryPage.Text("先生成代表样图，余量等待你查看真实图片并明确放行。单品精修可从结果打开商品。", 13));
            panel.Children.Add(legacy);
            if (ids.Length == 0) panel.Children.Add(StyleLibraryPage.Text("暂无新批量搭配记录。旧流程记录仍可从下方查看。", 13));
            Microsoft.UI.Xaml.Controls.ContentDialog select = MatchConfirmation($"批量搭配记录 · {style.Name}", panel, "查看所选批次");
            // The primary button closes; the secondary one opens the selected batch, or starts
            // the first one when there are no ids.
            select.PrimaryButtonText = "关闭"; if (ids.Length == 0) select.SecondaryButtonText = "新建批量搭配";
            // Hiding the dialog from this button does not give a Secondary result, so the code
            // below returns and the finally block opens the legacy records.
            legacy.Click += (_, _) => { legacyHistory = true; select.Hide(); };
            if (await select.ShowAsync() != ContentDialogResult.Secondary)
                return;
            CheckSession();
            // Without a batch the finally block starts one with the style applied to a group.
            if (combo.SelectedItem is not ComboBoxItem { Tag: string chosen }
                || string.IsNullOrWhiteSpace(chosen))
            { restoreOriginalStyling = ids.Length == 0; return; }
            // A journal entry means this client submitted the batch itself, so its stored request
            // can be checked against the server.
            var continuation = journal.FirstOrDefault(x => x.BatchId == chosen);
            var setupVersion = StylingBatchReview.Number(
                scoped.FirstOrDefault(x => BatchText(x, "batch_id") == chosen), "workflow_version");
            // Version 2 wins if any one source reports it. For example, server 1 and journal 2
            // become 2.
            if (RecipeJournal.KnownWorkflowVersion(chosen) == 2 || setupVersion == 2
                || continuation?.Request().EffectiveWorkflowVersion == 2) setupVersion = 2;
            if (continuation is not null)
            {
                var submitted = continuation.Request().EffectiveWorkflowVersion;
                // A server version of 0 is taken as unknown and the journal's version is used. Any
                // other mismatch aborts, for example server 2 against journal 1.
                if (setupVersion != 0 && setupVersion != submitted)
                    throw new InvalidOperationException("原批次与本地提交版本不一致，请保留原编号联系管理员。");
                setupVersion = submitted;
            }
            if (setupVersion == 2) RecipeJournal.RememberWorkflowVersion(chosen, 2);
            // Each pass reopens the workbench. The loop ends when a product is opened, legacy
            // history is asked for, or no continuation is requested.
            while (!token.IsCancellationRequested)
            {
                (bool ResearchContinuation, bool LegacyHistory, string? Product, int Version) startup = await ShowRecipeBatchWorkbenchAsync(style, chosen, setupVersion, continuation, token);
                setupVersion = startup.Version;
                if (startup.Product is not null) { openedProduct = startup.Product; break; }
                // Here a legacy request from the workbench sets restoreOriginalStyling, so the
                // finally block applies the style group instead of showing records.
                if (startup.LegacyHistory) { restoreOriginalStyling = true; break; }
                if (!startup.ResearchContinuation) break;
                var preview = await client.PreviewRecipeContinuationAsync(chosen, token);
                CheckSession();
                StylingBatchReview.ValidateContinuationPreview(preview, setupVersion);
                var selected = new HashSet<string>(StringComparer.Ordinal);
                var continueDialog = BatchSelectionDialog(preview, selected, true, true, StyleLibraryPage.BatchNumber(preview, "resume_count"), false);
                var continueResult = await continueDialog.ShowAsync();
                // If the selection dialog is cancelled, or nothing is selected, the code goes back
                // to the workbench without sending anything.
                if (continueResult != ContentDialogResult.Secondary) continue;
                CheckSession();
                // The ids are sorted so that the same selection always serialises the same way.
                var continuingIds = selected.OrderBy(x => x, StringComparer.Ordinal).ToArray();
                if (continuingIds.Length == 0) continue;
                // The retry key is the SHA-256 hex of the preview fingerprint plus the JSON id
                // array. Resubmitting the same preview and selection gives the same key.
                var previewFingerprint = StyleLibraryPage.BatchText(preview, "fingerprint"); var retryKeySeed = previewFingerprint + JsonSerializer.Serialize(continuingIds); var retryKey = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(retryKeySeed)));
                // A failed continuation is shown in Status, and the loop returns to the workbench
                // instead of leaving the method.
                try { await client.ContinueRecipeBatchAsync(chosen, retryKey, previewFingerprint, continuingIds, token); CheckSession(); }
                catch (Exception exception) when (exception is not OperationCanceledException)
                { Status.Text = exception.Message + "；请续查原批次，保留原重试编号。"; }
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception exception)
        { Status.Text = exception.Message + "；请保留原批次查询。"; }
        finally
        {
            _dialogOpen = false;
            // The progress refresh is started without being awaited, so the follow-up action below
            // does not wait for it.
            _ = RefreshBatchProgressAsync();
            // The order of the checks decides which action runs: legacy records first, then
            // applying the style group, then opening the product page.
            if (!token.IsCancellationRequested)
            {
                if (legacyHistory) await ShowRecipeBatchRecordsRecoverable(style);
                else if (restoreOriginalStyling)
                {
                    await ApplyStyleGroupAsync(style, default, "intrinsic_grade", "ALL");
                }
                else if (openedProduct is not null) App.ViewModel?.RequestNavigation($"garment:{Uri.EscapeDataString(openedProduct)}");
            }
        }
    }
}
