using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using AIVideoStudio.Core.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.App.Platform;
using NAV = Microsoft.UI.Xaml.Navigation;
using WinRT.Interop;


namespace AIVideoStudio.App.Pages
{
    public sealed partial class StyleLibraryPage
    {
#pragma warning disable WINRT_4016

        private FrameworkElement MatchReportCard(System.Text.Json.JsonElement item, double width, CancellationToken ct, SemaphoreSlim gate, List<Task> loads,
            string filterMetric = "intrinsic_grade", string grade = "ALL")
        {
            var root = new Grid { ColumnSpacing = 20, RowSpacing = 14 };
            // At 580 px or wider the card uses two columns: a fixed 156 px photo column and the
            // text beside it. Narrower cards use one star column with the photo stacked above the
            // text.
            bool wide = width >= 580;
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = wide ? new GridLength(156) : new GridLength(1, GridUnitType.Star) });
            if (wide)
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            else
            {
                root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            var photo = new StackPanel { Spacing = 7 };
            var frame = new Grid { Height = wide ? 180 : 160, Background = ReportBrush("SurfaceInsetBrush") };
            // Both are declared before they are assigned so the Loaded handler and its catch block
            // can capture them.
            TextBlock placeholder = null!;
            Image image = null!;

            placeholder = new TextBlock
            {
                Text = "正在加载款图…",
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 12,
            };
            image = new Image { Stretch = Stretch.Uniform };
            frame.Children.Add(placeholder);
            frame.Children.Add(image);
            photo.Children.Add(frame);
            photo.Children.Add(Text("商品库当前款图", 12));
            var counts = Text("正在读取商品资产…", 12);
            photo.Children.Add(counts);
            // The cover loads once the image is in the tree (ReportCoverLoader.StartLoad).
            image.Loaded += new ReportCoverLoader { image = image, ct = ct, page = this, item = item, placeholder = placeholder, counts = counts, gate = gate, loads = loads }.StartLoad;
#if false // second copy of the cover load, whose load step is lost: ReportCoverLoader.StartLoad (StyleLibraryPage.Report.cs)
            // This guard makes a card start at most one load. Loaded can fire again when a
            // recycled card re-enters the tree, and each firing would otherwise queue another
            // task.
            bool loading = false;
            image.Loaded += (_, _) =>
            {
                if (loading || ct.IsCancellationRequested) return;
                loading = true;
                var task = Task.Run(async () =>
                {
                    // The wait stays outside the try. If cancellation interrupts it, the gate was
                    // never acquired, so the finally block must not release it.
                    await gate.WaitAsync(ct);
                    try
                    {
                        if (ct.IsCancellationRequested || _client is null) return;
                    }
                    catch (OperationCanceledException) { }
                    catch (Exception)
                    {
                        // The task runs on the thread pool, so UI text changes have to be queued
                        // to the card's dispatcher.
                        counts.DispatcherQueue.TryEnqueue(() =>
                        {
                            placeholder.Text = "图片池不可用";
                            counts.Text = "图片池状态暂不可用。";
                        });
                    }
                    finally
                    {
                        gate.Release();
                    }
                }, ct);
                // The shared list of pending loads is guarded by its own lock, because several
                // cards add to it.
                lock (loads) loads.Add(task);
            };
#endif
            root.Children.Add(photo);

            var text = new StackPanel { Spacing = 12 };
            Grid.SetColumn(text, wide ? 1 : 0);
            Grid.SetRow(text, wide ? 0 : 1);
            root.Children.Add(text);

            text.Children.Add(ReportHeading(BatchText(item, "name"), 18));
            string itemState = BatchText(item, "status");
            // Charge wording is checked in order. A cached record is free. SUCCEEDED shows the
            // charged price_cent as yuan, so 50 becomes ¥0.50. FAILED is not charged. Any other
            // state shows the fee due on success.
            text.Children.Add(Text(MatchState(itemState) + " · " +
                (MatchFlag(item, "cached") ? "免费读取已有记录" :
                itemState == "SUCCEEDED" ? $"已收费 ¥{(decimal)BatchNumber(item, "price_cent") / 100m:0.00}" :
                itemState == "FAILED" ? "未收费" : "成功后收费 ¥0.50"), 12));
            text.Children.Add(Text(StyleMatchPresentation.Coverage(item), 12));

            // Scores and colour advice appear only when "result" is a JSON object. Otherwise an
            // in-progress state shows a progress bar instead.
            if (item.TryGetProperty("result", out var result) && result.ValueKind == System.Text.Json.JsonValueKind.Object)
            {
                var metrics = new Grid { ColumnSpacing = 16 };
                for (int i = 0; i < 3; i++)
                    metrics.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                var scores = new[]
                {
                    ("款式契合度", "intrinsic_grade"),
                    ("款式搭配后契合度", "styling_grade"),
                    ("判断把握", "confidence"),
                };
                for (int i = 0; i < scores.Length; i++)
                {
                    var metric = MatchMetric(scores[i].Item1, BatchText(result, scores[i].Item2));
                    Grid.SetColumn(metric, i);
                    metrics.Children.Add(metric);
                }
                text.Children.Add(metrics);
                text.Children.Add(Text(BatchText(result, "summary"), 14));
                var details = new StackPanel { Spacing = 18, Padding = new Thickness(0, 4, 0, 8) };
                details.Children.Add(MatchDetailSection(result, "evidence", "匹配依据", "未提供分析依据。"));
                details.Children.Add(MatchDetailSection(result, "mismatches", "需要留意", "未列出明显不匹配点。"));
                details.Children.Add(MatchDetailSection(result, "suggestions", "怎么搭配", "未提供额外搭配建议。"));
                text.Children.Add(new Expander
                {
                    Header = "查看分析依据与搭配建议",
                    Content = details,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                });

                var colors = StyleMatchPresentation.FilteredColors(item, filterMetric, grade);
                if (colors.Count > 0)
                {
                    // The heading shows a colour count only when a colour_ metric is being
                    // filtered to one grade. Unfiltered lists get the generic heading.
                    text.Children.Add(ReportHeading(filterMetric.StartsWith("color_", StringComparison.Ordinal) && grade != "ALL"
                        ? $"符合当前筛选的颜色 · {colors.Count} 色" : "逐色匹配与搭配建议", 15));
                    foreach (var color in colors)
                    {
                        var panel = new StackPanel { Spacing = 8 };
                        panel.Children.Add(ReportHeading(BatchText(color, "name"), 15));
                        var colorMetrics = new Grid { ColumnSpacing = 12 };
                        for (int i = 0; i < 3; i++)
                            colorMetrics.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        var values = new[] { ("此色契合度", "intrinsic_grade"), ("搭配后契合度", "styling_grade"), ("判断把握", "confidence") };
                        for (int i = 0; i < values.Length; i++)
                        {
                            var metric = MatchMetric(values[i].Item1, BatchText(color, values[i].Item2));
                            Grid.SetColumn(metric, i);
                            colorMetrics.Children.Add(metric);
                        }
                        panel.Children.Add(colorMetrics);
                        panel.Children.Add(Text(BatchText(color, "summary"), 13));
                        panel.Children.Add(MatchDetailSection(color, "suggestions", "怎么搭配", "未提供额外搭配建议。"));
                        var colorDetails = new StackPanel { Spacing = 10 };
                        colorDetails.Children.Add(MatchDetailSection(color, "evidence", "此色匹配依据", "未提供分析依据。"));
                        colorDetails.Children.Add(MatchDetailSection(color, "mismatches", "此色需要留意", "未列出明显不匹配点。"));
                        panel.Children.Add(new Expander
                        {
                            Header = "查看此色依据",
                            Content = colorDetails,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            HorizontalContentAlignment = HorizontalAlignment.Stretch,
                        });
                        text.Children.Add(new Border
                        {
                            Child = panel,
                            BorderThickness = new Thickness(1),
                            BorderBrush = ReportBrush("StrokeStrongBrush"),
                            CornerRadius = new CornerRadius(10),
                            Background = ReportBrush("SurfaceInsetBrush"),
                            Padding = new Thickness(12),
                        });
                    }
                }
            }
            else if (itemState is "QUEUED" or "PREPARING" or "GENERATING" or "RESPONSE_RECEIVED" or "RECOVERING")
            {
                // These states mean the job has not finished, so an indeterminate bar is shown.
                // RECOVERING gets its own wording about the charge status.
                text.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 3, HorizontalAlignment = HorizontalAlignment.Stretch });
                text.Children.Add(Text(itemState == "RECOVERING" ? "正在确认费用恢复状态，请稍后刷新。"
                    : "完成后将在此展示匹配结论与搭配建议。", 13));
            }
            var error = BatchText(item, "error");
            // An empty error string adds nothing. The text is red only for FAILED items and
            // secondary for other states.
            if (error.Length > 0)
            {
                text.Children.Add(new TextBlock
                {
                    Text = error,
                    TextWrapping = TextWrapping.Wrap,
                    FontSize = 13,
                    Foreground = ReportBrush(itemState == "FAILED" ? "DangerOnGlassBrush" : "TextSecondaryOnGlassBrush")
                });
            }

            return new Border
            {
                Child = root,
                Padding = new Thickness(18),
                CornerRadius = new CornerRadius(12),
                BorderThickness = new Thickness(1),
                BorderBrush = ReportBrush("StrokeStrongBrush"),
                Background = ReportBrush("SurfaceSolidBrush")
            };
        }
        /// <summary>
        /// 资产项会随卡片滚出视口被回收；离开可视区域即取消读图，并在 ItemContainer 复用时换成新资产。
        /// </summary>
        private void OnCardContainerChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            if (args.ItemContainer is not GridViewItem container) return;
            // Any preview already bound to this container is cancelled, disposed and its images
            // cleared first. This runs before the container is re-bound, so a stale load cannot
            // fill a reused card and the bitmaps can be released.
            if (_cardPreviews.Remove(container, out var released))
            {
                released.Item2.Cancel();
                released.Item2.Dispose();
                released.Item1.FirstImage = null;
                released.Item1.SecondImage = null;
            }
            // A container entering the recycle queue only releases its preview and does not load.
            if (args.InRecycleQueue || args.Item is not StyleLibraryCard card) return;
            // Previews start only while the page is alive, a client exists and no style detail is
            // open.
            if (_client is not { } client || _lifetime.IsCancellationRequested || _selected is not null) return;
            // The token is linked to the page lifetime, so ending the page cancels every card
            // preview at once.
            var preview = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
            _cardPreviews[container] = (card, preview);
            LoadCard(card, client, preview.Token);
        }

        private void ResumeCardPreviews()
        {
            if (_client is not { } client) return;
            foreach (var card in Cards)
            {
                // Containers that already have a preview are skipped, so resuming never
                // double-loads a visible card. Items without a realised container are also
                // skipped.
                if (Gallery.ContainerFromItem(card) is not GridViewItem container || _cardPreviews.ContainsKey(container)) continue;
                var preview = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
                _cardPreviews[container] = (card, preview);
                LoadCard(card, client, preview.Token);
            }
        }

        /// <summary>离开商品库时释放可见款的 Image 引用；详情返回时按当前绑定重新读取。</summary>
        private void ReleaseCardPreviews(bool clearImages = true)
        {
            // Entries are cancelled and disposed inside the loop. The dictionary is cleared only
            // afterwards, because changing it during enumeration would throw.
            foreach (var (card, token) in _cardPreviews.Values)
            {
                token.Cancel();
                token.Dispose();
                // Passing false keeps the loaded images bound while still stopping further
                // loading.
                if (clearImages)
                {
                    card.FirstImage = null;
                    card.SecondImage = null;
                }
            }
            _cardPreviews.Clear();
        }

        /// <summary>
        /// Depth-first and lazy, and the parent itself is included when it is a CheckBox.
        /// </summary>
        private static IEnumerable<CheckBox> FindBatchChecks(DependencyObject parent)
        {
            if (parent is CheckBox check) yield return check;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
                foreach (var child in FindBatchChecks(VisualTreeHelper.GetChild(parent, i)))
                    yield return child;
        }

        private static IEnumerable<Image> FindBatchImages(DependencyObject parent)
        {
            if (parent is Image image) yield return image;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
                foreach (var child in FindBatchImages(VisualTreeHelper.GetChild(parent, i)))
                    yield return child;
        }

        /// <summary>
        /// Returns the first ScrollViewer in depth-first order among the descendants, never the
        /// parent itself. Returns null when none exists.
        /// </summary>
        private static ScrollViewer? FindGalleryScroll(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is ScrollViewer scroll) return scroll;
                var nested = FindGalleryScroll(child);
                if (nested is not null) return nested;
            }
            return null;
        }

        private event Action? CoverJobChanged;
