/*
 * Runs a batch photo shoot from the composer page. It turns the selected batch items into per-unit
 * work, crossing each product unit with every buyer-show batch when those exist. It then settles
 * the style, identity and look choices once for the whole batch. Next it quotes the price and
 * shows a confirmation dialog. After confirmation, it hands each unit to SubmitPhotoBatchUnitAsync
 * through a bounded parallel loop. In client mode, one preparing card per unit is registered
 * first, and the catch blocks and ReportPhotoBatchFailure settle any card that never finished
 * preparing.
 */
using System.Text.Json;
using Windows.Graphics.Imaging;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.Platform.StyleShootV2;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using WinUiApplication = Microsoft.UI.Xaml.Application;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// Snapshots the batch settings, references and identity once, prices them, asks for
    /// confirmation and then submits every unit with those same values, reporting totals through
    /// SubmitNotice or SubmitError.
    /// </summary>
    private async Task ShootPhotoAsync(bool silent, string? debugLabel = null, CancellationToken cancellationToken = default)
    {
        // A reference batch takes a separate path and skips the IsSubmitting guard below.
        if (ViewModel.HasReferenceBatch)
        {
            await SubmitReferenceBatchAsync();
            return;
        }
        // Because && binds tighter than ||, this returns when a submission is already running, or
        // when the batch inputs are not ready and there are no buyer-show items either.
        if (ViewModel.IsSubmitting || !ViewModel.PhotoBatchInputsReady && !ViewModel.HasBuyerShowPhotoBatchItems) return;
        // Every later return sits inside the try, so the finally block always clears this flag;
        // the guard above returns before the flag is set.
        ViewModel.IsSubmitting = true;
        ViewModel.SubmitError = "";
        ViewModel.SubmitNotice = "";
        Logger.Write("批量拍照提交：点击开始生成 · " + CrashDiagnostics.Memory());
        // The account token is read once here and passed to every unit, so all units submit under
        // the same value even if Settings changes during the awaits that follow.
        var account = Settings.CloudAccountToken;
        // Declared outside the try so both catch blocks can sweep any cards that are still
        // preparing.
        JobRecord[]? preparingJobs = null;
        try
        {
        // Resolved inside the try, so an exception from the configuration check becomes
        // SubmitError instead of escaping the handler.
        var baseUrl = CloudEndpointConfiguration.RequireConfiguredBaseUrl(Settings.CloudBaseUrl);
        // Only selected items that have not been submitted yet take part, so running the batch
        // again after a partial failure retries only what remains.
        PhotoBatchSelection[] selectedPhotoUnits = ViewModel.PhotoBatchItems
            .Where(item => item.IsSelected && !item.Submitted)
            .ToArray();
        // C36: the viewmodel list feeds the pipeline; PhotoBatchUnit is the neutral
        // per-unit shape the sidecar accepts.
        var photoBatchUnits = selectedPhotoUnits
            .Select(item => new PhotoBatchUnit(
                item.Name,
                item.Unit.Paths.ToArray(),
                item.Unit.CatalogSource,
                item.Unit.LookBoard,
                item.Unit.BuyerShow,
                item.Unit.BuyerShowBatchId,
                item.Unit.BuyerShowAutoStyle,
                item.Unit.BuyerShowDesignAction))
            .ToArray();
        // Several buyer-show batches without a garment batch are shot on the current images, as one
        // unit, and expanded over the batches below.
        if (photoBatchUnits.Length == 0 && ViewModel.HasBuyerShowPhotoBatchItems)
            photoBatchUnits = [new PhotoBatchUnit("当前款", ViewModel.AllImagePaths.Concat(ViewModel.ProductImagePaths).ToArray())];
        // Each batch is copied with its photos cut down to non-blank paths that exist on disk,
        // keeping at most the first 12.
        var buyerShowBatches = (ViewModel.BuyerShowPhotoBatches ?? Array.Empty<BuyerShowPhotoBatch>())
            .Select(batch => batch with
            {
                Photos = batch.Photos.Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path)).Take(12).ToArray()
            })
            .ToArray();
        // Batches left with no usable photos are dropped entirely.
        var capturedBuyerShowBatches = buyerShowBatches
            .Where(batch => batch.Photos.Count > 0)
            .ToArray();
        // This is the legacy fixed-action photo list, filtered and capped at 12 the same way as
        // the batches above.
        var buyerShowPhotos = (ViewModel.BuyerShowFixedActionPaths ?? Array.Empty<string>())
            .Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path))
            .Take(12)
            .ToArray();
        // The product-by-buyer-show expansion applies only when there are units, none of them is
        // itself a buyer-show unit, and at least one usable buyer-show photo exists.
        bool productUnitsWithBuyerShow = photoBatchUnits.Length > 0
            && photoBatchUnits.All(unit => !unit.BuyerShow)
            && (capturedBuyerShowBatches.Length > 0 || buyerShowPhotos.Length > 0);
        // The pending legacy job is consulted only when no version-2 batch survived the filtering.
        var buyerShowJob = productUnitsWithBuyerShow && capturedBuyerShowBatches.Length == 0
            ? ViewModel.PendingBuyerShow
            : null;
        // Both flags stay false when there is no legacy job.
        bool buyerShowDesignAction = buyerShowJob?.ActionMode == "design";
        bool buyerShowAutoStyle = buyerShowJob?.AutoStyle == true;
        var buyerShowWork = new List<BuyerShowBatchWork>();
        if (productUnitsWithBuyerShow)
        {
            // Compatibility path for the legacy single-batch state. Version-2 batches
            // are always used preferentially.
            var recipeBatches = capturedBuyerShowBatches.Length > 0
                ? capturedBuyerShowBatches
                : new[]
                {
                    new BuyerShowPhotoBatch(
                        buyerShowJob?.TemplateId ?? "",
                        buyerShowJob?.Name ?? "买家秀照片",
                        buyerShowPhotos,
                        buyerShowJob?.AutoStyle ?? false,
                        false,
                        0,
                        default,
                        buyerShowJob?.ActionMode ?? "keep")
                };
            // The outer loop runs over units and the inner one over recipes, so the work is
            // grouped by unit. For example, 2 units and batches A and B give u0·A, u0·B, u1·A,
            // u1·B, each carrying its mainIndex.
            for (int mainIndex = 0; mainIndex < photoBatchUnits.Length; mainIndex++)
            foreach (var recipe in recipeBatches)
            {
                // The expanded unit keeps only name, paths, catalog source and look board, so its
                // BuyerShow flag stays at the constructor's default.
                var main = photoBatchUnits[mainIndex];
                buyerShowWork.Add(new BuyerShowBatchWork(
                    new PhotoBatchUnit(
                        $"{main.Name} · {recipe.Name}",
                        main.Paths.ToArray(),
                        main.CatalogSource,
                        main.LookBoard),
                    recipe.Photos.ToArray(),
                    main.Paths.ToArray(),
                    recipe.ActionMode == "design",
                    recipe.AutoStyle,
                    mainIndex));
            }
        }
        // Once expanded, the work items replace the selected units. Units, selections and job ids
        // below are all indexed in the same order as preparationUnits; each work item reports to the
        // unit it came from (the current images, which no unit lists, to a selection of their own).
        var preparationUnits = buyerShowWork.Count > 0
            ? buyerShowWork.Select(work => work.Unit).ToArray()
            : photoBatchUnits;
        // A SelectionIndex past the end of selectedPhotoUnits happens for the synthetic
        // current-images unit, which then gets a fresh selection of its own.
        var preparationSelections = buyerShowWork.Count > 0
            ? buyerShowWork.Select(work => selectedPhotoUnits.ElementAtOrDefault(work.SelectionIndex) ?? new PhotoBatchSelection(work.Unit)).ToArray()
            : selectedPhotoUnits;
        // Any buyer-show involvement turns off the style-reference handling below and forces
        // client mode.
        bool batchMayUseStyleAsModelIdentity = preparationUnits.Any(unit => unit.BuyerShow)
            || productUnitsWithBuyerShow;
        // Each failure here returns before any card exists, so only SubmitError and the finally
        // block are involved.
        if (!batchMayUseStyleAsModelIdentity && ViewModel.HasPhotoStyleReference)
        {
            // These style calls run with CancellationToken.None, not with the method's token.
            await EnsureFullStyleShootSelectionAsync(CancellationToken.None);
            if (!TryRestoreStyleShootSelection())
            {
                ViewModel.SubmitError = "风格引用没有完整加载，请重新选择风格或退出风格拍照后再提交。";
                return;
            }
            if (!await RefreshStyleShootReferenceForTaskAsync(CancellationToken.None))
            {
                ViewModel.SubmitError = "风格参考读取失败，未提交批量任务。";
                return;
            }
        }
        // W179: snapshot ONE photo settings value for the whole batch so every
        // task shoots with identical settings.
        var batchPhotoSettings = ViewModel.CaptureCatalogPhotoBatchSettings();
        // ToArray freezes the reference list, so later edits to the view model do not reach units
        // that are still being prepared.
        var batchReferences = ViewModel.StyleReferenceImagePaths.ToArray();
        // Style mode also requires the restored selection, which the block above checked for
        // non-buyer-show batches.
        var batchStyleMode = !batchMayUseStyleAsModelIdentity
            && ViewModel.HasPhotoStyleReference
            && _styleShootSelection != null;
        var confirmedStyleLook = _identityLookPreview;
        // The previewed look is used only when identity comes from the look board and the
        // appearance path is blank or matches the preview path, ignoring case.
        bool batchUsesConfirmedLook = confirmedStyleLook is not null
            && batchPhotoSettings.Photo.IdentitySource == ModelPhotoIdentitySource.LookBoard
            && (string.IsNullOrWhiteSpace(batchPhotoSettings.Photo.AppearancePath)
                || string.Equals(
                    batchPhotoSettings.Photo.AppearancePath,
                    confirmedStyleLook.Path,
                    StringComparison.OrdinalIgnoreCase));
        var batchIdentityLook = batchUsesConfirmedLook;
        var batchIdentityLookPath = batchIdentityLook
            ? confirmedStyleLook!.Path
            : null;
        var batchIdentityLookDescription = batchIdentityLook
            ? confirmedStyleLook!.Description
            : null;
        // Keep honoring direct state in case the preview card was cleared but
        // Settings still holds a valid user-selected Look.
        if (!batchIdentityLook
            && confirmedStyleLook is null
            && batchPhotoSettings.Photo.IdentitySource == ModelPhotoIdentitySource.LookBoard
            && !string.IsNullOrWhiteSpace(batchPhotoSettings.Photo.AppearancePath)
            && File.Exists(batchPhotoSettings.Photo.AppearancePath))
        {
            // With no preview card, an existing appearance file on the look board is used by path
            // alone, with no description.
            batchIdentityLook = true;
            batchIdentityLookPath = batchPhotoSettings.Photo.AppearancePath;
            batchIdentityLookDescription = null;
        }
        // Buyer-show batches are always client mode. Otherwise, pose replication must be off and
        // at least one of scratch identity, style mode, an identity look, or non-product
        // references with no director mode and no fixed action must hold.
        bool batchClientMode = batchMayUseStyleAsModelIdentity
            || !ViewModel.ImageReplicatePose
            && (batchPhotoSettings.Photo.IdentitySource == ModelPhotoIdentitySource.Scratch
                || batchStyleMode
                || batchIdentityLook
                || (!ViewModel.IsProductPhoto
                    && batchReferences.Length > 0
                    && !ViewModel.UseImageDirectorMode && !ViewModel.HasImageFixedAction1
                    && !ViewModel.HasImageFixedAction2 && !ViewModel.HasImageFixedAction3));
        StyleBatchIdentityPlan? styleIdentityPlan = null;
        // The identity plan is built only for client batches that are not buyer-show, have no look
        // and are not scratch.
        if (batchClientMode
            && !batchMayUseStyleAsModelIdentity
            && !batchIdentityLook
            && batchPhotoSettings.Photo.IdentitySource != ModelPhotoIdentitySource.Scratch)
        {
            ViewModel.SubmissionStage = "正在确认人物身份…";
            // This branch has no buyer-show work, so photoBatchUnits here is the same array as
            // preparationUnits.
            styleIdentityPlan = await PrepareStyleBatchIdentityAsync(photoBatchUnits, batchPhotoSettings, CancellationToken.None);
            // A null plan ends the submission before the dialog; the finally block still clears
            // IsSubmitting.
            if (styleIdentityPlan is null) return;
            // The identity step may set a look preview; if it does, the whole batch switches to
            // that look.
            if (_identityLookPreview is { } batchLook)
            {
                batchIdentityLook = true;
                batchIdentityLookPath = batchLook.Path;
                batchIdentityLookDescription = batchLook.Description;
                ViewModel.SetIdentityLookActive(true);
                Logger.Write("批量拍照：身份选择时选中妆发 Look，整批改用该 Look。");
            }
        }
        // W179: the workflow template JSON is only consumed by the server-side
        // RunningHub branch; the client shoot path never reads it, so it is
        // only serialized for non-client batches.
        string? batchTemplate = batchClientMode
            ? null
            : JsonSerializer.Serialize(ViewModel.BuildJobRecord());
        // Under version 2, the task count is main × recipe.
        int photoCount = buyerShowWork.Count > 0
            ? buyerShowWork.Sum(work => Math.Clamp(work.Photos.Count, 1, 12))
            : photoBatchUnits.Sum(ViewModel.PhotoTaskOutputCount);
        // One 30-second timeout covers both quotes. If it expires, the OperationCanceledException
        // catch reports it, and at that point there are no cards to sweep.
        using var quoteCts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        ViewModel.SubmissionStage = "正在核对批量图片和费用…";
        // W181: price the unit with the quality string the task will really carry,
        // so a 2K/4K batch is not charged the 1K rate.
        var photoBatchPrice = await Billing.GetUnitPriceAsync(
            "aiimage-shot", "image-2.5-sunburst", quoteCts.Token, batchPhotoSettings.Photo.Resolution);
        // The same check follows each later await as well: the director quote and the dialog.
        EnsureBatchSubmissionStillValid();
        var photoFinish = batchPhotoSettings.Photo.PhotoFinish;
        // The after-effect line costs 5 hundredths per photo, so 16 photos add 80 hundredths,
        // shown as ¥0.80.
        int afterEffectLineHundredths = photoFinish is { Enabled: true } ? photoCount * 5 : 0;
        // The director quote applies only to server batches with PhotoCreativeVersion 1; otherwise
        // it adds nothing.
        int photoDirectorHundredths =
            !batchClientMode && batchPhotoSettings.Photo.PhotoCreativeVersion == 1
            ? await PhotoDirectorPricing.QuoteAsync(
                photoBatchUnits.Length,
                batchPhotoSettings.Photo.Count,
                batchReferences.Length,
                batchPhotoSettings.Photo.IdentitySource,
                quoteCts.Token)
            : 0;
        EnsureBatchSubmissionStillValid();
        // All amounts are in hundredths of a yuan and are divided by 100m only for display, so
        // 1234 is shown as ¥12.34.
        int photoBillableHundredths = photoBatchPrice.CostFor(photoCount);
        int combinedBillableHundredths = photoBillableHundredths
            + afterEffectLineHundredths
            + photoDirectorHundredths;
        // The dialog width is the window width minus 120, held between 240 and 640; a 500-wide
        // window gives 380.
        var confirm = new StackPanel { Spacing = 12, Width = Math.Max(240, Math.Min(640, XamlRoot.Size.Width - 120)) };
        string costDescription;
        if (productUnitsWithBuyerShow)
        {
            // With at most one captured batch, the per-product count comes from the first work
            // item, or from the legacy photos when there is no work, for example 3 products × 4 =
            // 12.
            costDescription = capturedBuyerShowBatches.Length <= 1
                ? $"{photoBatchUnits.Length} 个商品 × {(buyerShowWork.Count > 0 ? buyerShowWork[0].Photos.Count : buyerShowPhotos.Length)} 张买家秀 = {photoCount} 张"
                : $"{photoBatchUnits.Length} 个商品 × {capturedBuyerShowBatches.Length} 个买家秀批次 = {photoCount} 张";
        }
        else
        {
            // Buyer-show batches count their own photos per batch, so no single per-task count is
            // shown.
            costDescription = batchMayUseStyleAsModelIdentity
                ? $"{photoBatchUnits.Length} 个照片批次 × 各自张数 = {photoCount} 张"
                : $"{photoBatchUnits.Length} 个独立任务 × 每任务 {batchPhotoSettings.Photo.Count} 张 = {photoCount} 张";
        }
        // The total shown here already includes the director and after-effect lines, which are
        // itemised below.
        confirm.Children.Add(new TextBlock
        {
            Text = $"{costDescription}\n合计 ¥{combinedBillableHundredths / 100m:0.00}，确认后开始生成。",
            TextWrapping = TextWrapping.Wrap
        });
        // This note is shown only when the batch will use the look's face, hair and makeup
        // directly.
        if (batchIdentityLook)
        {
            confirm.Children.Add(new TextBlock
            {
                Text = "人物：已选妆发 Look；本批直接使用这张图的脸、发型和妆容，不生成 look card。",
                TextWrapping = TextWrapping.Wrap
            });
        }
        // A null plan makes the comparison false, so this note appears only when the plan both
        // lacks identities and names a fallback model.
        if (styleIdentityPlan?.MissingUnitCount > 0 && styleIdentityPlan.FallbackModelName is { } fallbackModel)
        {
            confirm.Children.Add(new TextBlock
            {
                Text = $"{styleIdentityPlan.MissingUnitCount} 个任务没有可用人物身份，已选用模特「{fallbackModel}」；生成时不会从风格参考借人物。",
                TextWrapping = TextWrapping.Wrap
            });
        }
        // W140.3: itemised billing so the operator can see what the extra
        // Director analysis and after-effect steps cost before confirming.
        if (photoDirectorHundredths > 0)
        {
            confirm.Children.Add(new TextBlock
            {
                Text = $"含导演分析与编排 ¥{photoDirectorHundredths / 100m:0.00}，失败或备用分析按实际结算。",
                TextWrapping = TextWrapping.Wrap
            });
        }
        if (afterEffectLineHundredths > 0)
        {
            confirm.Children.Add(new TextBlock
            {
                Text = $"含后期 {photoCount} 张 × 0.05 元 = ¥{afterEffectLineHundredths / 100m:0.00}；原图和后期图分别保存。",
                TextWrapping = TextWrapping.Wrap
            });
        }
        // The gallery lists the original selections, not the expanded unit-by-batch work items.
        var gallery = new GridView { SelectionMode = ListViewSelectionMode.None, MaxHeight = Math.Max(160, Math.Min(360, XamlRoot.Size.Height - 300)) };
        gallery.ItemsSource = selectedPhotoUnits;
        gallery.ItemTemplate = CreatePhotoBatchSelectionTemplate();
        confirm.Children.Add(gallery);
        // Cancel is the primary button and confirm is the secondary one, and with no default
        // button Enter does not confirm.
        var dialog = new ContentDialog { Title = "确认批量拍照和费用", Content = confirm, XamlRoot = XamlRoot, RequestedTheme = ElementTheme.Dark, PrimaryButtonText = "取消", SecondaryButtonText = $"确认生成 {photoCount} 张 · ¥{combinedBillableHundredths / 100m:0.00}", DefaultButton = ContentDialogButton.None, PrimaryButtonStyle = (Style)WinUiApplication.Current.Resources["GlassButtonStyle"], SecondaryButtonStyle = (Style)WinUiApplication.Current.Resources["PrimaryActionButtonStyle"] };
        dialog.Resources["ContentDialogMaxWidth"] = 720d; dialog.Resources["ContentDialogBackground"] = WinUiApplication.Current.Resources["SurfaceSolidBrush"];
        // Only the secondary button continues; closing the dialog any other way ends without
        // submitting.
        if ((await dialog.ShowAsync()) != ContentDialogResult.Secondary) return;
        EnsureBatchSubmissionStillValid();
        // Stays null for server batches, which also leaves preparingJobs null.
        string[]? batchJobIds = null;
        if (batchClientMode)
        {
            // W179 multi-item parallel: ONE metadata id per photo.
            batchJobIds = preparationUnits.Select(_ => Guid.NewGuid().ToString("N")).ToArray();
            // Seed each card as waiting (等待准备) while preparation runs.
            preparingJobs = preparationUnits.Select((item, i) => new JobRecord
            {
                Id = batchJobIds![i],
                CreatedAt = DateTimeOffset.Now,
                Title = $"批量拍照 {i + 1}/{preparationUnits.Length} · {item.Name}",
                TaskKind = JobTaskKind.Image,
                ImageGenerationCount = i < buyerShowWork.Count ? Math.Clamp(buyerShowWork[i].Photos.Count, 1, 12)
                    : item.BuyerShow ? Math.Clamp(item.Paths.Count, 1, 12) : batchPhotoSettings.Photo.Count,
                WorkDirectory = Services.JobStore.GetWorkDirectory(batchJobIds![i]),
                AspectRatioOverride = ViewModel.ImageAspectRatioValue ?? batchPhotoSettings.Photo.AspectRatio,
                ImageResolution = batchPhotoSettings.Photo.Resolution,
                PhotoLineSet = ViewModel.PhotoLineSetFor(batchPhotoSettings.CaptureMode),
                ImageGenerationContractVersion = 2,
                PhotoCaptureMode = batchPhotoSettings.CaptureMode,
                PhotoTextCompanions = ViewModel.PhotoTextCompanions,
                ImageIdentitySource = batchPhotoSettings.Photo.IdentitySource,
                ImageReplicatePose = !batchStyleMode && batchPhotoSettings.Photo.Replicate,
                PhotoFinish = batchPhotoSettings.Photo.PhotoFinish,
                CatalogSource = item.CatalogSource,
                Status = JobStatus.Preparing,
                StatusDetail = "等待准备",
                TemplateId = "client_shoot:image",
                RunningHubTaskId = batchJobIds![i],
                Items = [new JobItem { OriginalPath = item.Paths.FirstOrDefault() ?? "", Status = JobStatus.GeneratingImages }],
                LiveOutputItems = Math.Clamp(ViewModel.PhotoTaskOutputCount(item), 1, 12)
            }).ToArray();
            // The cards are registered before the loop starts, so every unit appears as waiting
            // while earlier units are still being prepared.
            foreach (var job in preparingJobs) ViewModel.RegisterClientShootPreparing(job);
        }
        // Progress is counted against preparationUnits, the expanded work when it exists.
        ViewModel.BeginSubmissionProgress(preparationUnits.Length);
        // W196 credit: freeze the exact server PhotoFrames plan for the batch submit.
        var baseFramingPlan = ViewModel.BuildFramingPlan(Math.Clamp(batchPhotoSettings.Photo.Count, 1, 30));
        // A single ledger, and in style mode a single run cache, is shared by every unit of this
        // batch.
        var batchShotLedger = new StyleOutfitBatchShotLedger();
        var v2RunCache = batchStyleMode
            ? new AIVideoStudio.App.Platform.StyleShootV2.StyleShootV2RunCache()
            : null;
        // Units run in parallel, with at most MaxConcurrentJobs held between 1 and 8; a setting of
        // 20 runs 8 at a time. The loop itself gets a default token, and each callback receives
        // the unit's index into the parallel arrays.
        var batchResult = await PhotoBatchPreparationLoop.RunAsync(
            preparationUnits,
            (i, item) => SubmitPhotoBatchUnitAsync(
                i,
                item,
                preparationSelections[i],
                batchPhotoSettings,
                batchTemplate,
                batchReferences,
                batchStyleMode,
                batchIdentityLook,
                batchIdentityLookPath,
                batchIdentityLookDescription,
                styleIdentityPlan,
                buyerShowWork,
                buyerShowDesignAction,
                buyerShowAutoStyle,
                buyerShowPhotos,
                baseFramingPlan,
                batchShotLedger,
                v2RunCache,
                batchJobIds,
                preparingJobs,
                account,
                baseUrl),
            (i, processed) => ViewModel.ReportSubmissionProgress(i, processed),
            (i, submitted) => ViewModel.ReportSubmissionCompleted(i, submitted),
            (i, error) => ReportPhotoBatchFailure(ViewModel, preparationSelections[i], preparingJobs?[i], error),
            i => ViewModel.SubmissionStage = $"正在准备 {i + 1}/{preparationUnits.Length} 个任务…",
            default,
            Math.Clamp(Settings.MaxConcurrentJobs, 1, 8));
        // The counts come from the loop result, so a partly failed batch still reports how many
        // units were queued.
        ViewModel.SubmitNotice = $"已入队 {batchResult.Submitted} 个拍照任务" + (batchResult.Failed > 0 ? $"，{batchResult.Failed} 个未完成，请检查素材后继续。" : "，进度和结果请在任务历史查看。");
        App.ViewModel.StatusBar = ViewModel.SubmitNotice;
        }
        catch (OperationCanceledException e)
        {
            // Only cards still preparing are touched, so units that already submitted or failed
            // keep their status.
            if (preparingJobs is not null)
                foreach (var job in preparingJobs.Where(item => item.Status == JobStatus.Preparing))
                {
                    // Only cards still preparing are marked cancelled and given a completion time,
                    // then pushed back to the view model.
                    job.Status = JobStatus.Cancelled;
                    job.StatusDetail = "已取消（准备阶段）";
                    job.CompletedAt = DateTimeOffset.Now;
                    ViewModel.UpdateClientShootPreparing(job);
                }
            // A cancellation shows its bare message, without the prefix used for other failures.
            ViewModel.SubmitError = e.Message;
        }
        catch (Exception e)
        {
            // Any other exception fails every card that is still preparing and records the message
            // on it.
            if (preparingJobs is not null)
                foreach (var job in preparingJobs.Where(item => item.Status == JobStatus.Preparing))
                {
                    job.Status = JobStatus.Failed;
                    job.StatusDetail = "准备失败";
                    job.ErrorMessage = e.Message;
                    job.CompletedAt = DateTimeOffset.Now;
                    ViewModel.UpdateClientShootPreparing(job);
                }
            // Units that were already queued stay queued; only the message here reflects the
            // failure.
            ViewModel.SubmitError = "批量拍照未完成：" + e.Message;
        }
        finally
        {
            // Cleared on every exit, including the early returns after the style and identity
            // checks and after the dialog.
            ViewModel.IsSubmitting = false;
        }
    }

    /// <summary>
    /// A batch unit whose preparation failed: logged, its unit shows why, and its preparing card (a
    /// client shoot has one) fails, or ends cancelled as the cancel sweep ends it when the unit was
    /// cancelled (账号已切换, a timeout): the loop runs uncancelled, so that sweep never reaches it.
    /// </summary>
    private static void ReportPhotoBatchFailure(ComposerViewModel viewModel, PhotoBatchSelection selection, JobRecord? job, Exception error)
    {
        // Every failure is logged and shown on its selection, even when the unit has no card.
        Logger.Write("批量拍照素材准备失败：" + error.Message);
        selection.SetError(error.Message);
        // Server-mode units have no preparing card, so nothing more is updated for them.
        if (job is null) return;
        // A cancellation ends the card as cancelled with the same detail text that the method's
        // cancel sweep uses.
        bool cancelled = error is OperationCanceledException;
        job.Status = cancelled ? JobStatus.Cancelled : JobStatus.Failed;
        job.StatusDetail = cancelled ? "已取消（准备阶段）" : "准备失败";
        // The error message is kept only for real failures; cancelled cards carry none.
        if (!cancelled) job.ErrorMessage = error.Message;
        job.CompletedAt = DateTimeOffset.Now;
        viewModel.UpdateClientShootPreparing(job);
    }
}
