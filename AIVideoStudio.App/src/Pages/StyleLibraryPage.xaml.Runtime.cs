using System;
using System.Text.Json;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    private sealed partial class PhotoActionScope
    {
        internal bool IsSamePhoto(StyleLibraryPhoto p) => p.PhotoId == photo.PhotoId;

        internal async void EditPhotoScopeRequested() => await page.EditPhotoScope(style, photo);

        internal async void EditSummaryRequested() => await page.EditSummary(style);

#if false // second copies: the large picture loads through OriginalPathAsync and 提取风格 (StyleLibraryPage.DetailView.cs) submits through ExtractAsync (StyleLibraryPage.ExtractDialog.cs)
        internal Task<string> LoadOriginalUrl() => client.PhotoAsync(style.StyleId, photo, false, ct);

        internal async void ExtractFiveWithFlag() => await page.ExtractDialog(true, 5);

        internal async void ExtractFiveWithoutFlag() => await page.ExtractDialog(false, 5);
#endif

        internal async void ExtractFourWithFlag() => await page.ExtractDialog(true, 4);

        internal async void ShowBatchRecordsRequested() => await page.ShowRecipeBatchRecordsRecoverable(style);

        internal async void ChangeTrashRequested() => await page.ChangeTrash(style);

#if false // second copies: 批量搭配 opens ShowBatchActionsAsync (which starts this first batch), 封面与公共风格 opens EditStyleCover
        /// <summary>
        /// An empty JsonElement is passed because the intrinsic_grade batch runs over "ALL" photos
        /// of the style.
        /// </summary>
        internal async void ApplyIntrinsicGradeRequested() => await page.ApplyStyleGroupAsync(style, default(JsonElement), "intrinsic_grade", "ALL");

        internal async void ShowCoverAndPublishRequested() => await page.ShowCoverAndPublishAsync(style);
#endif

        internal async void ShowBackgroundManagementRequested() => await page.ShowBackgroundManagementAsync(style);

        internal async void AnalyzeMatchesRequested() => await page.AnalyzeStyleMatches(style);

        internal async void ShowMatchesRequested() => await page.ShowStyleMatches(style);

        internal async void OpenBackgroundManagementRequested() => await page.ShowBackgroundManagementAsync(style);

        internal async void ShowMakeupFixRequested() => await page.ShowMakeupFixAsync(style);

        internal async void EditItemPolicyRequested() => await page.EditItemPolicy(style);

        internal async void OpenOriginal(object sender, DoubleTappedRoutedEventArgs args)
        {
            // Marking the tap handled keeps it from bubbling to parent handlers.
            args.Handled = true;
            // The openingOriginal flag drops repeated double-taps while a load is running, and a
            // version mismatch means this scope belongs to a detail view that has since been
            // replaced.
            if (photo == null || openingOriginal || ct.IsCancellationRequested || version != page._detailVersion) return;
            openingOriginal = true;
            try
            {
                var url = await client.PhotoAsync(style.StyleId, photo, false, ct);
                page.CheckSession();
                // The detail view may have changed or been torn down while the URL loaded, so the
                // stale and cancelled checks are repeated before showing anything.
                if (ct.IsCancellationRequested || version != page._detailVersion) return;
                // The viewer is not awaited, so openingOriginal clears as soon as it is launched
                // rather than when it closes.
                _ = ImageViewer.ShowAsync(page.XamlRoot, url, null);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { if (version == page._detailVersion) page.Status.Text = $"打开原图失败：{ex.Message}"; }
            finally { openingOriginal = false; }
        }
    }
}
