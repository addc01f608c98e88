using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    sealed partial class RecipeBatchSession
    {
        internal async Task RefreshAsync(bool resume)
        {
            // Bitwise | evaluates every flag without short-circuiting; any busy or armed state, or
            // a closed session, drops the refresh so two requests never overlap.
            if (closed | loading | submitting | armed | stopArmed) return;
            loading = true;
            // Cleared before the await so approval cannot act on the previous snapshot while the
            // new one is in flight or if it fails.
            snapshotVerified = false;
            approve.IsEnabled = false;
            refresh.IsEnabled = false;
            try
            {
                JsonElement snapshot = await client.RecipeBatchAsync(batch, ct);
                page.CheckSession();
                // The fetched snapshot's workflow version is checked against the one already held,
                // and the result becomes the expected version for the resume check below.
                expectedVersion = StylingBatchReview.ValidateWorkflowVersion(snapshot, expectedVersion);
                // The journal is acknowledged only after validation, so an entry is marked seen
                // only for a snapshot that passed the version check.
                page.RecipeJournal.Acknowledge(batch, expectedVersion);
                if (resume)
                {
                    snapshot = await client.ResumeRecipeBatchAsync(batch, ct);
                    page.CheckSession();
                    // The resumed snapshot must carry the same version just acknowledged; a
                    // mismatch throws into the general handler and current is left unchanged.
                    StylingBatchReview.ValidateWorkflowVersion(snapshot, expectedVersion);
                }
                // The dialog may have closed during the awaits; touching its controls or the timer
                // after that is skipped.
                if (closed) return;
                current = snapshot;
                snapshotVerified = true;
                resubmit.Visibility = Visibility.Collapsed;
                reuseButton.IsEnabled = true;
                // A resume invalidates earlier result files, so they are dropped before the
                // workbench is rebuilt.
                if (resume) resultFiles.Clear();
                approve.Visibility = Visibility.Visible;
                StylingBatchWorkbench workbench = StylingBatchWorkbench.From(snapshot);
                view.ShowBatch(snapshot, workbench);
                JsonElement[] items = StylingBatchReview.Items(snapshot);
                HashSet<string> ids = StylingBatchReview.SampleIds(snapshot).ToHashSet(StringComparer.Ordinal);
                JsonElement[] samples = items.Where(item => ids.Contains(GroupStyleSelection.Id(item))).ToArray();
                // Cards for samples no longer in the snapshot are purged from every per-id map so
                // stale versions or failures cannot linger.
                foreach (string stale in sampleCards.Keys.Where(id => !ids.Contains(id)).ToArray())
                {
                    sampleCards.Remove(stale);
                    sampleVersions.Remove(stale);
                    displayed.Remove(stale);
                    failedSamples.Remove(stale);
                }
                var cards = new List<FrameworkElement>();
                foreach (JsonElement item in samples)
                {
                    string id = GroupStyleSelection.Id(item);
                    bool ready = BatchText(item, "state") == "SUCCEEDED" && BatchText(item, "asset_id").Length > 0;
                    // The key changes when the garment changes or when a pending sample gets its
                    // asset, e.g. "g1\npending" becomes "g1\na9", forcing a new card.
                    string key = BatchText(item, "garment_id") + "\n" + (ready ? BatchText(item, "asset_id") : "pending");
                    // An existing card is reused only when its key is unchanged; on resume a card
                    // whose image failed is rebuilt so the load is retried.
                    if (sampleCards.TryGetValue(id, out var card) && card.Item1 == key && (!resume || !failedSamples.Contains(id)))
                    {
                        card.Item3.Text = GroupStyleSelection.Color(item) + " · " + RecipeItemState(item);
                        if (!ready) card.Item4.Text = RecipeItemState(item);
                        card.Item5.Text = StylingBatchReview.SourceIssue(item);
                        card.Item5.Visibility = card.Item5.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
                        cards.Add(card.Item2);
                        continue;
                    }
                    // Each rebuilt card gets a fresh version number; LoadSample receives it so a
                    // late load for an older card can be told apart from the current one.
                    int sampleVersion = ++imageVersion;
                    sampleVersions[id] = sampleVersion;
                    displayed.Remove(id);
                    failedSamples.Remove(id);
                    FrameworkElement element = RecipeSampleCard(item, out Image image, out TextBlock status, out Button retry, out TextBlock caption, out TextBlock issue);
                    string state = BatchText(item, "state");
                    sampleCards[id] = (key, element, caption, status, issue);
                    cards.Add(element);
                    if (state == "SUCCEEDED" && BatchText(item, "asset_id").Length > 0) LoadSample(item, image, status, retry, sampleVersion);
                }
                // Recomputed from the remaining failures after stale and rebuilt ids were removed.
                imageFailed = failedSamples.Count > 0;
                if (samples.Length == 0)
                {
                    samplePanel.Children.Clear();
                    samplePanel.Children.Add(Text("尚未收到样图记录，请续查原批次。", 13));
                }
                else
                {
                    RecipeSyncCards(samplePanel, cards);
                }
                ShowWorkbench(workbench, resume);
                UpdateImageStatus();
                view.Reflow();
                // Polling continues only while the workbench reports the batch still in progress.
                if (workbench.ShouldPoll) timer.Start();
                else timer.Stop();
            }
            catch (StyleLibraryRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound && draft != null)
            {
                // A 404 means the batch was never recorded. A stored quote is preferred; otherwise
                // a quote is rebuilt only for workflow version 1, and any other version leaves it
                // null.
                StylingBatchQuote quote = draft.Quote ?? (draft.Request().EffectiveWorkflowVersion == 1 ? StylingBatchReview.Quote(draft.SelectedSelectionIds.Length, draft.SampleCount, 0) : null);
                summary.Text = quote != null
                    ? $"原批次尚未查到受理记录。固定编号已保存。\n原选择 {quote.Total} 张，本次仅样图 {quote.Samples} 张 · ¥{(decimal)quote.SampleCostCent / 100:0.00}；余量 ¥{(decimal)quote.RemainingCostCent / 100:0.00} 暂缓。"
                    : "原批次尚未查到受理记录，且本地原报价不完整。请保留原编号继续查询，不能按未知费用重新提交。";
                // Without a known quote, resubmitting is disabled so the batch is never sent at an
                // unknown cost.
                resubmit.IsEnabled = quote != null;
                message.Text = "刷新会继续查询原编号；明确继续提交时也只使用同一编号和原始配方。";
                resubmit.Visibility = Visibility.Visible;
                approve.Visibility = Visibility.Collapsed;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                if (!closed) message.Text = ex.Message + "；保留原批次，不重新生成。";
            }
            finally
            {
                // Always reset so later refreshes are not blocked, even after cancellation or
                // failure.
                loading = false;
                if (!closed)
                {
                    refresh.IsEnabled = true;
                    UpdateActions();
                }
            }
        }

#if false // second copies of the viewers: LoadSampleImageAsync and LoadResultImageAsync (StyleLibraryPage.RecipeSessionActions.cs) open a shown sample or result on a double tap
        void AttachSampleViewer(UIElement image, UIElement fallback, string path)
        {
            image.DoubleTapped += (_, args) =>
            {
                args.Handled = true;
                if (IsActive()) _ = ImageViewer.ShowAsync(page.XamlRoot, path, null);
            };
            fallback.DoubleTapped += (_, args) =>
            {
                args.Handled = true;
                if (IsActive()) _ = ImageViewer.ShowAsync(page.XamlRoot, path, null);
            };
        }

        void AttachResultViewer(UIElement element, string path)
        {
            element.DoubleTapped += (_, args) =>
            {
                args.Handled = true;
                if (IsActive()) _ = ImageViewer.ShowAsync(page.XamlRoot, path, null);
            };
        }
#endif

        static Func<string, bool> NotSelected(HashSet<string> selected) => id => !selected.Contains(id);

        RoutedEventHandler ChooseGarment(string garmentId) => (_, _) =>
        {
            // Non-short-circuit | on the busy flags; the garment can only change while nothing is
            // pending and the session is active.
            if (submitting | armed | stopArmed | loading || !IsActive()) return;
            garment = garmentId;
            dialog.Hide();
        };

        RoutedEventHandler LoadCoverOnce(JsonElement item, Image image, TextBlock placeholder)
        {
            // Per-handler flag that stops repeated events from starting overlapping cover loads
            // for the same image.
            bool coverLoading = false;
            return async (_, _) =>
            {
                // No load is started once an image is already set, the session is closed, or image
                // loading was cancelled.
                if (coverLoading || image.Source != null || closed || imageToken.IsCancellationRequested) return;
                coverLoading = true;
                try
                {
                    await page.LoadBatchProductCoverAsync(item, image, placeholder, Text("", 11), imageToken, coverGate);
                }
                finally
                {
                    coverLoading = false;
                }
            };
        }
    }