#if false // second copy of the cover flow: the detail's 封面与公共风格 opens EditStyleCover (StyleLibraryPage.CoverEditor.cs)
        private async Task ShowCoverAndPublishAsync(StyleLibraryStyle style)
        {
            var model = GetStyleModel(style);
            if (model is null) { StatusNote(ModelBinding.MissingMessage(style.StyleId)); return; }
            var decision = StyleCoverDecision.Evaluate(style);
            if (decision.State == StyleCoverState.Pending)
            {
                // Only a style still pending a cover asks for a model image first. Cancelling the
                // picker leaves the page unchanged.
                string? path = await Photo.PickAsync("模特图片", new[] { "*" });
                if (path is null) return;
                // A missing or zero-length file throws instead of returning, so the caller sees
                // the message.
                if (!File.Exists(path) || new FileInfo(path).Length <= 0)
                    throw new InvalidOperationException("所选图片无效，请重新选择。");
                _selectedCoverImagePath = path;
                CoverImagePath.Text = Path.GetFileName(path);
            }

            StylePanel.Children.Clear();
            CoverPanel.Visibility = Visibility.Visible;
            CoverTitle.Text = decision.State == StyleCoverState.HasCover ? "封面海报已生成" : "生成封面海报";
            CoverStatus.Text = decision.State switch
            {
                StyleCoverState.HasCover => decision.Model.HasValue
                    ? "这款风格已经有封面海报，可直接查看并发布。"
                    : "这条封面记录需要重新生成后才能发布。",
                StyleCoverState.Running => "正在按当前款式和模特生成封面海报…",
                _ => "首次发布需要基于当前款式和模特生成封面海报。",
            };
            CoverMeta.Text = $"款式：{StyleText(style)}";
            CoverResultFrame.Visibility = Visibility.Collapsed;
            CoverGenerate.Visibility = decision.CanGenerate ? Visibility.Visible : Visibility.Collapsed;
            CoverGenerate.IsEnabled = true;
            CoverCancel.IsEnabled = false;
            CoverPublish.Visibility = decision.State == StyleCoverState.HasCover ? Visibility.Visible : Visibility.Collapsed;
            // Publish stays disabled until the end of the method. The restored-job and
            // imported-cover paths return early and leave it disabled.
            CoverPublish.IsEnabled = false;

            var job = StyleCoverGenerationRegistry.For(style.StyleId);
            bool restored = false;
            if (job is null)
            {
                // With no running job, the status is rewritten. A cover made from a different
                // model outranks the pending and first-publish messages.
                CoverStatus.Text = decision.Model is false
                    ? "封面来自其他模特。一个款式只保留一张风格封面；如需使用当前模特，请重新生成。"
                    : decision.State == StyleCoverState.Pending
                        ? "选择当前模特图片后，即可基于当前款式生成封面海报。"
                        : "首次发布需要基于当前款式和模特生成封面海报。";
            }
            else restored = RestoreCoverJob(style.StyleId, job);
            // A restored job takes over the page, so the rest of the setup is skipped.
            if (restored) { await ChooseArtworkAsync(); return; }
            if (_coverImage.Source is null && decision.Imported is not null)
                _ = LoadImportedCoverPreviewAsync(decision.Imported);

            if (decision.State == StyleCoverState.HasCover && decision.Imported is not null)
            {
                _ = LoadImportedCoverPreviewAsync(decision.Imported);
                return;
            }

            CoverPublish.IsEnabled = decision.CanPublish;
            CoverCancel.IsEnabled = job is not null;
        }
