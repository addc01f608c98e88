/*
 * Builds the background manager's source-photo preview and background thumbnails from the style's
 * photo list and the current selection. SelectedPhotos and PrimaryPhoto decide which selected
 * photo drives the preview. EnsureSourcePreviewAsync fetches that photo through client and decodes
 * it, and drops the result once the token is cancelled or sourceVersion has changed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages
{
    public sealed partial class StyleLibraryPage : Page
    {
        private sealed partial class BackgroundManagerState
        {
            internal StyleLibraryPhoto[] SelectedPhotos()
            {
                return current.Photos.Where(photo => selectedPhotoIds.Contains(photo.PhotoId)).ToArray();
            }

            /// <summary>
            /// Uses the primary id only while it is still selected, otherwise the first selected
            /// photo in list order, or null when nothing matches.
            /// </summary>
            internal StyleLibraryPhoto? PrimaryPhoto()
            {
                return current.Photos.FirstOrDefault(photo => photo.PhotoId == primaryPhotoId && selectedPhotoIds.Contains(photo.PhotoId))
                    ?? SelectedPhotos().FirstOrDefault();
            }

            internal async Task EnsureSourcePreviewAsync(CancellationToken token)
            {
                // Captured so that a slower earlier load cannot overwrite the preview after a
                // newer request has bumped sourceVersion.
                var version = sourceVersion;
                sourcePreview.Source = null;
                sourceCaption.Text = "";
                var photo = PrimaryPhoto();
                if (photo == null)
                {
                    // A null photo with a non-empty selection means the selected ids match no
                    // photo in the current list.
                    sourceCaption.Text = selectedPhotoIds.Count == 0
                        ? "请选择来源照片"
                        : "来源照片预览读取失败。";
                    return;
                }
                // One-based position for display, so the third photo shows as 3. The cost is 50
                // per selected photo, so three selected show 150.
                var photoIndex = current.Photos.ToList().FindIndex(p => p.PhotoId == photo.PhotoId) + 1;
                sourceCaption.Text = selectedPhotoIds.Count > 1
                    ? $"已选 {selectedPhotoIds.Count} 张 · 预计 {selectedPhotoIds.Count * 50} 分（预览：照片 {photoIndex}）"
                    : $"已选照片 {photoIndex} · 50 分";
                try
                {
                    var path = await client.PhotoAsync(current.StyleId, photo, false, token);
                    if (token.IsCancellationRequested || version != sourceVersion) return;
                    var bitmap = await LocalBitmap.LoadAsync(path, 600, token);
                    if (token.IsCancellationRequested || version != sourceVersion) return;
                    sourcePreview.Source = bitmap;
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    Logger.Write("背景管理：来源照片预览失败：" + ex.Message);
                    // Updates the caption only if no newer preview request has started.
                    if (version == sourceVersion) sourceCaption.Text = "来源照片预览读取失败。";
                }
            }

            internal async Task LoadBackgroundThumbnailAsync(Microsoft.UI.Xaml.Controls.Image image, StyleBackground background, CancellationToken token)
            {
                try
                {
                    var path = await client.BackgroundThumbnailAsync(current.StyleId, background, token);
                    if (token.IsCancellationRequested) return;
                    // There is no version check here, so only cancellation stops a stale thumbnail
                    // from being assigned.
                    image.Source = await LocalBitmap.LoadAsync(path, 400, token);
                }
                catch (OperationCanceledException) { }
                catch (Exception ex) { Logger.Write("背景管理：背景缩略图读取失败：" + ex.Message); }
            }
        }
    }
}
