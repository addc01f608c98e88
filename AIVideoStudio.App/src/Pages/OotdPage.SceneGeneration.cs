/*
 * Turns an outfit-planning recipe into page content and drives the image-generation runs that
 * follow it. OnGenerateImages opens a history entry, shows placeholder cards, awaits
 * OotdPlanner.PlanAsync, then keeps the recipe, plans and novelty in _currentRecipe, _currentPlans
 * and _currentNovelty before rendering them and starting GenerateSceneImagesAsync.
 * OnGenerateScenes reuses the stored recipe to rebuild the cards and run the images again. The
 * _planning and _sceneGenerating flags, the two cancellation sources and the per-look
 * _imageBatchInFlight slots keep runs from overlapping. History entries are rebuilt from the
 * current cards and handed to App.ViewModel.RegisterOrUpdateOotdJob, with a separate entry for
 * video runs.
 */
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Nodes;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CoreDownloader = AIVideoStudio.Core.Services.Downloader;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Platform.Windows;
using Windows.Storage.Pickers;
using WinRT.Interop;
using AIVideoStudio.App.Platform;
using CommunityToolkit.Mvvm.Messaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class OotdPage : Page, INotifyPropertyChanged
{
    /// <summary>
    /// Fills the novelty line, the SKU summary and the look list from one planner result; every
    /// text is rebuilt on each call, so it can be called again for the same recipe.
    /// </summary>
    private void RenderRecipe(JsonObject recipe, IReadOnlyList<OotdPlan> plans, OotdNovelty? novelty)
    {
        // With no novelty data the line gets a fixed message and its tooltip is left as it was.
        if (novelty is null)
        {
            OotdNoveltyText.Text = "上次生成的搭配方案（可继续出图或换一批）。";
        }
        else
        {
            // Counters of zero are left out: score 80 with 2 new scenes, 0 new formats and 1 new
            // hook gives "WOW 80/100 · 新场景 2 · 新钩子 1".
            var bits = new List<string> { $"WOW {novelty.Score}/100" };
            if (novelty.NewScenes.Count > 0) bits.Add($"新场景 {novelty.NewScenes.Count}");
            if (novelty.NewFormats.Count > 0) bits.Add($"新格式 {novelty.NewFormats.Count}");
            if (novelty.NewHooks.Count > 0) bits.Add($"新钩子 {novelty.NewHooks.Count}");
            OotdNoveltyText.Text = string.Join(" · ", bits);

            // The tooltip lists the names behind each counter, plus the wildcard scene when it is
            // not empty.
            var detail = new List<string>();
            if (novelty.NewScenes.Count > 0) detail.Add("新场景：" + string.Join("、", novelty.NewScenes));
            if (novelty.NewFormats.Count > 0) detail.Add("新格式：" + string.Join("、", novelty.NewFormats));
            if (novelty.NewHooks.Count > 0) detail.Add("新钩子：" + string.Join("、", novelty.NewHooks));
            if (novelty.WildcardScene.Length > 0) detail.Add("意外场景：" + OotdPlanner.Describe(novelty.WildcardScene));
            ToolTipService.SetToolTip(OotdNoveltyText, string.Join("\n", detail));
        }

        // Without an object under "sku" the summary is cleared, so text from an earlier recipe
        // does not stay on screen.
        if (recipe["sku"] is JsonObject sku)
        {
            var checks = sku["structure_checklist"] as JsonArray;
            // Null and empty checklist entries are dropped; a missing checklist leaves mustShow
            // empty, and then the "必须露出" suffix is left off.
            var mustShow = checks is null ? "" : string.Join("、", checks.Select(item => item?.GetValue<string>() ?? "").Where(text => text.Length > 0));
            OotdSkuText.Text = $"识别：{Leaf(sku, "category")} · {Leaf(sku, "subcategory")} · {Leaf(sku, "fit")}/{Leaf(sku, "length")}" +
                (mustShow.Length > 0 ? $"；必须露出：{mustShow}" : "");
        }
        else
        {
            OotdSkuText.Text = "";
        }

        var cards = new List<OotdLookCard>();
        if (recipe["looks"] is JsonArray looks)
        {
            // Looks are matched to plans by position, so the planner has to return both lists in
            // the same order.
            for (var i = 0; i < looks.Count; i++)
            {
                if (looks[i] is not JsonObject look) continue;
                // If there are fewer plans than looks, the extra looks get an empty plan text
                // rather than an index error.
                var plan = i < plans.Count ? plans[i] : null;
                // The skip reason takes precedence over the plan description for a skipped look.
                var planText = OotdPlanner.IsSkipped(look) ? SkippedLookStatus(look)
                    : plan is null ? ""
                    : $"{OotdPlanner.Describe(plan.FormatId)} · {OotdPlanner.Describe(plan.SceneId)} · {OotdPlanner.Describe(plan.HookId)}";
                var pieces = new List<string>();
                var style = Leaf(look, "trend_anchor");
                if (style.Length > 0) pieces.Add("风格：" + style);
                var lead = Leaf(look, "statement_piece");
                if (lead.Length > 0) pieces.Add("亮点：" + lead);
                // Each garment slot goes through Piece; a slot that is missing or not an object is
                // only listed if Piece returns non-empty text.
                var bottom = Piece(look["bottom"] as JsonObject);
                var shoes = Piece(look["shoes"] as JsonObject);
                var bag = Piece(look["bag"] as JsonObject);
                var inner = Piece(look["inner"] as JsonObject);
                var outer = Piece(look["outerwear"] as JsonObject);
                if (bottom.Length > 0) pieces.Add("下装：" + bottom);
                if (shoes.Length > 0) pieces.Add("鞋：" + shoes);
                if (bag.Length > 0) pieces.Add("包：" + bag);
                if (inner.Length > 0) pieces.Add("内搭：" + inner);
                if (outer.Length > 0) pieces.Add("外套：" + outer);
                // Accessories are only listed when the array has entries; entries that are null or
                // empty are filtered out of the joined text.
                if (look["accessories"] is JsonArray accessories && accessories.Count > 0)
                {
                    var text = string.Join("、", accessories.Select(item => item?.GetValue<string>() ?? "").Where(text => text.Length > 0));
                    pieces.Add("配饰：" + text);
                }
                // Card numbers are 1-based, so card N is look index N-1 and plan N-1.
                cards.Add(new OotdLookCard
                {
                    Number = i + 1,
                    Persona = Leaf(look, "persona"),
                    PlanText = planText,
                    Pieces = string.Join("；", pieces),
                    Hook = "钩子：" + Leaf(look, "hook"),
                    Why = "为什么：" + Leaf(look, "why"),
                    Risk = "风险：" + Leaf(look, "risk")
                });
            }
        }
        // A new list is assigned instead of being edited in place, so the list control always
        // shows exactly this recipe's looks.
        OotdRecipeList.ItemsSource = cards;
    }

    // Record an OOTD generation run in history.
    private void StartOotdHistoryJob(int count)
    {
        // A blank task name falls back to AutoTaskName; otherwise the typed name is trimmed.
        var title = string.IsNullOrWhiteSpace(TaskNameBox?.Text) ? AutoTaskName(count) : TaskNameBox!.Text.Trim();
        // An ordinal check for "套" keeps the count from being appended twice: name "春装" with count
        // 3 becomes "春装 · 3 套", while a name that already contains "套" stays unchanged.
        if (!title.Contains("套", StringComparison.Ordinal)) title = $"{title} · {count} 套";
        // Replacing _historyJob means later UpdateOotdHistory calls write to this new entry, not
        // to the previous run's entry.
        _historyJob = new JobRecord
        {
            Id = Guid.NewGuid().ToString("N"),
            Title = title,
            TaskKind = JobTaskKind.Ootd,
            Status = JobStatus.Planning,
            CreatedAt = DateTimeOffset.Now
        };
        // Saves the entry right away, so the run shows in history while planning is still going
        // on.
        UpdateOotdHistory(JobStatus.Planning);
    }

    // Refresh the in-flight OOTD history entry from whatever state we have right now, and
    // persist it. Every scene of the page is kept in the entry.
    private void UpdateOotdHistory(JobStatus status, string? error = null)
    {
        // With no run started this is a no-op, which lets callers call it without checking first.
        if (_historyJob is null) return;
        _historyJob.Status = status;
        _historyJob.ErrorMessage = error;
        // The status detail is cleared only for in-progress states with no error, so a detail set
        // for a finished run is kept.
        if (error is null && status is JobStatus.Generating or JobStatus.Planning)
            _historyJob.StatusDetail = "";
        _historyJob.WorkDirectory = string.IsNullOrWhiteSpace(_sceneDirectory) ? null : _sceneDirectory;
        // The image and video lists are rebuilt from Scenes on every call, using case-insensitive
        // de-duplication, so clearing Scenes also empties the saved lists at the next update.
        _historyJob.ImageOutputPaths = Scenes
            .Where(card => card.HasImage)
            .Select(card => card.Path)
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        _historyJob.OotdVideoPaths = Scenes
            .Where(card => card.HasVideo)
            .Select(card => card.VideoPath)
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        // Each call with a terminal status sets CompletedAt again, so a later terminal update
        // moves the time forward.
        if (status is JobStatus.Completed or JobStatus.Failed or JobStatus.Cancelled)
            _historyJob.CompletedAt = DateTimeOffset.Now;
        // If there is no view model the entry is changed in memory but not registered.
        App.ViewModel?.RegisterOrUpdateOotdJob(_historyJob);
    }

    // Start a history entry for the video step. The base title is shortened first so that
    // the full title with its suffix stays within 50 characters.
    private void StartOotdVideoHistoryJob(IReadOnlyList<OotdSceneCard> cards, int seconds, string tier)
    {
        // The card list is kept so that later updates read this run's cards and not whatever
        // Scenes holds at that time.
        _videoRunCards = cards;
        // Video paths that exist before the run become the baseline; UpdateOotdVideoHistory leaves
        // them out, so only clips made by this run are recorded.
        _videoBaselinePaths = cards
            .Select(card => card.VideoPath)
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var suffix = $" · 视频 {cards.Count} 条 · {seconds}s {tier}";
        var baseTitle = string.IsNullOrWhiteSpace(TaskNameBox?.Text) ? AutoTaskName(cards.Count) : TaskNameBox!.Text.Trim();
        // Example: a three-character tier gives the 18-character suffix " · 视频 3 条 · 5s pro", so
        // maxBase is 32; Math.Max keeps at least one base character, which lets a very long suffix
        // push the title past 50.
        var maxBase = Math.Max(1, 50 - suffix.Length);
        if (baseTitle.Length > maxBase) baseTitle = baseTitle[..maxBase];
        _videoHistoryJob = new JobRecord
        {
            Id = Guid.NewGuid().ToString("N"),
            Title = baseTitle + suffix,
            TaskKind = JobTaskKind.Ootd,
            Status = JobStatus.Generating,
            CreatedAt = DateTimeOffset.Now,
            WorkDirectory = string.IsNullOrWhiteSpace(_sceneDirectory) ? null : _sceneDirectory
        };
        UpdateOotdVideoHistory(JobStatus.Generating);
    }

    // Fills videos ONLY — this must never clobber the run's image list.
    private void UpdateOotdVideoHistory(JobStatus status, string? error = null)
    {
        if (_videoHistoryJob is null) return;
        _videoHistoryJob.Status = status;
        _videoHistoryJob.ErrorMessage = error;
        _videoHistoryJob.WorkDirectory = string.IsNullOrWhiteSpace(_sceneDirectory) ? null : _sceneDirectory;
        // Only cards whose video path is not in the baseline are counted, and the image list is
        // never written, as the method's contract requires.
        _videoHistoryJob.OotdVideoPaths = _videoRunCards
            .Where(card => card.HasVideo && !_videoBaselinePaths.Contains(card.VideoPath))
            .Select(card => card.VideoPath)
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (status is JobStatus.Completed or JobStatus.Failed or JobStatus.Cancelled)
            _videoHistoryJob.CompletedAt = DateTimeOffset.Now;
        App.ViewModel?.RegisterOrUpdateOotdJob(_videoHistoryJob);
    }

    /// <summary>
    /// Plans the outfits and then renders their images in one chain; async void fits an event
    /// handler, so every failure is caught inside it.
    /// </summary>
    private async void OnGenerateImages(object sender, RoutedEventArgs e)
    {
        // Either busy flag blocks a second run, which keeps a double click from starting two
        // plans.
        if (_planning || _sceneGenerating) return;
        if (Assets.Count == 0) { Status("先添加商品图，再生成搭配图。"); return; }
        // Require an explicit choice up front — either hold an identity on 02, or
        // deliberately keep the original model ("沿用原图模特").
        if (!HasIdentity && !_keepOriginalModel)
        {
            Status("先在 02 选择出镜人物，或选择「沿用原图模特」。");
            return;
        }
        var count = SelectedLookCount;
        // The cost confirmation is skipped in existing-scenes mode, since that path generates no
        // images.
        if (!UseExistingScenes && !await ConfirmBatchGeneration(count))
            return;
        // Clears a deferred continuation left by an earlier run, so it cannot start images for a
        // plan that is being replaced.
        _pendingSceneGeneration = false;
        StartOotdHistoryJob(count);
        // Cleared before the placeholders are added because ShowScenePlaceholders only appends;
        // the placeholders then become cards 1..count, which later steps index by number.
        Scenes.Clear();
        // Give the result area something to show immediately; planning alone can take a
        // couple of minutes.
        ShowScenePlaceholders(1, count, $"正在生成 {count} 套搭配方案…通常 1–3 分钟（套数多时更久），可切页，方案会在后台继续");
        _planning = true;
        // Any earlier planning token is cancelled and disposed, and this run keeps its own
        // reference so it can still check its own token after _planCts is replaced.
        _planCts?.Cancel();
        _planCts?.Dispose();
        _planCts = new CancellationTokenSource();
        var cancellation = _planCts;
        RefreshGenerateState();
        try
        {
            // No more than the first four product images are sent to the planner.
            var result = await OotdPlanner.PlanAsync(new OotdPlanningRequest(
                PlanningIdentityPath,
                Assets.Select(item => item.Path).Take(4).ToList(),
                SelectedDuration,
                count,
                0,
                "",
                "",
                null,
                UseExistingScenes,
                _inputModeIndex is 1 or 2 or 3), null, cancellation.Token);
            // A result that comes back after cancellation is dropped without touching the stored
            // recipe; the finally block still runs.
            if (cancellation.IsCancellationRequested) return;
            _currentRecipe = result.Recipe;
            _currentPlans = result.Plans;
            _currentNovelty = result.Novelty;
            // The order matters: personas go onto the placeholder cards first, then the recipe is
            // drawn, then skipped looks override status and selection on their cards.
            ApplyScenePersonas(result.Recipe);
            RenderRecipe(result.Recipe, result.Plans, result.Novelty);
            ApplySkippedLooks(result.Recipe);
            if (UseExistingScenes)
            {
                // Existing-scenes mode ends here by mapping the uploaded images onto the
                // placeholder cards; no image jobs are started.
                ApplyExistingSceneImages(GeneratableLookIndexes(1, count));
                SaveProject();
                UpdateOotdHistory(JobStatus.Completed);
                Status("已使用现有场景图，勾选后即可生成视频。");
                return;
            }
            SaveProject();
            // If the user has moved to another page, image generation is put off:
            // _pendingSceneGeneration marks it, and the entry stays Generating with an explanatory
            // message.
            if (!_isActive)
            {
                _pendingSceneGeneration = true;
                UpdateOotdHistory(JobStatus.Generating, "方案已生成，切回 OOTD 页面后自动继续出图");
                Status("搭配方案已生成；切回本页后自动继续出图。");
                return;
            }
        }
        catch (OperationCanceledException)
        {
            // Both catch paths remove the placeholders and put a terminal state in history before
            // showing the idle or error view.
            Scenes.Clear();
            UpdateOotdHistory(JobStatus.Cancelled, "已取消");
            ShowIdle();
            return;
        }
        catch (Exception ex)
        {
            Scenes.Clear();
            UpdateOotdHistory(JobStatus.Failed, ex.Message);
            ShowError($"生成搭配图失败：{ex.Message}");
            Status($"生成搭配图失败：{ex.Message}");
            return;
        }
        finally
        {
            // _planning is reset here, before the image step after the try block, so the image
            // step's UI refresh no longer sees planning as busy.
            _planning = false;
            RefreshGenerateState();
        }
        // Only non-skipped look numbers are passed on; with count 5 and look 3 skipped this is [1,
        // 2, 4, 5].
        await GenerateSceneImagesAsync(GeneratableLookIndexes(1, count));
    }

    /// <summary>
    /// Switches the result area to the scene panel and appends count cards numbered from
    /// firstIndex; callers clear Scenes first when they want a fresh list.
    /// </summary>
    private void ShowScenePlaceholders(int firstIndex, int count, string status)
    {
        OotdResultBusy.Visibility = Visibility.Collapsed;
        OotdRecipePanel.Visibility = Visibility.Collapsed;
        OotdResultPlaceholder.Visibility = Visibility.Collapsed;
        OotdResultError.Visibility = Visibility.Collapsed;
        OotdScenePanel.Visibility = Visibility.Visible;
        for (var index = 0; index < count; index++)
            Scenes.Add(new OotdSceneCard { Number = firstIndex + index, Status = status });
        OotdSceneSummary.Text = status;
        // The bar is set to indeterminate with a range of 0..1, since the number of finished
        // images is not known yet.
        OotdSceneProgress.Visibility = Visibility.Visible;
        OotdSceneProgress.IsIndeterminate = true;
        OotdSceneProgress.Maximum = 1;
        OotdSceneProgress.Value = 0;
    }

    // 复用已有场景图模式：直接用用户上传的现成场景图，有几张用几张、循环对应到搭配方案。
    // 不改源图：沿用原地址。
    private void ApplyExistingSceneImages(IReadOnlyList<int> lookIndexes)
    {
        // Asset paths whose files no longer exist are left out, so the cycle below only uses
        // images that are present.
        var images = Assets.Select(item => item.Path).Where(File.Exists).ToList();
        if (images.Count == 0)
        {
            ShowError("没有可用的现有场景图。");
            return;
        }
        foreach (var number in lookIndexes)
        {
            // Numbers outside 1..Scenes.Count are ignored, which guards against a look list longer
            // than the cards.
            if (number < 1 || number > Scenes.Count) continue;
            var card = Scenes[number - 1];
            // Images are reused in a cycle: with 2 images, looks 1–5 get images 1, 2, 1, 2, 1, and
            // the status shows that image number unless there is only one image.
            card.Path = images[(number - 1) % images.Count];
            card.Status = images.Count == 1 ? "已有场景图" : $"已有场景图 {(number - 1) % images.Count + 1}";
            card.IsSelected = true;
        }
        OotdSceneSummary.Text = $"已使用 {images.Count} 张现有场景图；勾选后出视频。";
        OotdSceneProgress.Visibility = Visibility.Collapsed;
        RefreshGenerateState();
    }

    /// <summary>
    /// Copies each look's persona onto the card at the same index, up to the shorter of the two
    /// lists; skipped looks keep whatever persona their card already had.
    /// </summary>
    private void ApplyScenePersonas(JsonObject recipe)
    {
        if (recipe["looks"] is not JsonArray looks) return;
        for (var index = 0; index < Scenes.Count && index < looks.Count; index++)
        {
            if (OotdPlanner.IsSkipped(looks[index] as JsonObject)) continue;
            Scenes[index].Persona = Leaf(looks[index] as JsonObject, "persona");
        }
    }

    private static string SkippedLookStatus(JsonObject? look)
    {
        // A missing look or an empty reason falls back to the generic message that the look failed
        // validation.
        var reason = look?["skip_reason"]?.GetValue<string>() ?? "";
        return reason.Length > 0 ? $"已跳过：{reason}" : "方案未通过校验，已跳过";
    }

    private bool IsSkippedLookNumber(int number)
    {
        // Numbers are 1-based; with no recipe or an out-of-range number the look counts as not
        // skipped.
        if (_currentRecipe?["looks"] is not JsonArray looks || number < 1 || number > looks.Count) return false;
        return OotdPlanner.IsSkipped(looks[number - 1] as JsonObject);
    }

    private IReadOnlyList<int> GeneratableLookIndexes(int first, int count)
        => Enumerable.Range(first, count).Where(number => !IsSkippedLookNumber(number)).ToList();

    /// <summary>
    /// Cards that already have an image are left alone, so a look that became skipped does not hide
    /// an existing result.
    /// </summary>
    private void ApplySkippedLooks(JsonObject? recipe)
    {
        if (recipe?["looks"] is not JsonArray looks) return;
        for (var index = 0; index < Scenes.Count && index < looks.Count; index++)
        {
            if (!OotdPlanner.IsSkipped(looks[index] as JsonObject) || Scenes[index].HasImage) continue;
            Scenes[index].Status = SkippedLookStatus(looks[index] as JsonObject);
            Scenes[index].IsSelected = false;
        }
    }

    /// <summary>
    /// Runs the images again from the stored recipe without planning again; it needs a recipe from
    /// an earlier OnGenerateImages.
    /// </summary>
    private async void OnGenerateScenes(object sender, RoutedEventArgs e)
    {
        if (_sceneGenerating || _planning) return;
        if (_currentRecipe is null || _currentPlans.Count == 0) { Status("先生成搭配图，再出场景图。"); return; }
        if (!HasIdentity && !_keepOriginalModel)
        {
            Status("先在 02 选择出镜人物，或选择「沿用原图模特」。");
            return;
        }
        // Existing-scenes mode rebuilds the cards and maps the uploaded images, with the same
        // steps and order as the planning path.
        if (UseExistingScenes)
        {
            Scenes.Clear();
            ShowScenePlaceholders(1, _currentPlans.Count, "使用已有场景图…");
            ApplyScenePersonas(_currentRecipe);
            ApplySkippedLooks(_currentRecipe);
            ApplyExistingSceneImages(GeneratableLookIndexes(1, _currentPlans.Count));
            SaveProject();
            UpdateOotdHistory(JobStatus.Completed);
            Status("已使用现有场景图，勾选后即可生成视频。");
            return;
        }
        var generatableCount = GeneratableLookIndexes(1, _currentPlans.Count).Count;
        // When every look is skipped it returns without a message and without asking for
        // confirmation.
        if (generatableCount == 0)
            return;
        if (!await ConfirmBatchGeneration(generatableCount)) return;
        await GenerateScenesCoreAsync();
    }

    /// <summary>
    /// Rebuilds one card per plan, so the card count follows _currentPlans even if the looks array
    /// is a different length.
    /// </summary>
    private async Task GenerateScenesCoreAsync()
    {
        if (_currentRecipe is null || _currentPlans.Count == 0) return;
        Scenes.Clear();
        var looks = _currentRecipe["looks"] as JsonArray;
        for (var number = 1; number <= _currentPlans.Count; number++)
        {
            // A plan with no matching look gets a null look, and IsSkipped decides the card's
            // status.
            var look = looks is not null && number - 1 < looks.Count ? looks[number - 1] as JsonObject : null;
            var skipped = OotdPlanner.IsSkipped(look);
            Scenes.Add(new OotdSceneCard
            {
                Number = number,
                Persona = skipped ? "" : Leaf(look, "persona"),
                Status = skipped ? SkippedLookStatus(look) : "等待生成",
                IsSelected = !skipped
            });
        }
        await GenerateSceneImagesAsync(GeneratableLookIndexes(1, _currentPlans.Count));
    }

    /// <summary>
    /// Renders images for the given 1-based look numbers, with at most three running at once, and
    /// reports the total when all of them have finished or the run was cancelled.
    /// </summary>
    private async Task GenerateSceneImagesAsync(IReadOnlyList<int> lookIndexes)
    {
        var recipe = _currentRecipe;
        if (recipe is null || _currentPlans.Count == 0 || lookIndexes.Count == 0) return;
        // A look index can occur twice; never spend two image jobs re-rendering one look.
        lookIndexes = lookIndexes.Where(number => !IsSkippedLookNumber(number)).Distinct().ToList();
        if (lookIndexes.Count == 0)
        {
            OotdSceneSummary.Text = "没有可出图的搭配方案：未通过的 LOOK 已跳过。";
            Status(OotdSceneSummary.Text);
            return;
        }
        // 重入保护：已有同一套在出图时直接返回，避免重复出图。Only looks this run makes are flagged, each
        // cleared when its image job ends (GenerateOneSceneAsync) or here when existing images are used.
        Array.Resize(ref _imageBatchInFlight, Math.Max(_imageBatchInFlight.Length, lookIndexes.Max() + 1));
        // If any requested look is already rendering, the whole call returns, so a second request
        // never starts a duplicate job for the same look.
        if (lookIndexes.Any(index => Volatile.Read(ref _imageBatchInFlight[index]) != 0))
            return;
        foreach (var index in lookIndexes) _imageBatchInFlight[index] = 1;
        if (UseExistingScenes)
        {
            ApplyExistingSceneImages(lookIndexes);
            SaveProject();
            // In existing-scenes mode no job ends later to clear the flags, so they are cleared
            // here.
            foreach (var index in lookIndexes) _imageBatchInFlight[index] = 0;
            return;
        }
        var count = lookIndexes.Count;
        // Cancelling the earlier scene token before replacing it stops any leftover jobs from the
        // last run.
        _sceneGenerating = true;
        _sceneCts?.Cancel();
        _sceneCts?.Dispose();
        _sceneCts = new CancellationTokenSource();
        var cancellation = _sceneCts;
        SceneGenerateButton.IsEnabled = false;
        OotdResultBusy.Visibility = Visibility.Collapsed;
        OotdRecipePanel.Visibility = Visibility.Collapsed;
        OotdResultPlaceholder.Visibility = Visibility.Collapsed;
        OotdResultError.Visibility = Visibility.Collapsed;
        OotdScenePanel.Visibility = Visibility.Visible;
        OotdSceneProgress.Visibility = Visibility.Visible;
        OotdSceneProgress.IsIndeterminate = true;
        OotdSceneProgress.Maximum = Math.Max(1, count);
        OotdSceneProgress.Value = 0;
        // Each run writes to its own timestamped folder, and the history entry then points to that
        // folder.
        _sceneDirectory = Path.Combine(AppPaths.RootDirectory, "ootd", "scenes", DateTime.Now.ToString("yyyyMMdd-HHmmss"));
        Directory.CreateDirectory(_sceneDirectory);
        var completed = 0;
        // 最多 3 张同时出图。
        using var gate = new SemaphoreSlim(3);
        // Inputs are copied into locals before the thread-pool tasks start, so they do not read
        // page state that may change while they run.
        var skuPaths = Assets.Select(item => item.Path).Take(4).ToList();
        var identityPath = PlanningIdentityPath;
        var sceneDirectory = _sceneDirectory;
        var tasks = new List<Task>();
        try
        {
            foreach (var lookIndex in lookIndexes)
                tasks.Add(Task.Run(async () =>
                {
                    if (await GenerateOneSceneAsync(
                        cancellation, recipe, skuPaths, identityPath, sceneDirectory, sceneDirectory, lookIndex, gate))
                        Interlocked.Increment(ref completed);
                }, cancellation.Token));
            await Task.WhenAll(tasks);
        }
        catch (OperationCanceledException) { }
        finally
        {
            _sceneGenerating = false;
            SceneGenerateButton.IsEnabled = _currentRecipe is not null;
            OotdSceneProgress.Value = completed;
            OotdSceneProgress.Visibility = Visibility.Collapsed;
            // okCount counts every card with an image, including ones from earlier runs, while
            // completed counts only this run.
            var okCount = Scenes.Count(card => card.HasImage);
            var skippedCount = Scenes.Count(card => IsSkippedLookNumber(card.Number));
            var skippedSuffix = skippedCount > 0 ? $"；{skippedCount} 套方案未通过校验，已跳过" : "";
            // Example: 5 requested and 4 succeeded gives "本次完成 4/5" together with the overall
            // total; only a full run gets the short summary.
            OotdSceneSummary.Text = completed == count
                ? $"已生成 {okCount} 张搭配图，勾选后出视频。{skippedSuffix}"
                : $"本次完成 {completed}/{count} 张，共 {okCount} 张；失败/取消的图片没有扣费，可再补一次。{skippedSuffix}";
            Status(OotdSceneSummary.Text);
            // The run is saved as Completed when at least one image succeeded, otherwise as Failed
            // with a message.
            UpdateOotdHistory(completed > 0 ? JobStatus.Completed : JobStatus.Failed,
                completed > 0 ? null : "搭配图没有生成成功");
            NotifyQuote();
            RefreshGenerateState();
        }
    }


}
