/*
 * Handles three composer-page actions: previewing a photo batch's reference video in a dialog,
 * regenerating one finished long-video segment after a cost prompt, and importing buyer-show photo
 * batches from a checklist dialog. The preview uses the shared _catalogPicking flag to block a
 * second preview while one is open. Regeneration drops queued jobs for the segment, leaves only
 * that segment selected, and puts its finished state back if the user cancels. Import syncs public
 * batches, keeps those that have a photo file on disk, and passes the checked ones to the
 * single-batch or the multi-batch apply method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private async void PreviewPhotoCatalogVideo_Click(object sender, RoutedEventArgs e)
    {
        // Returns quietly if a preview is already open, if the sender is not a button tagged with
        // a selection, or if the reference video path is blank or not on disk.
        if (_catalogPicking || sender is not Button { Tag: PhotoBatchSelection selection } || string.IsNullOrWhiteSpace(selection.ReferenceVideoPath) || !File.Exists(selection.ReferenceVideoPath))
            return;
        _catalogPicking = true;
        // The using declaration disposes the player when the method ends, which is after the
        // finally block has paused it.
        using var player = new MediaPlayer { AutoPlay = false, Source = MediaSource.CreateFromUri(FileUri(selection.ReferenceVideoPath)) };
        var video = new MediaPlayerElement
        {
            AreTransportControlsEnabled = true,
            Width = Math.Max(240d, Math.Min(680d, XamlRoot.Size.Width - 120d)),
            Height = Math.Max(180d, Math.Min(540d, XamlRoot.Size.Height - 220d)),
        };
        video.SetMediaPlayer(player);
        try
        {
            try
            {
                // Pauses the batch row players so the preview does not play over them. Entries
                // whose MediaPlayer is null are skipped.
                foreach (var playing in _batchVideoPlayers.Keys)
                    playing.MediaPlayer?.Pause();
                await new ContentDialog
                {
                    Title = selection.Name,
                    Content = video,
                    CloseButtonText = "关闭",
                    XamlRoot = XamlRoot,
                    RequestedTheme = ElementTheme.Dark,
                    Resources = { ["ContentDialogMaxWidth"] = 800d },
                }.ShowAsync();
            }
            catch (Exception ex)
            {
                // A failed dialog show is reported only through the status bar.
                App.ViewModel.StatusBar = $"预览失败：{ex.Message}";
            }
        }
        finally
        {
            // Runs even after a caught failure, so the flag is always cleared and the next preview
            // is not blocked.
            player.Pause();
            _catalogPicking = false;
        }
    }
    private async void RegenerateLongVideoSegment(int index)
    {
        // Regeneration is refused while a round of segment submissions is still running.
        if (LongVideoWorkspaceControl.Project.IsSubmittingSegments)
        {
            await ShowLongVideoMessageAsync("再次生成", "正在准备/提交选中分段，请等这一轮结束再操作。");
            return;
        }
        var item = LongVideoWorkspaceControl.Project.Segments.FirstOrDefault(segment =>
            segment.Index == index);
        // Exits silently for an unknown index, for a segment that cannot be regenerated, or while
        // the current run is assembling.
        if (item is null || !item.CanRegenerate || _longVideoGeneration?.Assembling == true)
            return;
        // In an unfinished run, queued jobs for this index are dropped so the segment is not
        // queued twice.
        if (_longVideoGeneration is { Completed: false })
            _longVideoGeneration.Jobs.RemoveAll(job => job.Index == index);
        // Leaves this segment as the only one selected before generation starts.
        foreach (var segment in LongVideoWorkspaceControl.Project.Segments)
            segment.IsSelected = ReferenceEquals(segment, item);

        // The segment is marked pending before the prompt is shown. On cancel it is set back to
        // submitted with status "完成", whatever its status was before.
        item.IsSubmitted = false;
        item.Status = "待生成";
        // The cost is in cents, so 350 is shown as ¥3.50. A cost of zero or less leaves the
        // estimate out of the text.
        var cost = LongVideoWorkspaceControl.Project.EstimatedGenerationCent;
        var acknowledged = await new ContentDialog
        {
            Title = "再次生成这一段",
            Content = new TextBlock
            {
                Text = $"这一段已经生成过。再次生成会重新分析、重新生成并重新计费{(cost > 0 ? $"，预计 ¥{cost / 100d:0.00}" : "")}。继续？",
                TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
            },
            PrimaryButtonText = "再次生成",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark,
        }.ShowAsync() == ContentDialogResult.Primary;
        if (!acknowledged)
        {
            item.IsSubmitted = true;
            item.Status = "完成";
            return;
        }

        // The call is not awaited.
        StartLongVideoGenerationAsync(true, true);
    }

    private async void ImportPhotoBatches()
    {
        // Syncing runs before the store is loaded, so newly synced batches appear in the list.
        await SyncPublicBuyerShowBatchesAsync();

        // Keeps batches allowed by the settings filter that have at least one photo file that
        // exists.
        var available = BuyerShowPhotoBatchAccess.Filter(BuyerShowPhotoBatchStore.Load(), Services.Settings)
            .Where(batch => batch.Photos.Any(File.Exists))
            .ToList();
        if (available.Count == 0)
        {
            await ShowNoBuyerShowBatchAsync();
            return;
        }

        // Batch ids are compared ignoring case.
        var selected = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var stackList = new StackPanel { Spacing = 0, Width = 520 };
        stackList.Children.Add(new TextBlock
        {
            Text = "勾选一批或多批；单批直接落点，多批按商品 × 批次展开；第 N 张对第 N 镜，最多 12 张，无场景费。",
            Style = (Style)Application.Current.Resources["CaptionStyle"],
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 8),
        });
        var scroller = new ScrollViewer { Content = stackList, MaxHeight = 500, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        var dialog = new ContentDialog
        {
            Title = "从买家秀引入照片批次（可多选）",
            Content = scroller,
            PrimaryButtonText = "引入 0 个批次",
            IsPrimaryButtonEnabled = false,
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot,
        };
        StyleBatchDialog(dialog, 640);

        // Keeps the primary button's count label and enabled state in step with the selection.
        // With nothing checked, the import button stays disabled.
        void Refresh()
        {
            dialog.PrimaryButtonText = $"引入 {selected.Count} 个批次";
            dialog.IsPrimaryButtonEnabled = selected.Count > 0;
        }

        foreach (var batch in available)
        {
            // The thumbnail comes from the first photo that exists on disk, not simply the first
            // photo in the list.
            var firstPhoto = batch.Photos.FirstOrDefault(File.Exists);
            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10, VerticalAlignment = VerticalAlignment.Center };
            if (!string.IsNullOrWhiteSpace(firstPhoto))
            {
                // If the thumbnail cannot be built, the row is shown with text only.
                try
                {
                    row.Children.Add(new Border
                    {
                        Width = 64,
                        Height = 84,
                        CornerRadius = new CornerRadius(6),
                        Child = new Image { Width = 64, Height = 84, Stretch = Stretch.UniformToFill, Source = BatchThumbnail(firstPhoto, 160) },
                    });
                }
                catch
                {
                }
            }

            var text = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
            text.Children.Add(new TextBlock { Text = batch.Name, FontSize = 13, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis, MaxLines = 1 });
            text.Children.Add(new TextBlock { Text = $"{batch.Photos.Count} 张 · {(batch.AutoStyle ? "自动搭配" : "沿用照片穿搭")}", Style = (Style)Application.Current.Resources["CaptionStyle"] });
            row.Children.Add(text);

            var check = new CheckBox
            {
                Content = row,
                IsChecked = false,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Padding = new Thickness(8),
                Margin = new Thickness(0, 0, 0, 6),
                Background = (Brush)Application.Current.Resources["SurfaceInsetBrush"],
                BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
            };
            // The check and uncheck handlers add or remove the batch id, then refresh the button.
            check.Checked += (_, _) => { selected.Add(batch.Id); Refresh(); };
            check.Unchecked += (_, _) => { selected.Remove(batch.Id); Refresh(); };
            stackList.Children.Add(check);
        }

        // Sets the initial "0" label and disabled state before the dialog opens.
        Refresh();
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            return;
        // The chosen batches keep the order of the list, not the order in which they were checked.
        var chosen = available.Where(batch => selected.Contains(batch.Id)).ToList();
        // One batch goes to the single-batch apply method and several go to the multi-batch one.
        // If none are chosen, nothing is applied.
        if (chosen.Count == 1)
            ApplyBuyerShowPhotoBatch(chosen[0]);
        else if (chosen.Count > 1)
            ApplyBuyerShowPhotoBatches(chosen);
    }
}
