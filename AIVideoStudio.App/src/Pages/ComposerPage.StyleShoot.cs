/*
 * Runs the pre-submit checks for a composer task, with extra steps when a photo style is in use.
 * BeforeComposerSubmitAsync holds _submitInputGate while it checks the background for people and
 * checks the identity. It then loads the full style with EnsureFullStyleShootSelectionAsync,
 * confirms it with TryRestoreStyleShootSelection, and refreshes the style reference. The page
 * field _styleShootSelection and ViewModel.ActiveStyleShootSelection are set together, so later
 * steps and the view model see the same selection. A false result means the submit was cancelled
 * or handled here, and true lets the normal submit continue.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    /// <summary>
    /// Tries sources in order and stops at the first that works: the cached field, the shared
    /// view-model selection, a library lookup by style id, then a public-square match. Any failure
    /// other than cancellation is logged and leaves the selection unchanged.
    /// </summary>
    private async System.Threading.Tasks.Task EnsureFullStyleShootSelectionAsync(
        System.Threading.CancellationToken cancellationToken)
    {
        // A selection counts as complete only when it has a Public or Private part, so an empty
        // one falls through to the lookups.
        if (_styleShootSelection is { Public: not null } or { Private: not null })
        {
            return;
        }

        var activeSelection = ViewModel.ActiveStyleShootSelection;
        if (activeSelection is { Public: not null } or { Private: not null })
        {
            _styleShootSelection = activeSelection;
            return;
        }

        // Without a displayed photo style there is no id or name to look up.
        if (ViewModel.PhotoStyle is not { } style)
        {
            return;
        }

        var client = CreateStyleShootClient();
        if (client is null)
        {
            return;
        }

        try
        {
            // The cloud library stores style ids independently of the
            // public-square source ids.  Try an exact library id first.
            var library = await client.GetAsync(style.StyleId, cancellationToken);
            // Writing both the field and the view model keeps them in step for
            // TryRestoreStyleShootSelection.
            _styleShootSelection = StyleShootSelection.Of(library);
            ViewModel.ActiveStyleShootSelection = _styleShootSelection;
            Services.Logger.Write($"拍照片页：已恢复风格「{library.Name}」及搭配品。");
            return;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so the whole submit stops instead of trying the public
            // list.
            throw;
        }
        catch (Exception ex)
        {
            Services.Logger.Write($"拍照片页：按 id 恢复完整风格失败，尝试公共风格：{ex.Message}");
        }

        try
        {
            var publicSquareStyles = await client.PublicListAsync(cancellationToken);
            // Skips withdrawn entries (WithdrawnAt not 0). A candidate matches if its public or
            // source id equals the style id, or its name or display title equals the style name,
            // ignoring case. The first match in list order wins.
            var resumed = publicSquareStyles.FirstOrDefault(candidate =>
                candidate.WithdrawnAt == 0
                && (string.Equals(candidate.PublicId, style.StyleId, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(candidate.SourceStyleId, style.StyleId, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(candidate.Name, style.Name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(candidate.DisplayTitle, style.Name, StringComparison.OrdinalIgnoreCase)));
            if (resumed is null)
            {
                // With no match the frozen reference stays, and TryRestoreStyleShootSelection
                // decides whether it is usable.
                return;
            }

            _styleShootSelection = StyleShootSelection.Of(resumed);
            ViewModel.ActiveStyleShootSelection = _styleShootSelection;
            Services.Logger.Write(
                $"拍照片页：已按公共风格恢复「{resumed.DisplayTitle}」及搭配品。");
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Services.Logger.Write($"拍照片页：恢复公共风格失败，沿用冻结参考：{ex.Message}");
        }
    }

    /// <summary>
    /// Returns true when a selection is already attached or no style reference is in use. Otherwise
    /// it either adopts the shared selection or falls back to a frozen image on disk.
    /// </summary>
    private bool TryRestoreStyleShootSelection()
    {
        if (_styleShootSelection is not null)
        {
            return true;
        }
        if (!ViewModel.HasPhotoStyleReference)
        {
            return true;
        }

        // Silently falling back to an ordinary reference image would submit
        // the wrong model.  Attach the shared selection when it still matches
        // the displayed style by id or name; otherwise keep the frozen style
        // reference and let the existing reference-image guard continue.
        var selection = ViewModel.ActiveStyleShootSelection;
        var selectedStyleId = ViewModel.PhotoStyle?.StyleId;
        if (selection is not null)
        {
            // A blank displayed id accepts any shared selection. Otherwise the id or name must
            // match ignoring case, so "abc" matches "ABC".
            if (string.IsNullOrWhiteSpace(selectedStyleId) ||
                string.Equals(selectedStyleId, selection.StyleId, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(ViewModel.PhotoStyle?.Name, selection.Name, StringComparison.OrdinalIgnoreCase))
            {
                _styleShootSelection = selection;
                return true;
            }

            Services.Logger.Write("拍照片页：共享风格选择与当前显示风格不一致，沿用当前冻结的风格参考。");
        }

        // A frozen reference image that still exists on disk is enough to continue.
        return ViewModel.PhotoStyle is not null &&
               ViewModel.StyleReferenceImagePaths.Any(File.Exists);
    }

    private async Task<bool> BeforeComposerSubmitAsync(
        System.Threading.CancellationToken cancellationToken)
    {
        if (ViewModel.IsImageTask && !ViewModel.IsProductPhoto && !ViewModel.HasPhotoBatch)
        {
            BeginPrecheckFeedback();
            // Yielding lets the precheck overlay render before the slower checks start.
            await Task.Yield();
        }

        var headless = ViewModel.HasPhotoStyleReference && _styleShootSuggestedHeadless;
        var ready = true;
        // The gate keeps two submits from running these checks at once. The finally block releases
        // it even on the early return or on cancellation.
        await _submitInputGate.WaitAsync(cancellationToken);
        try
        {
            if (!await ConfirmReferenceBackgroundHasNoPeopleAsync(cancellationToken))
            {
                DismissPrecheckFeedback();
                App.ViewModel.StatusBar = "已取消：背景图里有人物，请更换背景后再提交。";
                return false;
            }

            SetPrecheckMessage("正在检查人物…");
            // The identity check is skipped when the style was marked as headless.
            if (!headless && !await EnsurePhotoIdentityForSubmitAsync(cancellationToken))
            {
                ready = false;
            }
            if (ready && ViewModel.HasPhotoStyleReference)
            {
                SetPrecheckMessage("正在读取风格信息…");
                await EnsureFullStyleShootSelectionAsync(cancellationToken);
            }
            if (ready && ViewModel.HasPhotoStyleReference && !TryRestoreStyleShootSelection())
            {
                App.ViewModel.StatusBar = "风格引用没有完整加载，请重新选择风格或退出风格拍照后再提交。";
                ready = false;
            }
            if (ready && ViewModel.HasPhotoStyleReference)
            {
                SetPrecheckMessage("正在准备风格参考与背景…");
                if (!await RefreshStyleShootReferenceForTaskAsync(cancellationToken))
                {
                    ready = false;
                }
            }
        }
        finally
        {
            _submitInputGate.Release();
        }
        // Feedback is dismissed only after the gate has been released.
        if (!ready)
        {
            DismissPrecheckFeedback();
            return false;
        }

        // A photo or reference batch, or several buyer-show batches, is prepared and queued unit by
        // unit, never as one job.
        if (ViewModel.HasPhotoBatch || ViewModel.HasReferenceBatch || ViewModel.HasBuyerShowPhotoBatchItems)
        {
            DismissPrecheckFeedback();
            // Batches are shot here, so false stops the single-job submit.
            await ShootPhotoAsync(false, cancellationToken: cancellationToken);
            return false;
        }

        // Clear the loading overlay whether the client shoot helper takes the
        // work or the normal /tasks submit path continues.
        try
        {
            // True means the client shoot helper took the work, so the normal submit is skipped.
            if (await TrySubmitClientShootAsync(cancellationToken))
            {
                return false;
            }
        }
        finally
        {
            DismissPrecheckFeedback();
        }

        return true;
    }
}
