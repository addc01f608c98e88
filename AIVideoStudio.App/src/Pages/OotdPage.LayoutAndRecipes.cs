using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Encodings.Web;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.Views;
using AIVideoStudio.Core.Models;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.Imaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class OotdPage
    : Microsoft.UI.Xaml.Controls.Page, INotifyPropertyChanged
{
    // ---------------- 响应式布局 ----------------

    private void OnOotdBodySizeChanged(object sender, Microsoft.UI.Xaml.SizeChangedEventArgs e)
    {
        // 三个卡片等高；窄窗口时退回单列滚动，避免压扁。
        var wide = e.NewSize.Width >= 760;
        // NaN lets the grid and left card size to their content in single-column mode, so the
        // outer viewport can scroll them. In wide mode they take the full body height so all three
        // cards are equal.
        OotdColumns.Height = wide ? e.NewSize.Height : double.NaN;
        OotdLeftCard.Height = wide ? e.NewSize.Height : double.NaN;

        OotdColumns.ColumnDefinitions[0].Width = new(0.9, Microsoft.UI.Xaml.GridUnitType.Star);
        // A zero-width column hides columns 1 and 2 when narrow. Their content moves into rows 1
        // and 2 of column 0 via Place below.
        OotdColumns.ColumnDefinitions[1].Width = wide ? new(176) : new(0);
        OotdColumns.ColumnDefinitions[2].Width = wide ? new(1.1, Microsoft.UI.Xaml.GridUnitType.Star) : new(0);

        OotdColumns.RowDefinitions[0].Height = wide ? new(1, Microsoft.UI.Xaml.GridUnitType.Star) : Microsoft.UI.Xaml.GridLength.Auto;
        OotdColumns.RowDefinitions[1].Height = wide ? new(0) : Microsoft.UI.Xaml.GridLength.Auto;
        OotdColumns.RowDefinitions[2].Height = wide ? new(0) : Microsoft.UI.Xaml.GridLength.Auto;

        Place(OotdLeftScroll, 0, 0);
        Place(OotdIdentityScroll, wide ? 1 : 0, wide ? 0 : 1);
        Place(OotdResultScroll, wide ? 2 : 0, wide ? 0 : 2);

        OotdBodyViewport.VerticalScrollBarVisibility = wide
            ? Microsoft.UI.Xaml.Controls.ScrollBarVisibility.Disabled
            : Microsoft.UI.Xaml.Controls.ScrollBarVisibility.Auto;
        OotdBodyViewport.VerticalScrollMode = wide
            ? Microsoft.UI.Xaml.Controls.ScrollMode.Disabled
            : Microsoft.UI.Xaml.Controls.ScrollMode.Enabled;

        // Only one layer should scroll at a time. When wide, each card scrolls on its own and the
        // outer viewport is locked. When narrow, the cards stop scrolling so the outer viewport
        // can take the wheel.
        foreach (var scroll in new[] { OotdLeftScroll, OotdIdentityScroll, OotdResultScroll })
        {
            scroll.VerticalScrollBarVisibility = wide
                ? Microsoft.UI.Xaml.Controls.ScrollBarVisibility.Auto
                : Microsoft.UI.Xaml.Controls.ScrollBarVisibility.Hidden;
            scroll.VerticalScrollMode = wide ? Microsoft.UI.Xaml.Controls.ScrollMode.Enabled : Microsoft.UI.Xaml.Controls.ScrollMode.Disabled;
        }
    }

    private static void Place(Microsoft.UI.Xaml.FrameworkElement element, int column, int row)
    {
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(element, column);
        Microsoft.UI.Xaml.Controls.Grid.SetRow(element, row);
    }

    // ---------------- 商品图 ----------------

    private void SelectAsset(OotdAssetItem item)
    {
        _selectedAsset = item;
        OnPropertyChanged(nameof(PreviewPath));
        OnPropertyChanged(nameof(HasPreview));
    }

    void OnSelectAsset(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (sender is Microsoft.UI.Xaml.FrameworkElement { Tag: OotdAssetItem item })
        {
            SelectAsset(item);
        }
    }

    void OnRemoveSelectedAsset(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (_selectedAsset is { } item)
        {
            Assets.Remove(item);
        }
    }

    void OnPreviewSelectedAsset(object sender, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
    {
        if (_selectedAsset is { } item)
        {
            ImageViewer.ShowAsync(XamlRoot, item.Path, "商品/搭配图");
        }
    }

    void OnPreviewIdentity(object sender, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
    {
        if (HasIdentity)
        {
            // The null-forgiving operator relies on HasIdentity being true only when
            // _identityPhotoPath is set.
            ImageViewer.ShowAsync(XamlRoot, _identityPhotoPath!, "出镜人物");
        }
    }

    // ---------------- 生成设置 ----------------

    private int SelectedDuration => (DurationBox?.SelectedIndex ?? 0) switch
    {
        1 => 15,
        2 => 30,
        _ => 10
    };

    /// <summary>
    /// A missing box falls back to index 2, so the default is 5 looks. Any index other than 0, 1 or
    /// 3 also maps to 5.
    /// </summary>
    private int SelectedLookCount => (LookCountBox?.SelectedIndex ?? 2) switch
    {
        0 => 1,
        1 => 3,
        3 => 10,
        _ => 5
    };

    private void RefreshGenerateState()
    {
        if (PrimaryActionButton is null)
        {
            return;
        }

        // This counts every card without an image, skipped looks included, so the label can be
        // higher than what the refill step actually generates.
        var imageCount = Scenes.Count(card => !card.HasImage);

        if (AppendImagesButton is not null)
        {
            AppendImagesButton.Content = imageCount > 0
                ? $"补齐搭配图 · {imageCount} 张"
                : "新增搭配图";
            AppendImagesButton.IsEnabled = !_planning && !_sceneGenerating;
        }

        if (ResumeVideosButton is not null)
        {
            var resumable = Scenes.Count(card => card.CanResumeVideo);
            ResumeVideosButton.Content = resumable > 0 ? $"续查视频 · {resumable} 条" : "续查视频";
            ResumeVideosButton.Visibility = resumable > 0
                ? Microsoft.UI.Xaml.Visibility.Visible
                : Microsoft.UI.Xaml.Visibility.Collapsed;
            ResumeVideosButton.IsEnabled = resumable > 0 && !_videoGenerating && !_planning && !_sceneGenerating;
        }

        var ready = Scenes.Where(card => card.HasImage).ToList();
        if (ready.Count > 0)
        {
            var selected = ready.Count(card => card.IsSelected);
            // duration and candidates come back as price units that are multiplied per selected
            // card. The result is in cents: 3 selected × 15 × 2 = 90, shown as ¥0.90.
            var (duration, candidates, _, _, _, _) = QuoteNumbers();
            var total = selected * duration * candidates;
            PrimaryActionButton.Content = selected == 0
                ? "先勾选搭配图"
                : $"生成视频 · {selected} 条 · ¥{total / 100m:0.00}";
            PrimaryActionButton.IsEnabled = selected > 0 && !_videoGenerating && !_sceneGenerating && !_planning;
            return;
        }

        PrimaryActionButton.IsEnabled = !_planning && !_sceneGenerating && Assets.Count > 0
            && (HasIdentity || _keepOriginalModel);
        // The sixth quote value is the image cost in cents. Zero means no images will be billed,
        // so the button offers to plan videos from the existing scene images.
        var imagePoints = QuoteNumbers().Item6;
        PrimaryActionButton.Content = imagePoints == 0 ? "使用已有场景图 · 生成视频方案" : $"生成搭配图 · ¥{imagePoints / 100m:0.00}";
    }

    private async void OnClearOotd(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (!await AppDialogs.ConfirmAsync("清空并重建我的门店",
            $"将清空商品图、搭配图、视频提示词{(HasIdentity ? "和出镜模特" : "")}开始新的一套。\r\n\r\n你可以先把当前方案导出成门店包备份；清空后仍可从「门店记忆」恢复完整方案。"))
        {
            return;
        }

        // Every piece of per-set state is reset before SaveProject, so the stored project is empty
        // as well. Otherwise reopening would bring the old set back.
        Assets.Clear();
        _selectedAsset = null;
        _identityPhotoPath = null;
        _keepOriginalModel = false;
        _currentRecipe = null;
        _currentPlans = [];
        _currentNovelty = null;
        RecipeCards.Clear();
        ResetScenes();
        SaveProject();
        Status("已清空，可以开始新的一套。");
    }

    // ---------------- 主按钮：生成搭配方案 ----------------

    // 结果页默认显示输出图；"主按钮"仍按当前状态切换生图/出片。
    private void OnPrimaryAction(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // Once any card has an image, the primary button switches from making images to making
        // videos. The same check drives its label in RefreshGenerateState.
        if (Scenes.Any(card => card.HasImage))
        {
            OnGenerateVideos(sender, e);
            return;
        }
        OnGenerateImages(sender, e);
    }

    private void OnSceneSelectionChanged(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // This is deferred through the dispatcher so the quote and button text are recomputed
        // after the checkbox change has reached the card's IsSelected.
        DispatcherQueue.TryEnqueue(() => { NotifyQuote(); RefreshGenerateState(); });
    }

    // ---------------- 不满意可重生 ----------------

    private async void OnRegenerateImages(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (_planning || _sceneGenerating)
        {
            return;
        }

        if (_currentRecipe is null || Scenes.Count == 0)
        {
            OnGenerateImages(sender, e);
            return;
        }

        if (Assets.Count == 0)
        {
            Status("先添加商品图，再生成搭配图。");
            return;
        }

        if (!HasIdentity && !_keepOriginalModel)
        {
            Status("先在 02 选择出镜人物，或选择「沿用原图模特」。");
            return;
        }

        var readyImageCount = Scenes.Count(card => card.HasImage);
        // Skipped looks are never refilled. Distinct and OrderBy give GenerateSceneImagesAsync
        // each look once, in ascending order.
        var missing = Scenes
            .Where(card => !card.HasImage && !IsSkippedLookNumber(card.Number))
            .Select(card => card.Number)
            .Distinct()
            .OrderBy(number => number)
            .ToList();
        if (missing.Count > 0)
        {
            // With UseExistingScenes on, no confirmation is shown for either the refill or the
            // append path.
            if (!UseExistingScenes && !await ConfirmGeneration(missing.Count, readyImageCount))
            {
                return;
            }

            foreach (var index in missing)
            {
                // This assumes card Number equals its position in Scenes plus one. Renumbering or
                // reordering cards would point this at the wrong card.
                Scenes[index - 1].Status = "等待生成";
            }
            // Reopening the history job clears its completion time so it shows as running again
            // while the images are refilled.
            if (_historyJob is not null)
            {
                _historyJob.CompletedAt = null;
                UpdateOotdHistory(JobStatus.Running);
            }
            await GenerateSceneImagesAsync(missing);
            return;
        }

        var addCount = SelectedLookCount;
        if (!UseExistingScenes && !await ConfirmAddGeneration(addCount, readyImageCount))
        {
            return;
        }

        await AppendLooksAsync(addCount);
    }

#if false // second copies without the price: the refill and append confirm through ConfirmGeneration and ConfirmAddGeneration (.ProductPicker.cs)
    private Task<bool> ConfirmResumeImagesAsync(int missing, int existing)
    {
        return AppDialog.ConfirmAsync(
            XamlRoot,
            "补齐缺少的搭配图？",
            $"当前缺少 {missing} 张搭配图，已有 {existing} 张会保留；本次只补缺，不重生成已有图。",
            "立即补齐");
    }

    private Task<bool> ConfirmAppendImagesAsync(int addCount, int existing)
    {
        return AppDialog.ConfirmAsync(
            XamlRoot,
            "新增搭配图？",
            $"本次会新增 {addCount} 张搭配图，已有 {existing} 张会保留；需要重生某一张时，点这张图上的「重生成」。",
            "新增搭配图");
    }
#endif

    /// <summary>在现有搭配图后追加新方案；已生成图片不动。</summary>
    private async Task AppendLooksAsync(int addCount)
    {
        var recipe = _currentRecipe;
        if (recipe is null)
        {
            return;
        }

        var looks = recipe["looks"] as JsonArray ?? [];
        int baseCount = looks.Count;

        // 先在界面上亮出占位卡片，再等待规划 —— 告诉用户工具没有停。
        _planning = true;
        // Any earlier planning run is cancelled and a fresh token source is made. The local copy
        // lets this call check its own token even if a later call replaces _planCts.
        _planCts?.Cancel();
        _planCts?.Dispose();
        _planCts = new CancellationTokenSource();
        var cancellation = _planCts;
        var placeholders = new List<OotdSceneCard>();
        // Placeholder cards continue numbering after the existing looks: with 5 looks and addCount
        // 3 they are 6, 7 and 8.
        for (int i = 0; i < addCount; i++)
        {
            var creator = new OotdSceneCard
            {
                Number = baseCount + i + 1,
                Status = "正在生成搭配方案…"
            };
            placeholders.Add(creator);
            Scenes.Add(creator);
        }
        OotdSceneSummary.Text = $"正在生成 {addCount} 套新搭配方案（已有 {baseCount} 套保留）…";
        RefreshGenerateState();

        var added = new List<JsonObject>();
        try
        {
            // Personas of the looks already planned are sent as AvoidAuditRejections, so the new
            // batch is asked to steer away from them.
            var existingPersonas = looks
                .OfType<JsonObject>()
                .Select(look => Leaf(look, "persona"))
                .Where(text => text.Length > 0)
                .ToList();
            var result = await OotdPlanner.PlanAsync(new OotdPlanningRequest(
                    PlanningIdentityPath,
                    Assets.Take(4).Select(item => item.Path).ToList(),
                    SelectedDuration,
                    addCount,
                    AvoidPersonas: existingPersonas,
                    FixedScene: UseExistingScenes,
                    PreserveOutfit: _inputModeIndex is >= 1 and <= 3),
                null,
                cancellation.Token);
            // The token is checked again after the await, because the planner may return normally
            // after a cancel. In that case the placeholders are dropped and nothing is saved.
            if (cancellation.IsCancellationRequested)
            {
                foreach (var placeholder in placeholders)
                {
                    Scenes.Remove(placeholder);
                }
                return;
            }

            for (int index = 0; index < addCount; index++)
            {
                // The planner may return fewer looks than requested. Missing entries are simply
                // skipped rather than treated as errors.
                if (result.Recipe["looks"] is JsonArray incoming && index < incoming.Count &&
                    incoming[index] is JsonObject item)
                {
                    var copy = (JsonObject)item.DeepClone();
                    // Each look is cloned so it does not stay attached to the planner's array. Its
                    // look_id is rewritten to continue the existing numbering, for example look-6.
                    copy["look_id"] = $"look-{baseCount + index + 1}";
                    looks.Add(copy);
                    added.Add(copy);
                }
            }

            if (added.Count == 0)
            {
                foreach (var placeholder in placeholders)
                {
                    Scenes.Remove(placeholder);
                }
                Status("这次没有拿到新的搭配方案，已有图片保持不变，可以再试一次。");
                return;
            }

            // Extra placeholders are trimmed from the end, so the kept cards stay aligned with
            // added by index.
            while (placeholders.Count > added.Count)
            {
                var excess = placeholders[^1];
                placeholders.RemoveAt(placeholders.Count - 1);
                Scenes.Remove(excess);
            }
            for (int index = 0; index < added.Count; index++)
            {
                var skipped = OotdPlanner.IsSkipped(added[index]);
                placeholders[index].Persona = skipped ? "" : Leaf(added[index], "persona");
                placeholders[index].Status = skipped ? SkippedLookStatus(added[index]) : "等待生成";
                // Skipped looks get a status message instead of a persona and start unselected, so
                // they are not priced or sent to video.
                placeholders[index].IsSelected = !skipped;
            }

            recipe["looks"] = looks;
            // Only as many plans as looks were kept are appended, so _currentPlans stays parallel
            // to the looks array.
            _currentPlans = _currentPlans.Concat(result.Plans.Take(added.Count)).ToList();
            _currentNovelty = result.Novelty;
            RenderRecipe(recipe, _currentPlans, result.Novelty);
            ApplySkippedLooks(recipe);

            // The history job is created on the first append, sized to the full card count;
            // otherwise it is reopened as running.
            if (_historyJob is null)
            {
                StartOotdHistoryJob(Scenes.Count);
            }
            else
            {
                _historyJob.CompletedAt = null;
                UpdateOotdHistory(JobStatus.Running);
            }
            SaveProject();
        }
        catch (OperationCanceledException)
        {
            // Both cancellation and failure remove all placeholders, so the cards match the saved
            // recipe again.
            foreach (var placeholder in placeholders)
            {
                Scenes.Remove(placeholder);
            }
            return;
        }
        catch (Exception error)
        {
            foreach (var placeholder in placeholders)
            {
                Scenes.Remove(placeholder);
            }

            Status("新增搭配图失败：" + error.Message);
            return;
        }
        finally
        {
            // This is cleared in finally so the buttons re-enable on every exit path before
            // RefreshGenerateState runs.
            _planning = false;
            RefreshGenerateState();
        }

        // This runs after the finally and is reached only when looks were added. _planning is
        // already false here, and only non-skipped looks numbered from baseCount + 1 are
        // generated.
        await GenerateSceneImagesAsync(GeneratableLookIndexes(baseCount + 1, added.Count));
    }

    private async void OnGenerateRecipes(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (_planning)
        {
            return;
        }

        if (Assets.Count == 0)
        {
            Status("先添加商品图，再生成搭配方案。");
            return;
        }

        if (!HasIdentity && !_keepOriginalModel)
        {
            Status("先在 02 选择出镜人物，或选择「沿用原图模特」。");
            return;
        }

        _planning = true;
        _planCts?.Cancel();
        _planCts?.Dispose();
        _planCts = new CancellationTokenSource();
        var cancellation = _planCts;
        ShowPlanning();
        RefreshGenerateState();

        try
        {
            // Unlike the append path, no existing personas are passed, because this starts a fresh
            // recipe.
            var result = await OotdPlanner.PlanAsync(new OotdPlanningRequest(
                    PlanningIdentityPath,
                    Assets.Take(4).Select(item => item.Path).ToList(),
                    SelectedDuration,
                    SelectedLookCount,
                    FixedScene: UseExistingScenes,
                    PreserveOutfit: _inputModeIndex is >= 1 and <= 3),
                null,
                cancellation.Token);
            // A cancelled run that still returns leaves the previous recipe untouched. The catch
            // below restores the idle panels when the cancel throws.
            if (cancellation.IsCancellationRequested)
            {
                return;
            }

            _currentRecipe = result.Recipe;
            _currentPlans = result.Plans;
            _currentNovelty = result.Novelty;
            RenderRecipe(result.Recipe, result.Plans, result.Novelty);
            ShowRecipe();
            SaveProject();
            // Plans.Count may differ from SelectedLookCount, so the message reports the count
            // actually received.
            Status($"已生成 {result.Plans.Count} 套搭配方案（WOW {result.Novelty.Score}/100），可人工确认或换一批。");
        }
        catch (OperationCanceledException)
        {
            ShowIdle();
        }
        catch (Exception error)
        {
            ShowError("生成搭配方案失败：" + error.Message);
            Status("生成搭配方案失败：" + error.Message);
        }
        finally
        {
            _planning = false;
            RefreshGenerateState();
        }
    }

    // ---------------- 区域状态 ----------------

    private void ShowPlanning()
    {
        OotdResultPlaceholder.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        OotdRecipePanel.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        OotdScenePanel.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        OotdResultError.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        OotdResultBusy.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        OotdBusyText.Text = $"正在生成 {SelectedLookCount} 套搭配方案，随后出搭配图…";
        OotdBusyDetail.Text = "预计 3–6 分钟；搭配方案不额外收费，搭配图 ¥0.50/张，失败只退失败那张。";
    }

    private void ShowIdle()
    {
        OotdResultBusy.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        OotdResultError.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        OotdScenePanel.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        OotdSceneProgress.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        OotdResultPlaceholder.Visibility = _currentRecipe is null
            ? Microsoft.UI.Xaml.Visibility.Visible
            : Microsoft.UI.Xaml.Visibility.Collapsed;
        OotdRecipePanel.Visibility = _currentRecipe is null
            ? Microsoft.UI.Xaml.Visibility.Collapsed
            : Microsoft.UI.Xaml.Visibility.Visible;
    }

    private void ShowRecipe()
    {
        OotdResultBusy.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        OotdResultError.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        OotdScenePanel.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        OotdSceneProgress.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        OotdResultPlaceholder.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        OotdRecipePanel.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
    }

    private void ShowError(string message)
    {
        OotdResultBusy.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        OotdScenePanel.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        OotdSceneProgress.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        // The error keeps the recipe panel visible if a recipe exists, so a failed run does not
        // hide earlier results.
        OotdResultPlaceholder.Visibility = _currentRecipe is null
            ? Microsoft.UI.Xaml.Visibility.Visible
            : Microsoft.UI.Xaml.Visibility.Collapsed;
        OotdRecipePanel.Visibility = _currentRecipe is null
            ? Microsoft.UI.Xaml.Visibility.Collapsed
            : Microsoft.UI.Xaml.Visibility.Visible;
        OotdResultError.Text = message;
        OotdResultError.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
    }
}