#endif

        private async Task RunCoverGenerationAsync(CoverJobState job, CloudStyleLibraryClient client)
        {
            try
            {
                job.Status = "正在生成款式图和封面海报…";
                NotifyCoverJobChanged();
                string? backgroundPlatePath = null;
                if (job.Style.Background is { } background)
                {
                    // A background-plate failure is only logged and generation continues without
                    // it. Cancellation still propagates.
                    try { backgroundPlatePath = await client.BackgroundAsync(job.StyleId, background, job.Cancellation.Token); }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception ex) { Services.Logger.Write("封面：读取风格当前背景板失败，按原流程生成：" + ex.Message); }
                }
                // The locally stored grooming is the fallback when syncing fails. A successful
                // sync replaces it.
                StyleMakeupAsset? styleGrooming = StyleMakeupStore.Get(job.StyleId);
                if (job.Style.Grooming is not null)
                {
                    try { styleGrooming = await StyleMakeupStore.SyncAsync(client, job.Style, Services.Logger.Write, job.Cancellation.Token); }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception ex) { Services.Logger.Write("封面：读取风格固定妆发失败，按 author 妆发生成：" + ex.Message); }
                }
                if (styleGrooming is not null)
                    Services.Logger.Write("封面：使用风格固定妆发 " + Path.GetFileName(styleGrooming.Path) + "；不采用 author 自编妆发。");
                var generated = await CoverPosterGenerator.GenerateAsync(job.Style, job.Model, job.IdentityPath, job.StyleReferencePath,
                    job.Output, message => { Services.Logger.Write("封面：" + message); job.Status = "正在生成款式图和封面海报…"; NotifyCoverJobChanged(); },
                    job.Cancellation.Token, backgroundPlatePath, styleGrooming);
                job.Status = "正在保存封面…";
                NotifyCoverJobChanged();
                // 云端上传限制为 20MB；超出时先压缩到预算内再上传。
                var uploadPath = generated;
                var originalBytes = new FileInfo(generated).Length;
                // The threshold is 20 MiB, which is 20,971,520 bytes. Smaller files upload
                // unchanged.
                if (originalBytes > 20 * 1024 * 1024)
                {
                    // The compressed copy goes beside the original with "-upload" added to its
                    // file name.
                    var compressed = ImageCompressor.CompressIfNeeded(generated,
                        Path.Combine(Path.GetDirectoryName(generated)!, Path.GetFileNameWithoutExtension(generated) + "-upload"),
                        message => Services.Logger.Write("封面：" + message), 60000000L, 4096);
                    uploadPath = compressed.Path;
                    Services.Logger.Write($"封面：上传前压缩 {originalBytes / 1024.0 / 1024.0:F1} MB → {compressed.ResultBytes / 1024.0 / 1024.0:F1} MB");
                }
                var updated = await client.UploadCoverAsync(job.StyleId, uploadPath, job.Cancellation.Token);
                job.Updated = updated;
                job.Status = "封面已生成并保存。";
                // The compressed copy is deleted only when it is a separate file. The comparison
                // ignores case, as Windows paths do. Delete failures are ignored so a stray file
                // cannot turn a saved cover into an error.
                if (!string.Equals(uploadPath, generated, StringComparison.OrdinalIgnoreCase))
                    try { File.Delete(uploadPath); } catch { }
                try { File.Delete(generated); } catch { }
                // This may run off the UI thread. The lifetime check skips UI updates after the
                // page has been torn down.
                DispatcherQueue.TryEnqueue(() =>
                {
                    if (!_lifetime.IsCancellationRequested)
                    {
                        // The selection is replaced only if the user is still viewing the same
                        // style.
                        if (_selected?.StyleId == updated.StyleId)
                        {
                            _selected = updated;
                            UpdateStyle(updated);
                        }

                        if (App.ViewModel is MainViewModel viewModel)
                            viewModel.StatusBar = "封面已生成并保存。";
                    }
                });
            }
            catch (OperationCanceledException)
            {
                job.Status = "已取消封面生成。";
            }
            catch (Exception ex)
            {
                job.Error = ex.Message;
                job.Status = "封面生成失败：" + ex.Message;
                Services.Logger.Write("封面生成失败：" + ex);
                DispatcherQueue.TryEnqueue(() =>
                {
                    if (!_lifetime.IsCancellationRequested && App.ViewModel is MainViewModel viewModel)
                        viewModel.StatusBar = "封面生成失败：" + ex.Message;
                });
            }
            finally
            {
                // Every outcome clears Running and disposes the token source here. Nothing may use
                // job.Cancellation after this point.
                job.Running = false;
                job.Cancellation.Dispose();
                NotifyCoverJobChanged();
            }
        }

        /// <summary>
        /// Handlers always run on the UI thread. A handler's exception is logged and never reaches
        /// the generation task.
        /// </summary>
        private void NotifyCoverJobChanged() => DispatcherQueue.TryEnqueue(() =>
        {
            try { CoverJobChanged?.Invoke(); }
            catch (Exception ex) { Services.Logger.Write("封面进度刷新失败：" + ex.Message); }
        });

        private CloudModelLibraryClient? CreateModelClient()
        {
            var token = Services.Settings.CloudAccountToken;
            // Without an account token there is no client. Callers then get an empty model list or
            // a null identity.
            if (string.IsNullOrWhiteSpace(token)) return null;
            return new CloudModelLibraryClient(Services.HttpClient, BaseUrl, token,
                Path.Combine(AppPaths.RootDirectory, "model-cache"));
        }

        private async Task<IReadOnlyList<LibraryModel>> LoadPublicModelsAsync(CancellationToken ct)
        {
            var client = CreateModelClient();
            if (client is null) return new List<LibraryModel>();
            return await client.ListAsync(ct, true);
        }

        private async Task<string?> ResolvePublicIdentityAsync(LibraryModel model, CancellationToken ct)
        {
            var client = CreateModelClient();
            if (client is null) return null;
            return await ModelLibraryIdentity.ResolveAsync(client, model, null, ct);
        }

        /// <summary>
        /// 获取模特库成员的小尺寸头部图；远端头像或裁图不可用时，以完整模特图进行本地兜底。
        /// </summary>
        private static async Task LoadModelThumbnailAsync(CloudModelLibraryClient client, LibraryModel model, Image image,
            SemaphoreSlim gate, CancellationToken ct)
        {
            try
            {
                // The wait sits inside the outer try, so cancellation while waiting is swallowed.
                // The gate is released only after it was acquired.
                await gate.WaitAsync(ct);
                try
                {
                    string? path = null;
                    // Sources are tried in order: the public avatar first, then a head crop from
                    // the sheet thumbnail, then a crop of the full photo. Each crop falls back to
                    // the uncropped file when cropping returns null.
                    if (model.Scope == "PUBLIC" && !string.IsNullOrWhiteSpace(model.AvatarSha256))
                    {
                        try { path = await client.AvatarAsync(model, ct); }
                        catch (OperationCanceledException) { throw; }
                        catch (Exception ex) { Services.Logger.Write($"模特单人头像读取失败，回退六视图裁头（{model.Name}）：{ex.Message}"); }
                    }
                    if (path is null)
                    {
                        try
                        {
                            var sheetPath = await client.ThumbnailAsync(model, ct);
                            path = HeadCrop.DeriveFromSheetThumbnail(sheetPath, HeadCrop.DirectoryFor(sheetPath)) ?? sheetPath;
                        }
                        catch (OperationCanceledException) { throw; }
                        catch (Exception ex) { Services.Logger.Write($"模特缩略图读取失败，改用完整模特图（{model.Name}）：{ex.Message}"); }
                    }
                    if (path is null)
                    {
                        // This last fallback has no local catch. A failure here goes to the outer
                        // catch and leaves the image without a source.
                        var photoPath = await client.PhotoAsync(model, ct);
                        path = HeadCrop.Derive(photoPath, HeadCrop.DirectoryFor(photoPath)) ?? photoPath;
                    }
                    // Decoding at 160 keeps headshots small in memory.
                    image.Source = await LocalBitmap.LoadAsync(path, 160, ct);
                }
                finally
                {
                    gate.Release();
                }
            }
            catch (OperationCanceledException) { }
            catch { }
        }

        /// <summary>
        /// The name, summary and raw analysis JSON are joined by newlines.
        /// </summary>
        private static string StyleText(StyleLibraryStyle style)
            => style.Name + "\n" + style.Summary + "\n" + style.Analysis.GetRawText();

        private static StyleLibraryPhoto? RepresentativePhoto(StyleLibraryStyle style)
            => StyleHeroPhoto.Primary(style);

        /// <summary>
        /// Every access builds a new journal. Its directory is specific to the current session.
        /// </summary>
        private StylingBatchJournal RecipeJournal
            => new StylingBatchJournal(Path.Combine(AppPaths.RootDirectory, "style-library-cache", _session, "recipe-batch-confirmations"));
    }
}
