/*
 * Holds the state of one open recipe batch board and the handlers that redraw it from the latest
 * batch snapshot kept in current. IsActive gates every visible effect on three conditions: the
 * board is open, its token is not cancelled, and the page session still checks out. Async previews
 * and loads therefore end quietly once the board closes. ShowWorkbench rebuilds result cards keyed
 * by item id and reuses a card while its garment-and-asset key is unchanged. UpdateActions derives
 * each button's enabled state from the busy and armed flags. RecipeResultFileAsync caches
 * downloaded results on disk per session.
 */
using System.Text.Json;
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage
{
    /// <summary>The state of one open recipe batch workbench (the board's captured locals).</summary>
    sealed partial class RecipeBatchSession
    {
        public StyleLibraryPage page = null!;
        public CloudStyleMatchClient client = null!;
        public string batch = "";
        /// <summary>
        /// resultVersion is a running counter: each rebuilt result card takes the next value, which
        /// is stored per item in resultVersions and passed to that card's image load.
        /// </summary>
        public int expectedVersion, imageVersion, resultVersion;
        public StylingBatchConfirmation? draft;
        public CancellationToken ct, imageToken;
        /// <summary>
        /// armed and stopArmed mark a pending approve or stop confirmation; UpdateActions treats
        /// either of them, like loading or submitting, as busy.
        /// </summary>
        public bool closed, loading, submitting, armed, stopArmed, retry, reuse, snapshotVerified, imageFailed;
        public string? garment;
        public JsonElement current;
        public HashSet<string> displayed = new(StringComparer.Ordinal), failedSamples = new(StringComparer.Ordinal);
        /// <summary>
        /// Tuple order: card key (garment id, a newline, then the asset id or "pending"), the card
        /// element, its image, its placeholder text and its caption text.
        /// </summary>
        public Dictionary<string, (string, FrameworkElement, Image, TextBlock, TextBlock)> resultCards = new(StringComparer.Ordinal);
        public Dictionary<string, (string, FrameworkElement, TextBlock, TextBlock, TextBlock)> sampleCards = new(StringComparer.Ordinal);
        public Dictionary<string, int> resultVersions = new(StringComparer.Ordinal), sampleVersions = new(StringComparer.Ordinal);
        /// <summary>
        /// Download tasks keyed by asset id, so a finished or running download is shared by later
        /// requests for the same asset.
        /// </summary>
        public Dictionary<string, Task<string>> resultFiles = new(StringComparer.Ordinal);
        /// <summary>
        /// Each gate admits three holders at once.
        /// </summary>
        public SemaphoreSlim coverGate = new(3), resultGate = new(3);
        public RecipeBatchWorkbenchView view = null!;
        public TextBlock summary = null!, message = null!;
        public Grid samplePanel = null!;
        public Button refresh = null!, approve = null!, cancel = null!, resubmit = null!, reuseButton = null!;
        public AppBarButton stop = null!;
        public ContentDialog dialog = null!;
        public DispatcherTimer timer = null!;

        void LoadSample(JsonElement item, Image image, TextBlock note, Button enlarge, int version) => _ = LoadSampleImageAsync(item, version, image, note, enlarge);
        /// <summary>
        /// The viewer opens only while the board is still active.
        /// </summary>
        void ShowPreview(string path) { if (IsActive()) _ = ImageViewer.ShowAsync(page.XamlRoot, path, null); }

        /// <summary>The board is open and the account unchanged.</summary>
        bool IsActive()
        {
            // Closed or cancelled boards return early without calling CheckSession; a CheckSession
            // that throws OperationCanceledException also counts as inactive, while other
            // exceptions propagate.
            if (closed || ct.IsCancellationRequested) return false;
            try { page.CheckSession(); return true; }
            catch (OperationCanceledException) { return false; }
        }

        /// <summary>A result's local file; one download per asset until a resume drops them.</summary>
        Task<string> wte(JsonElement item)
        {
            string asset = BatchText(item, "asset_id");
            // A running or completed task is returned as is, and a faulted or cancelled one is
            // replaced, so the next call after a failure starts a fresh download. The key is the
            // asset id alone.
            if (!resultFiles.TryGetValue(asset, out var file) || file.IsFaulted || file.IsCanceled)
                resultFiles[asset] = file = page.RecipeResultFileAsync(BatchText(item, "garment_id"), asset, imageToken);
            return file;
        }

        /// <summary>Buttons follow the busy and armed flags; an armed confirmation keeps only its own button.</summary>
        void UpdateActions()
        {
            // After close the controls are left untouched.
            if (closed) return;
            UpdateImageStatus();
            bool idle = !(loading | submitting | armed | stopArmed);
            // When the snapshot is unverified, workbench is null, so the CanStop and CanRetry
            // checks below compare null to true and disable Stop and Retry.
            StylingBatchWorkbench? workbench = snapshotVerified ? StylingBatchWorkbench.From(current) : null;
            // While armed, Approve acts as the confirm button and stays enabled unless a submit is
            // running; otherwise it needs an idle board, a verified snapshot and CanApprove over
            // the samples seen so far.
            approve.IsEnabled = armed ? !submitting : idle && snapshotVerified && StylingBatchReview.CanApprove(current, displayed);
            stop.IsEnabled = stopArmed ? !submitting : idle && workbench?.CanStop == true;
            view.Retry.IsEnabled = idle && workbench?.CanRetry == true;
            refresh.IsEnabled = idle;
            reuseButton.IsEnabled = idle && snapshotVerified;
        }

        /// <summary>
        /// A failure message takes priority; otherwise it counts displayed ids that are sample
        /// cards, e.g. 3 of 5 samples shown gives "已显示样图 3 / 5 张", and the text is empty when there
        /// are no sample cards.
        /// </summary>
        void UpdateImageStatus() => view.ImageStatus.Text = imageFailed
            ? $"{failedSamples.Count} 张样图读取失败，请刷新重试；看完全部样图才能放行余量。"
            : sampleCards.Count > 0 ? $"已显示样图 {displayed.Count(sampleCards.ContainsKey)} / {sampleCards.Count} 张" : "";

        /// <summary>The non-sample items under the view's filter; a card is rebuilt only when its garment or asset changed.</summary>
        void ShowWorkbench(StylingBatchWorkbench workbench, bool resume)
        {
            view.Retry.Visibility = workbench.CanRetry ? Visibility.Visible : Visibility.Collapsed;
            JsonElement[] items = StylingBatchReview.Items(current);
            HashSet<string> samples = StylingBatchReview.SampleIds(current).ToHashSet(StringComparer.Ordinal);
            HashSet<string> ids = items.Select(GroupStyleSelection.Id).ToHashSet(StringComparer.Ordinal);
            // ToArray snapshots the keys first, because removing entries while enumerating the
            // dictionary's Keys would throw.
            foreach (string stale in resultCards.Keys.Where(NotSelected(ids)).ToArray())
            {
                resultCards.Remove(stale);
                resultVersions.Remove(stale);
            }
            var cards = new List<FrameworkElement>();
            foreach (JsonElement item in items.Where(item => !samples.Contains(GroupStyleSelection.Id(item)) && view.Shows(item)))
            {
                string id = GroupStyleSelection.Id(item);
                // Ready means SUCCEEDED with a non-empty asset id. For garment g1 and asset a9 the
                // key is "g1\na9"; before that it is "g1\npending". The card is therefore rebuilt
                // when the item finishes or its asset changes.
                bool ready = BatchText(item, "state") == "SUCCEEDED" && BatchText(item, "asset_id").Length > 0;
                string key = BatchText(item, "garment_id") + "\n" + (ready ? BatchText(item, "asset_id") : "pending");
                string caption = GroupStyleSelection.Color(item) + " · " + RecipeItemState(item);
                // A resume rebuilds every card even when its key matches; a kept card only gets
                // new caption text, and its placeholder is updated only while pending, since a
                // ready card's placeholder belongs to its image load.
                if (resultCards.TryGetValue(id, out var card) && card.Item1 == key && !resume)
                {
                    card.Item5.Text = caption;
                    if (!ready) card.Item4.Text = RecipeItemState(item);
                    cards.Add(card.Item2);
                    continue;
                }
                // The new version replaces any earlier one recorded for this id.
                int version = ++resultVersion;
                resultVersions[id] = version;
                var image = new Image { Stretch = Stretch.Uniform };
                TextBlock placeholder = Text(ready ? "正在读取成图…" : RecipeItemState(item), 12);
                placeholder.HorizontalAlignment = HorizontalAlignment.Center;
                placeholder.VerticalAlignment = VerticalAlignment.Center;
                TextBlock status = Text(caption, 12);
                var element = new StackPanel { Spacing = 6 };
                element.Children.Add(new Grid { Height = 200, Background = ReportBrush("SurfaceInsetBrush"), Children = { image, placeholder } });
                element.Children.Add(ReportHeading(BatchText(item, "name"), 13));
                element.Children.Add(status);
                // 单品精修: the result's product opens once the workbench closes (ChooseGarment).
                var open = new Button { Content = "打开商品", HorizontalAlignment = HorizontalAlignment.Stretch };
                open.Click += ChooseGarment(BatchText(item, "garment_id"));
                element.Children.Add(open);
                resultCards[id] = (key, element, image, placeholder, status);
                // Unfinished items show the product's cover until their own image exists.
                if (ready) _ = LoadResultImageAsync(item, version, image, placeholder);
                else image.Loaded += LoadCoverOnce(item, image, placeholder);
                cards.Add(element);
            }
            RecipeSyncCards(view.Results, cards);
        }

        internal void CancelClicked(object sender, RoutedEventArgs e)
        {
            // Acts only while a confirmation is armed and no submit is running.
            if (submitting || !(armed | stopArmed)) return;
            armed = stopArmed = false;
            cancel.Visibility = Visibility.Collapsed;
            cancel.Content = "取消放行";
            stop.Label = "停止此批次";
            approve.Visibility = Visibility.Visible;
            message.Text = "";
            // The summary and approval text are redrawn from the stored snapshot.
            StylingBatchWorkbench workbench = StylingBatchWorkbench.From(current);
            view.ShowBatch(current, workbench);
            UpdateActions();
            // The refresh timer restarts only when the snapshot still calls for polling.
            if (workbench.ShouldPoll) timer.Start();
        }

        /// <summary>Continues an unrecorded batch under its fixed id and original recipe.</summary>
        internal void ResubmitClicked(object sender, RoutedEventArgs e)
        {
            if (loading | submitting || !resubmit.IsEnabled || !IsActive()) return;
            // retry is set before Hide, so it is already true when the dialog closes.
            retry = true;
            dialog.Hide();
        }

        internal void FilterChanged(object? sender, EventArgs e)
        {
            // Filter changes are ignored until a snapshot is verified and after close.
            if (!snapshotVerified || closed) return;
            // resume is false here, so cards whose key is unchanged are kept.
            ShowWorkbench(StylingBatchWorkbench.From(current), false);
            view.Reflow();
        }

        internal void RootChanged(XamlRoot sender, XamlRootChangedEventArgs args)
        {
            // Leaves 48 px of the window height free, and never goes below 1.
            dialog.MaxHeight = Math.Max(1, sender.Size.Height - 48);
            // For a 1400×900 window the board gets width min(1180, 1304) = 1180 and height
            // min(820, 648) = 648.
            view.Resize(Math.Min(1180, Math.Max(1, sender.Size.Width - 96)), Math.Min(820, Math.Max(1, sender.Size.Height - 252)));
        }
    }

    /// <summary>Downloads a batch result (a record of its product) into the session's cache once.</summary>
    async Task<string> RecipeResultFileAsync(string garment, string asset, CancellationToken ct)
    {
        // The cache directory is per session. The file name is the SHA-256 hex of garment, a
        // newline and the asset, so the same pair always maps to the same file.
        string path = Path.Combine(AppPaths.RootDirectory, "style-library-cache", _session!, "recipe-results",
            Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(garment + "\n" + asset))) + ".png");
        // An existing file is returned without a download.
        if (File.Exists(path)) return path;
        var client = new CloudGarmentClient(Services.HttpClient, BaseUrl, Services.Settings.CloudAccountToken ?? "", null, null);
        byte[] bytes = await client.DownloadAsync(garment, asset, ct);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Writes to a uniquely named temp file, then moves it over the path. A partly written file
        // therefore never appears under the final name, and finally deletes the temp file whenever
        // the move did not happen, for example after a failed or cancelled write.
        string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try { await File.WriteAllBytesAsync(temp, bytes, ct); File.Move(temp, path, true); }
        finally { if (File.Exists(temp)) File.Delete(temp); }
        return path;
    }
}