#if false // second copy of the recipe settings dialog's handlers: ConfigureRecipeSettingsAsync (StyleLibraryPage.RecipeConfiguration.cs) hooks and unhooks its own
    void AttachRecipeBatchDialog(ContentDialog dialog, XamlRoot xamlRoot, RecipeBatchSettingsView view, BatchPersonSelector person, StyleLibraryStyle style)
    {
        void Resize()
        {
            // Sizes are clamped to at least 1 so a tiny or zero-sized root never yields zero or
            // negative dimensions.
            dialog.MaxHeight = Math.Max(1, xamlRoot.Size.Height - 48);
            view.Root.Width = Math.Min(1180, Math.Max(1, xamlRoot.Size.Width - 96));
            view.Root.Height = Math.Min(820, Math.Max(1, xamlRoot.Size.Height - 252));
        }
        xamlRoot.Changed += (_, _) => Resize();
        dialog.Opened += (_, _) => { _activeDialog = dialog; Resize(); view.Activate(); };
        dialog.Closed += (_, _) => view.Deactivate();
        // Validation runs before the dialog closes; setting Cancel keeps it open with the error
        // shown.
        dialog.PrimaryButtonClick += (_, args) =>
        {
            try
            {
                CheckSession();
                if (!person.HasUsableModel) throw new InvalidOperationException("请先选择可用的模特原图；上次模特读取失败时可重新读取或明确重选。");
                StylingBatchReview.Validate(view.Request(style.StyleId));
                view.Error.Text = "";
            }
            catch (OperationCanceledException)
            {
                // A cancelled session closes the dialog instead of showing an error.
                args.Cancel = true;
                dialog.Hide();
            }
            catch (Exception ex)
            {
                args.Cancel = true;
                view.Error.Text = ex.Message;
            }
        };
    }
