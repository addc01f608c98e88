/*
 * Handles three taps on the outfit page: clearing the whole configuration, generating videos for
 * the selected scene cards, and playing a finished video in a dialog. Clearing and video
 * generation both ask for confirmation first, in a light-themed ContentDialog whose secondary
 * button carries the action. Video generation runs one background task per card and shares a
 * three-slot semaphore to cap concurrent submissions. It sends progress back to the UI through the
 * DispatcherQueue, and its finally block writes the outcome to history and refreshes the quote and
 * button state.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages
{
    public sealed partial class OotdPage : Page, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>清空全部配置（方案 01/02/03 + 图/身份/模式）。</summary>
        private async void ClearAllTapped(object sender, RoutedEventArgs e)
        {
            // Clearing during a run would null the recipe and empty the collections that running
            // work reads and updates, so the tap is refused with a status message.
            if (_planning || _sceneGenerating || _videoGenerating)
            {
                Status("正在生成中，先等当前任务结束再清空。");
                return;
            }
            var confirm = new ContentDialog
            {
                Title = "清空配置",
                Content = new TextBlock { Text = "商品图、身份选择、搭配方案、03 结果和任务名称都会移除。\n已经生成到数据目录的图片/视频文件不会删除。", TextWrapping = TextWrapping.Wrap },
                PrimaryButtonText = "取消",
                SecondaryButtonText = "清空",
                DefaultButton = ContentDialogButton.Secondary,
                RequestedTheme = ElementTheme.Light,
                XamlRoot = this.XamlRoot,
                SecondaryButtonStyle = (Style)Application.Current.Resources["PrimaryActionButtonStyle"],
                Resources =
                {
                    ["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"],
                    ["ContentDialogCornerRadius"] = new CornerRadius(16)
                }
            };
            // Only the Secondary result, the clear button, continues; pressing cancel or
            // dismissing the dialog leaves every field untouched.
            if (await confirm.ShowAsync() != ContentDialogResult.Secondary) return;

            // With _currentRecipe null, GenerateVideosTapped returns at once until a new recipe is
            // set. The history-job references and video run counters are dropped along with the
            // plans and scene cards.
            _currentRecipe = null;
            _currentPlans = Array.Empty<OotdPlan>();
            _currentNovelty = null;
            _pendingSceneGeneration = false;
            _historyJob = null;
            _videoHistoryJob = null;
            _videoRunCards = Array.Empty<OotdSceneCard>();
            _videoBaselinePaths.Clear();
            _sceneDirectory = null;
            _videoDone = 0;
            _videoSelectedTotal = 0;
            Assets.Clear();
            Scenes.Clear();
            OotdSceneSummary.Text = "";
            OotdNoveltyText.Text = "";
            OotdResultError.Text = "";
            OotdResultError.Visibility = Visibility.Collapsed;

            // Identity, model, music and reference-video fields return to their defaults; music
            // stays enabled only when tracks are loaded. The property-change notifications that
            // follow refresh the bindings that read these fields.
            _identityPhotoPath = "";
            _identityLabel = "未选择身份";
            _keepOriginalModel = false;
            _musicEnabled = _musicTracks.Count > 0;
            _musicTrackId = "";
            _referenceVideoPath = "";
            UpdateReferenceVideoUi();
            OnPropertyChanged(nameof(IdentityPhotoPath));
            OnPropertyChanged(nameof(IdentityLabel));
            OnPropertyChanged(nameof(HasIdentity));
            OnPropertyChanged(nameof(HasIdentityOrOriginal));
            ApplyMusicSelectionToUi();
            // The null checks let the reset proceed even when these radio controls are not
            // available.
            if (SpecifiedIdentityRadio != null) SpecifiedIdentityRadio.IsChecked = true;
            if (ModeFlatRadio != null) ModeFlatRadio.IsChecked = true;

            // The task name returns to automatic naming before the saved project state is cleared.
            // NotifyQuote and RefreshGenerateState then recompute the price and button
            // availability from the emptied state.
            _taskNameAuto = true;
            ApplyAutoTaskName(true);
            ShowIdle();
            OotdProjectStore.Clear();
            NotifyQuote();
            RefreshGenerateState();
            Status("已清空当前配置；已生成的文件仍保留在数据目录。");
        }

        private async void GenerateVideosTapped(object sender, RoutedEventArgs e)
        {
            // Unlike clearing, a busy page or a missing recipe returns silently, with no status
            // message.
            if (_videoGenerating || _sceneGenerating || _planning) return;
            if (_currentRecipe == null) return;
            // A card needs both an image and a tick to get a video; with none, the user is told to
            // select cards.
            var selected = Scenes.Where(card => card.HasImage && card.IsSelected).ToList();
            if (selected.Count == 0) { Status("先勾选要出视频的搭配图。"); return; }
            int seconds = SelectedDuration;
            // Index 1 selects 1080P; any other index, or a null box, falls back to 720P.
            string tier = ResolutionBox?.SelectedIndex == 1 ? "1080P" : "720P";
            int unitCent = OotdVideoGenerator.PricePerSecondCent(tier);
            // The price is computed in cents and converted to yuan. If PricePerSecondCent returned
            // 50, then 3 cards × 5 s × 50 / 100 would give ¥7.50.
            decimal total = selected.Count * (decimal)seconds * unitCent / 100m;
            var confirm = new ContentDialog
            {
                Title = "生成视频",
                Content = new TextBlock
                {
                    Text = $"将为勾选的 {selected.Count} 条搭配图各生成 1 条 {seconds}s {tier} 视频，预计 ¥{total:0.00}（¥{unitCent / 100m:0.00}/秒）。\n每条独立计费；失败只退失败那条。",
                    TextWrapping = TextWrapping.Wrap
                },
                PrimaryButtonText = "取消",
                SecondaryButtonText = "开始生成",
                DefaultButton = ContentDialogButton.Secondary,
                RequestedTheme = ElementTheme.Light,
                XamlRoot = this.XamlRoot,
                SecondaryButtonStyle = (Style)Application.Current.Resources["PrimaryActionButtonStyle"],
                Resources =
                {
                    ["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"],
                    ["ContentDialogCornerRadius"] = new CornerRadius(16)
                }
            };
            if (await confirm.ShowAsync() != ContentDialogResult.Secondary) return;

            // The previous task, usage, job and line identifiers are cleared so each card is
            // submitted fresh, and the chosen length and tier are stamped on each card.
            foreach (var card in selected)
            {
                card.VideoTaskId = "";
                card.VideoUsageId = 0;
                card.VideoJobId = "";
                card.VideoLineId = "";
                card.VideoSeconds = seconds;
                card.VideoTier = tier;
            }
            StartOotdVideoHistoryJob(selected, seconds, tier);
            _videoGenerating = true;
            // Any earlier token source is cancelled and disposed before it is replaced. The local
            // copy keeps this run's tasks bound to their own token even if the field changes
            // later.
            _videoCts?.Cancel();
            _videoCts?.Dispose();
            _videoCts = new System.Threading.CancellationTokenSource();
            var cancellation = _videoCts;
            RefreshGenerateState();

            // Worker threads update completedCount with Interlocked and record failures in a
            // concurrent queue. _videoDone is only changed on the UI thread.
            int completedCount = 0;
            var failures = new System.Collections.Concurrent.ConcurrentQueue<string>();
            _videoDone = 0;
            _videoSelectedTotal = selected.Count;
            // The bar stays indeterminate until the first card reports. Math.Max keeps the maximum
            // at least 1.
            OotdSceneProgress.Maximum = Math.Max(1, selected.Count);
            OotdSceneProgress.Value = 0;
            OotdSceneProgress.IsIndeterminate = true;
            OotdSceneProgress.Visibility = Visibility.Visible;
            OotdSceneSummary.Text = $"正在生成 0/{selected.Count} 条视频…";
            // At most the first four product image paths are passed to every card's generation.
            var skuPaths = Assets.Select(item => item.Path).Take(4).ToList();
            string? sceneDirectory = _sceneDirectory;          // 输出与图片同一 run 子目录
            using var gate = new System.Threading.SemaphoreSlim(3);  // 提交并发 3 的硬顶
            try
            {
                var tasks = new System.Collections.Generic.List<System.Threading.Tasks.Task>();
                foreach (var card in selected)
                {
                    tasks.Add(System.Threading.Tasks.Task.Run(async () =>
                    {
                        // A cancelled card rethrows and skips the progress update below. Any other
                        // exception records its message, and the card still advances the progress
                        // count.
                        try
                        {
                            // The progress callback ignores its arguments and only queues a
                            // history refresh on the UI thread.
                            await OotdVideoGenerator.GenerateAsync(card, skuPaths, seconds, tier, sceneDirectory, (_, _) => { DispatcherQueue.TryEnqueue(() => UpdateOotdVideoHistory()); return Task.CompletedTask; }, cancellation.Token, gate);
                            Interlocked.Increment(ref completedCount);
                        }
                        catch (OperationCanceledException) { throw; }
                        catch (Exception ex) { failures.Enqueue(ex.Message); }
                        // Progress fields and controls belong to the UI thread, so the update is
                        // queued instead of being applied from the pool thread.
                        DispatcherQueue.TryEnqueue(() =>
                        {
                            _videoDone++;
                            OotdSceneProgress.IsIndeterminate = false;
                            OotdSceneProgress.Value = _videoDone;
                            OotdSceneSummary.Text = $"正在生成 {_videoDone}/{selected.Count} 条视频…";
                        });
                    }, cancellation.Token));
                }
                // WhenAll rethrows cancellation from any task, including ones cancelled before
                // they started. That exception is swallowed, and the finally block reports
                // whatever completed.
                await System.Threading.Tasks.Task.WhenAll(tasks);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                _videoGenerating = false;
                OotdSceneProgress.IsIndeterminate = false;
                OotdSceneProgress.Visibility = Visibility.Collapsed;
                // For example, 2 successes out of 3 selected cards gives the partial message "完成
                // 2/3 条".
                int count = completedCount;
                OotdSceneSummary.Text = count == selected.Count
                    ? $"已生成 {count} 条视频。"
                    : $"完成 {count}/{selected.Count} 条；失败的不结算。";
                Status(OotdSceneSummary.Text);
                int recoverable = Scenes.Count(card => card.CanResumeVideo);
                // An error is set only when nothing succeeded. Resumable cards waiting upstream
                // take precedence; otherwise up to three failure messages are joined.
                string? error = count <= 0
                    ? recoverable > 0
                        ? $"结果待确认（可续查）：{recoverable} 条视频仍在等待上游，未重新生成。"
                        : failures.IsEmpty ? "视频没有生成成功" : "视频没有生成成功：" + string.Join("；", failures.ToArray().Take(3))
                    : null;
                // The history job is marked Completed when at least one video succeeded, and
                // Failed otherwise.
                UpdateOotdVideoHistory(count > 0 ? JobStatus.Completed : JobStatus.Failed, error);
                NotifyQuote();
                RefreshGenerateState();
            }
        }

        private async void PlayVideoTapped(object sender, RoutedEventArgs e)
        {
            // The tapped element's Tag must hold a scene card that already has a video; anything
            // else is ignored.
            if (sender is not FrameworkElement element || element.Tag is not OotdSceneCard card || !card.HasVideo) return;
            // A missing file is reported in the status bar instead of opening an empty player.
            if (!System.IO.File.Exists(card.VideoPath))
            {
                Status("视频文件不在了：" + card.VideoPath);
                return;
            }
            // The local path is turned into a Uri for MediaSource. The player has a fixed width,
            // and its height is capped so tall videos fit inside the dialog.
            var player = new MediaPlayerElement
            {
                Source = Windows.Media.Core.MediaSource.CreateFromUri(new System.Uri(card.VideoPath)),
                AreTransportControlsEnabled = true,
                AutoPlay = true,
                Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform,
                Width = 320,
                MaxHeight = 600
            };
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(player, "搭配视频播放");
            player.MediaPlayer.MediaFailed += (_, args) => Status($"视频播放失败：{args.Error}，{args.ErrorMessage}");
            // FitPlayerSource runs once the player has been loaded into the visual tree.
            player.Loaded += (_, _) => FitPlayerSource(card.VideoPath);
            var open = new Button { Content = "打开文件夹", FontSize = 11, Padding = new Thickness(12, 4, 12, 4), MinHeight = 28, HorizontalAlignment = HorizontalAlignment.Left };
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(open, "打开搭配视频所在文件夹");
            open.Click += (_, _) => OpenHistoryFolder(card.VideoPath);
            var body = new StackPanel { Spacing = 8, Width = 320 };
            body.Children.Add(player);
            body.Children.Add(open);
            var dialog = new ContentDialog
            {
                Title = $"LOOK {card.Number} · 搭配视频",
                Content = body,
                CloseButtonText = "关闭",
                DefaultButton = ContentDialogButton.Close,
                RequestedTheme = ElementTheme.Light,
                XamlRoot = XamlRoot
            };
            dialog.Resources["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"];
            dialog.Resources["ContentDialogCornerRadius"] = new CornerRadius(16);
            // The finally block pauses playback and clears the source once the dialog closes, even
            // if showing it throws.
            try { await dialog.ShowAsync(); }
            finally
            {
                player.MediaPlayer?.Pause();
                player.Source = null;
            }
        }
    }
}
