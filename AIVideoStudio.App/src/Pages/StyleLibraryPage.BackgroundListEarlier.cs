/*
 * Drives the background-extraction side of the style library page. Per-photo toggle handlers edit
 * a shared selection on BackgroundManagerState, and PrepareBackgroundBatchAsync turns that
 * selection into a background job after a second, confirming call. Preparation re-reads the style
 * from the server, drops photos already extracted, claims the rest under fresh background ids,
 * downloads each source and hands a BackgroundJobState to the page's runner. Claims not yet handed
 * to a job are released on cancellation or error. Delete, set-active and open call the client,
 * then push the returned style into the manager, the page, any running job for the same style, and
 * the library counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// Bundles the manager, the row's photo, the active background and the set of already extracted
    /// photo ids, so list filters and handlers can compare photos by PhotoId alone.
    /// </summary>
    private sealed class PhotoListState
    {
        public BackgroundManagerState owner = null!;
        public AIVideoStudio.Core.Services.StyleLibraryPhoto selected = null!;
        public AIVideoStudio.Core.Services.StyleBackground activeBackground = null!;
        public HashSet<string> extractedPhotoIds = null!;
        public StyleLibraryPage.BackgroundJobState? batch;
        /// <summary>
        /// A photo counts as extracted only when its PhotoId is in extractedPhotoIds, so that set
        /// must be assigned before this predicate is used.
        /// </summary>
        internal bool IsNotExtracted(AIVideoStudio.Core.Services.StyleLibraryPhoto photo) => !extractedPhotoIds.Contains(photo.PhotoId);
        internal bool MatchesSelected(AIVideoStudio.Core.Services.StyleLibraryPhoto p) => p.PhotoId == selected.PhotoId;
        internal bool MatchesSelectedPhoto(AIVideoStudio.Core.Services.StyleLibraryPhoto p) => p.PhotoId == selected.PhotoId;
        internal bool MatchesActiveBackground(AIVideoStudio.Core.Services.StyleLibraryPhoto p) => p.PhotoId == activeBackground.PhotoId;
        /// <summary>
        /// Starts the open without awaiting it; OpenBackgroundAsync catches its own failures and
        /// reports them in the status text.
        /// </summary>
        internal void ShowActiveBackground() { owner.OpenBackgroundAsync(activeBackground); }
    }
    private sealed class PhotoToggle
    {
        public AIVideoStudio.Core.Services.StyleLibraryPhoto photo = null!;
        public PhotoListState scope = null!;
        /// <summary>
        /// Flips membership: Add returns false when the id is already present, so that case removes
        /// it. The primary becomes this photo if it was just added, otherwise the first remaining
        /// selected photo, or null when none remain. Any armed confirmation is dropped, so a
        /// changed selection needs a fresh confirming click, and sourceVersion is bumped before
        /// repainting.
        /// </summary>
        internal void OnToggled(object a, RoutedEventArgs b)
        {
            if (!scope.owner.selectedPhotoIds.Add(photo.PhotoId)) scope.owner.selectedPhotoIds.Remove(photo.PhotoId);
            scope.owner.primaryPhotoId = scope.owner.selectedPhotoIds.Contains(photo.PhotoId) ? photo.PhotoId : scope.owner.SelectedPhotos().FirstOrDefault()?.PhotoId;
            scope.owner.confirmArmed = false; scope.owner.sourceVersion++; scope.owner.Repaint();
        }
    }

    private sealed partial class BackgroundManagerState
    {
        /// <summary>
        /// Runs as async void, so every failure is caught here and shown as status text instead of
        /// reaching a caller. It needs two calls: the first only arms confirmation and the second
        /// does the work. Example: with PageSize 10 and 7 backgrounds, 3 slots remain, so selecting
        /// 4 photos stops with the limit message before anything is sent.
        /// </summary>
        public async void PrepareBackgroundBatchAsync()
        {
            // Refuses to start while the page's job is running or another preparation is in
            // flight.
            if (me._backgroundJob?.Running == true || preparing) return;
            var photos = SelectedPhotos();
            if (photos.Length == 0) return;
            var remaining = Math.Max(0, PageSize - (current.Backgrounds?.Count ?? 0));
            if (photos.Length > remaining) { status.Text = $"当前已有 {current.Backgrounds?.Count ?? 0} 张背景，最多还能抽 {remaining} 张；请减少选择。"; return; }
            if (!confirmArmed) { confirmArmed = true; Repaint(); return; }
            confirmArmed = false;
            preparing = true; extractButton.IsEnabled = false; status.Text = $"正在准备 {photos.Length} 张来源照片…";
            // Captured once so that claims, downloads, releases and the job all use the style this
            // preparation began with.
            var styleId = current.StyleId;
            // Background ids claimed on the server but not yet owned by a job; every failure path
            // releases them.
            var orphanClaims = new List<string>();
            try
            {
                // Re-reads the style because some selected photos may have been extracted since
                // the list was drawn.
                var latest = await client.GetAsync(current.StyleId, lifetime.Token);
                me.CheckSession();
                if (lifetime.IsCancellationRequested) return;
                var latestExtracted = (latest.Backgrounds ?? Array.Empty<StyleBackground>()).Select(background => background.PhotoId).ToHashSet(StringComparer.Ordinal);
                var latestSelected = photos.Where(p => !latestExtracted.Contains(p.PhotoId)).ToArray();
                // Already extracted photos leave the selection, the primary falls back to the
                // first remaining id, and confirmation is disarmed. If no photos remain, nothing
                // is claimed and nothing is charged.
                if (latestSelected.Length != photos.Length)
                {
                    var skippedLatest = photos.Length - latestSelected.Length;
                    current = latest;
                    if (me._selected?.StyleId == latest.StyleId) me._selected = latest;
                    selectedPhotoIds.RemoveWhere(latestExtracted.Contains);
                    primaryPhotoId = selectedPhotoIds.FirstOrDefault();
                    photos = latestSelected;
                    confirmArmed = false;
                    if (photos.Length == 0) { preparing = false; Repaint(); status.Text = "选择的照片已经抽取过，未提交，也未扣费。"; return; }
                    Repaint(); status.Text = $"有 {skippedLatest} 张已经抽取过，已跳过；继续准备 {photos.Length} 张…";
                }
                else current = latest;
                // Checks the limit again against the fresh count, which may have grown since the
                // first check.
                remaining = Math.Max(0, PageSize - (current.Backgrounds?.Count ?? 0));
                if (photos.Length > remaining) { preparing = false; Repaint(); status.Text = $"当前已有 {current.Backgrounds?.Count ?? 0} 张背景，最多还能抽 {remaining} 张；请减少选择。"; return; }
                var focus = StyleBackgroundPlatePrompt.Build();
                PhotoEnglish.Validate(focus);
                // Each photo gets a new 32-hex-digit id ("N" format) up front, so the claim, the
                // output file name and the job item share one id.
                var claimIntents = photos.Select(photo => (photo, backgroundId: Guid.NewGuid().ToString("N"))).ToArray();
                var claim = await client.ClaimBackgroundsAsync(styleId, claimIntents.Select(item => new StyleBackgroundClaimItem(item.photo.PhotoId, item.backgroundId)).ToArray(), lifetime.Token);
                // A null claim result skips filtering: all intents go ahead and none are recorded
                // for release. Otherwise only granted photos continue, and their ids become orphan
                // claims until the job owns them.
                if (claim is not null)
                {
                    var granted = claim.Granted.ToHashSet(StringComparer.Ordinal);
                    claimIntents = claimIntents.Where(item => granted.Contains(item.photo.PhotoId)).ToArray();
                    orphanClaims.AddRange(claimIntents.Select(item => item.backgroundId));
                    var claimedElsewhere = photos.Length - claimIntents.Length;
                    if (claimedElsewhere > 0) status.Text = $"有 {claimedElsewhere} 张照片已被抽取或正被其他客户端抽取，已跳过（未扣费）。";
                    if (claimIntents.Length == 0) { preparing = false; Repaint(); status.Text = "选择的照片都已被抽取或占用，未提交，也未扣费。"; return; }
                }
                me.CheckSession();
                // Cancellation after claiming must release the claims, or those photos would stay
                // held on the server.
                if (lifetime.IsCancellationRequested) { await ReleaseBackgroundClaimsAsync(client, styleId, orphanClaims); return; }
                var batch = new List<BackgroundJobItem>();
                for (var index = 0; index < claimIntents.Length; index++)
                {
                    var (photo, backgroundId) = claimIntents[index];
                    status.Text = $"正在准备来源照片 {index + 1}/{claimIntents.Length}…";
                    var source = await client.PhotoAsync(styleId, photo, false, lifetime.Token);
                    me.CheckSession();
                    if (lifetime.IsCancellationRequested) { await ReleaseBackgroundClaimsAsync(client, styleId, orphanClaims); return; }
                    // Each output lands at style-backgrounds/<backgroundId>.jpg under the app
                    // root; the directory is created if missing.
                    var path = Path.Combine(AppPaths.RootDirectory, "style-backgrounds", backgroundId + ".jpg");
                    Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                    // Position is 1-based within current.Photos; a photo missing from that list
                    // yields 0, because FindIndex returns -1.
                    var position = current.Photos.ToList().FindIndex(p => p.PhotoId == photo.PhotoId) + 1;
                    batch.Add(new BackgroundJobItem(backgroundId, photo.PhotoId, photo.Sha256, source, path, position));
                }
                var job = new BackgroundJobState(styleId, batch, focus);
                // Cleared before the job starts, so a later failure here no longer releases claims
                // the job now owns.
                orphanClaims.Clear();
                // The runner is started without awaiting; preparing is reset first so the repaint
                // shows the job rather than the preparation.
                me._backgroundJob = job; preparing = false; me.RunBackgroundJobAsync(job, client); Repaint();
            }
            catch (OperationCanceledException)
            {
                // Cancellation releases claims quietly, with no status message and no repaint.
                preparing = false;
                await ReleaseBackgroundClaimsAsync(client, styleId, orphanClaims);
            }
            catch (Exception ex)
            {
                preparing = false;
                await ReleaseBackgroundClaimsAsync(client, styleId, orphanClaims);
                Repaint(); status.Text = "准备背景抽取失败：" + ex.Message;
            }
        }

        public async Task DeleteBackgroundAsync(AIVideoStudio.Core.Services.StyleBackground background, Button button)
        {
            // Two-click delete keyed on the button's Tag: the first click only marks the button
            // and warns that the extraction fee is not refunded.
            if (button.Tag as string != "confirmed") { button.Tag = "confirmed"; button.Content = "确认删除"; status.Text = "再点一次删除这张背景；已扣的抽取费用不退。"; return; }
            try
            {
                var updated = await client.DeleteBackgroundAsync(current.StyleId, background.BackgroundId, lifetime.Token);
                me.CheckSession();
                current = updated;
                var running = me._backgroundJob;
                // A running job for the same style is given the returned style, so it holds one
                // that no longer lists the deleted background.
                if (running is not null && running.StyleId == current.StyleId) running.Updated = updated;
                me._selected = updated;
                me.UpdateStyle(updated);
                me.UpdateLibraryCounts();
                status.Text = "背景已删除。" + me.PublicBackgroundSyncHint(current.StyleId);
                Repaint();
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { Services.Logger.Write("背景管理：删除背景失败：" + ex); status.Text = "删除背景失败：" + ex.Message; }
        }

        /// <summary>
        /// Follows the same update sequence as deletion but with no confirmation step, and logs
        /// before and after the server call.
        /// </summary>
        public async Task SetActiveBackgroundAsync(AIVideoStudio.Core.Services.StyleBackground background)
        {
            try
            {
                Services.Logger.Write($"背景管理：设为当前 background={background.BackgroundId} source={background.PhotoId}");
                var updated = await client.SetActiveBackgroundAsync(current.StyleId, background.BackgroundId, lifetime.Token);
                me.CheckSession();
                current = updated;
                var running = me._backgroundJob;
                if (running is not null && running.StyleId == current.StyleId) running.Updated = updated;
                me._selected = updated;
                me.UpdateStyle(updated);
                me.UpdateLibraryCounts();
                status.Text = "已设为当前背景。" + me.PublicBackgroundSyncHint(current.StyleId);
                Services.Logger.Write($"背景管理：已设为当前 background={background.BackgroundId}");
                Repaint();
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { Services.Logger.Write("背景管理：切换背景失败：" + ex); status.Text = "切换背景失败：" + ex.Message; }
        }

        public async Task OpenBackgroundAsync(AIVideoStudio.Core.Services.StyleBackground background)
        {
            try
            {
                // Resolves the background to a local file path through the client; the viewer is
                // then shown without awaiting it.
                var path = await client.BackgroundAsync(current.StyleId, background, lifetime.Token);
                me.CheckSession();
                if (lifetime.IsCancellationRequested) return;
                _ = ImageViewer.ShowAsync(me.XamlRoot, path!, "风格背景");
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { status.Text = "打开背景失败：" + ex.Message; }
        }
    }
}