#endif

    static Func<StylingBatchConfirmation, bool> ReplacesOutfit(StyleLibraryStyle style, StyleGeneratedOutfit item) => x => x.SourceStyleId == style.StyleId && x.ReplacesAssetId == item.AssetId;
    Action SaveToJournal(StylingBatchConfirmation prepared) => () => RecipeJournal.Save(prepared);

    /// <summary>
    /// Admins see the managed public list; any failure other than cancellation is logged and yields
    /// an empty list so the page still loads.
    /// </summary>
    async Task<List<PublicStyle>> PublicNamesAsync(CancellationToken ct) { try { return AIVideoStudio.Core.Services.CloudAdmin.IsSignedInAsAdmin(Services.Settings) ? (await _client.PublicManageAsync(ct)).ToList() : (await _client.PublicListAsync(ct)).ToList(); }catch(OperationCanceledException){throw;}catch(Exception ex){Services.Logger.Write("风格库读取公共风格失败："+ex);return new List<PublicStyle>();} }
    /// <summary>
    /// All three lists are awaited before anything is applied, and the UI work is queued on the
    /// dispatcher. The group view is stopped if the selected style disappeared from the list.
    /// </summary>
    async Task LoadAsync(Task<List<StyleLibraryStyle>> stylesTask,Task<List<StyleLibraryStyle>> trashTask,Task<List<PublicStyle>> publicTask,CancellationToken token) { try { var watch=System.Diagnostics.Stopwatch.StartNew(); var styles=await stylesTask; var trash=await trashTask; var publicStyles=await publicTask; token.ThrowIfCancellationRequested(); _=DispatcherQueue.TryEnqueue(() => { ApplyList(styles,token,watch,OnCoherence,styles:true); ApplyList(trash,token,watch,OnTrashCoherence,styles:false); RenderPublic(publicStyles); if(_selected!=null && styles.All(s=>s.StyleId!=_selected.StyleId)) StopGroup(); }); }catch(OperationCanceledException){}catch(Exception ex){Services.Logger.Write("风格库后台列表失败："+ex);} }
    /// <summary>
    /// Assumes _selected is set when called.
    /// </summary>
    bool OnCoherence(StyleLibraryStyle s) => s.StyleId == _selected.StyleId;
}
