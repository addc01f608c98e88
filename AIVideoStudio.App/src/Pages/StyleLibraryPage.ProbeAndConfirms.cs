/*
 * Runs a diagnostic screen capture and three confirmation flows for the style library page. The
 * capture runs only when an environment variable names an output directory and the page's base URL
 * is a loopback address. Further variables can inflate the list, open a style's detail, scroll,
 * and then save a PNG of the window plus JSON counts of loaded cards and previews. The
 * delete/restore and board-confirm flows share one pattern: guard on _dialogOpen, _busy and
 * _client, hold _dialogOpen for the whole operation, call CheckSession around each await, refresh,
 * and clear the flag in finally.
 */
using System;
using System.Collections.Generic;
using AIVideoStudio.App.Platform;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.System;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage
{
    private async Task RunNativeProbeAsync()
    {
        var directory = Environment.GetEnvironmentVariable("AIVIDEO_STYLE_LIBRARY_NATIVE_PROBE_DIR");
        if (string.IsNullOrWhiteSpace(directory) || !Uri.TryCreate(BaseUrl, UriKind.Absolute, out var baseUri) || !baseUri.IsLoopback) return;
        try
        {
            Directory.CreateDirectory(directory);
            var stress = Environment.GetEnvironmentVariable("AIVIDEO_STYLE_LIBRARY_NATIVE_PROBE_STRESS") == "1";
            if (stress)
            {
                var sample = _styles.FirstOrDefault(s => s.Photos.Count > 0);
                if (sample is not null)
                {
                    // Stress mode replaces _styles with 1000 copies of the first style that has
                    // photos, suffixing StyleId with -1 to -1000 so the ids stay distinct;
                    // ShowList then rebuilds the cards from this list.
                    _styles = Enumerable.Range(1, 1000).Select(i => sample with { StyleId = $"{sample.StyleId}-{i}" }).ToList();
                    ShowList();
                }
            }

            if (Environment.GetEnvironmentVariable("AIVIDEO_STYLE_LIBRARY_NATIVE_PROBE_DETAIL") == "1")
            {
                // Picks the first style with at least two photos and shows its detail with no
                // photo chosen, so the optional second render below has a photo index to switch
                // to.
                _selected = _styles.FirstOrDefault(s => s.Photos.Count > 1);
                _photoId = null;
                if (_selected is not null)
                {
                    await ShowDetail();
                    // Only indexes 1 to Count-1 are accepted: with 3 photos, 1 or 2 trigger a
                    // second render, while 0 or 3 leave the first render in place.
                    if (int.TryParse(Environment.GetEnvironmentVariable("AIVIDEO_STYLE_LIBRARY_NATIVE_PROBE_PHOTO"), out var photoIndex)
                        && photoIndex > 0 && photoIndex < _selected.Photos.Count)
                    {
                        _photoId = _selected.Photos[photoIndex].PhotoId;
                        await ShowDetail();
                    }
                }
            }

            // The batch probe writes its own output and returns, so none of the screenshot or JSON
            // below is produced in that mode.
            if (_selected is not null && Environment.GetEnvironmentVariable("AIVIDEO_STYLE_LIBRARY_BATCH_NATIVE_PROBE") == "1")
            {
                await CaptureBatchSelectionProbe(directory);
                return;
            }

            // The delay gives images time to load; if the page lifetime is cancelled it throws
            // into the catch below, which records the exception in native-error.txt.
            await Task.Delay(1200, _lifetime.Token);
            CheckSession();
            UpdateLayout();
            var scrollSamples = new List<object>();
            if (stress)
            {
                var scroll = FindGalleryScroll(Gallery);
                if (scroll is not null)
                {
                    // Samples at top, middle, bottom and back to top; the final 0 shows whether
                    // previews loaded while scrolled away were released or kept.
                    foreach (var ratio in new[] { 0d, 0.5, 1d, 0d })
                    {
                        scroll.ChangeView(null, scroll.ScrollableHeight * ratio, null, true);
                        await Task.Delay(1200, _lifetime.Token);
                        UpdateLayout();
                        scrollSamples.Add(new
                        {
                            Ratio = ratio,
                            LoadedCards = _allCards.Count(c => c.FirstImage is not null),
                            Previews = _cardPreviews.Count
                        });
                    }
                }
            }

            if (_selected is not null && double.TryParse(Environment.GetEnvironmentVariable("AIVIDEO_STYLE_LIBRARY_NATIVE_PROBE_SCROLL"), out var offset))
            {
                DetailScroll.ChangeView(null, offset, null, true);
                await Task.Delay(250, _lifetime.Token);
                UpdateLayout();
            }

            var bitmap = new RenderTargetBitmap();
            // Renders the whole window content when it is a FrameworkElement, otherwise just this
            // page.
            await bitmap.RenderAsync(App.Window?.Content as FrameworkElement ?? this);
            var pixels = await bitmap.GetPixelsAsync();
            using var file = File.Create(Path.Combine(directory, "native-preview.png"));
            var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, file.AsRandomAccessStream());
            // Pixels from GetPixelsAsync are BGRA8 premultiplied, so the encoder is given that
            // same format and the bitmap's own size.
            encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
                (uint)bitmap.PixelWidth, (uint)bitmap.PixelHeight, 96, 96, pixels.ToArray());
            await encoder.FlushAsync();
            await File.WriteAllTextAsync(Path.Combine(directory, "native-evidence.json"), JsonSerializer.Serialize(new
            {
                Styles = _styles.Count,
                Cards = Cards.Count,
                LoadedCards = _allCards.Count(c => c.FirstImage is not null),
                ScrollSamples = scrollSamples,
                GeneratedOutfitCardCount,
                GeneratedOutfitVisibleCount,
                GeneratedOutfitLoadedCount,
                PhotoId = _photoId,
                PhotoCount = _selected?.Photos.Count,
                bitmap.PixelWidth,
                bitmap.PixelHeight,
                Status = Status.Text
            }));
            if (stress)
            {
                // Forces preview release after the evidence is written, so released.json can be
                // compared with the last scroll sample.
                ReleaseCardPreviews(true);
                await File.WriteAllTextAsync(Path.Combine(directory, "released.json"), JsonSerializer.Serialize(new
                {
                    LoadedCards = _allCards.Count(c => c.FirstImage is not null),
                    Previews = _cardPreviews.Count
                }));
            }
        }
        catch (Exception ex)
        {
            // Writing the error report is itself guarded, so a second failure, such as an
            // unwritable directory, is dropped instead of escaping the probe.
            try
            {
                Directory.CreateDirectory(directory);
                await File.WriteAllTextAsync(Path.Combine(directory, "native-error.txt"), ex.ToString());
            }
            catch
            {
            }
        }
    }

    private async Task ConfirmDeleteSelectedAsync(StyleLibraryStyle style)
    {
        // Client and token are copied to locals so the awaited calls keep using the ones current
        // when the dialog opened.
        if (_dialogOpen || _busy || _client is null) return;
        _dialogOpen = true;
        var client = _client;
        var lifetime = _lifetime.Token;
        try
        {
            CheckSession();
            // A DeletedAt of 0 takes the delete path after a confirmation dialog; any other value
            // restores straight away without asking.
            if (style.DeletedAt == 0)
            {
                if (await Dialog("删除风格", Text($"将「{style.Name}」移入回收站？\n照片和分析会保留，可恢复。已保存的搭配品及已生成搭配不受影响。", 14), "移入回收站").ShowAsync()
                    != ContentDialogResult.Primary) return;
                CheckSession();
                await client.DeleteAsync(style.StyleId, lifetime);
                CheckSession();
            }
            else
            {
                await client.RestoreAsync(style.StyleId, lifetime);
                CheckSession();
            }

            // Selection is cleared before Refresh because the style has changed state and the old
            // detail no longer applies.
            _selected = null;
            await Refresh();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Status.Text = ex.Message;
        }
        finally
        {
            // Reset in finally so a cancelled or failed call does not block every later dialog.
            _dialogOpen = false;
        }
    }

    private async Task<int?> ConfirmStylingSampleRequestAsync(string[] selectedIds, JsonElement preview)
    {
        var selected = selectedIds.Length;
        var planningPrice = StylingBatchReview.PlanningPrice(preview);
        var selectedCost = StylingBatchReview.SelectionCost(preview, selectedIds.ToHashSet(StringComparer.Ordinal));
        var quote = StylingBatchReview.Quote(selected, 1, planningPrice);
        // The preview's cost for the chosen ids must equal a one-sample quote's sample plus
        // remaining cost; a mismatch throws so the caller can ask for a new free precheck, and
        // checked makes an overflowing sum throw too.
        if (selectedCost != checked(quote.SampleCostCent + quote.RemainingCostCent))
            throw new InvalidOperationException("所选颜色报价不一致，请重新免费预检。");
        // Range is 1 to min(5, selected), default min(3, selected); with 2 colors selected both
        // the maximum and default are 2.
        var samples = new NumberBox
        {
            Header = "代表样图数量（1至5张）", Minimum = 1,
            Maximum = Math.Min(5, selected), Value = Math.Min(3, selected), SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline
        };
        var totals = Text("", 15);
        // Re-quotes for the current sample count and rebuilds the totals line: sample cost,
        // planning cost, their combined further charge (continuation plus planning), and board
        // counts.
        void RefreshDirect(NumberBox input, TextBlock target, int selected, long planning)
        {
            // The cast truncates, so a fractional entry such as 2.7 is quoted as 2 samples.
            var count = (int)input.Value; var quote = StylingBatchReview.Quote(selected, count, planning);
            target.Inlines.Clear();
            target.Inlines.Add(new Run { Text = "代表样图：" }); target.Inlines.Add(new Run { Text = Money(quote.SampleCostCent), FontWeight = FontWeights.SemiBold, Foreground = Brush(0xFFFFB84D) });
            target.Inlines.Add(new Run { Text = $"    余量规划：" }); target.Inlines.Add(new Run { Text = Money(quote.PlanningCostCent), FontWeight = FontWeights.SemiBold, Foreground = Brush(0xFFFFB84D) });
            target.Inlines.Add(new Run { Text = $"    合计继续扣费：" }); target.Inlines.Add(new Run { Text = Money(quote.ContinuationCostCent + quote.PlanningCostCent), FontWeight = FontWeights.Bold, Foreground = Brush(0xFFFFD08A) });
            target.Inlines.Add(new Run { Text = $"\n总计代表图 {StylingBatchReview.Boards(selected, count)}、完整方案 {quote.Boards} 套。" });
        }
        var panel = new StackPanel { Spacing = 14 };
        panel.Children.Add(samples); panel.Children.Add(totals);
        panel.Children.Add(Text("每个款色先完成十角色完整方案，再生成一张全身海报。首轮只提交代表样图，查看全部指定样图后，再确认余量规划与图片费用并放行。", 13));
        var dialog = MatchConfirmation("确认代表样图和费用", panel, "先生成样图");
        // Subscribed before the first manual refresh so both the initial text and every later
        // change use the same selected count and planning price.
        samples.ValueChanged += (_, _) => RefreshDirect(samples, totals, selected, planningPrice);
        RefreshDirect(samples, totals, selected, planningPrice);
        // Returns the sample count only when the dialog closes with the Secondary result; any
        // other close returns null, meaning no request.
        return await dialog.ShowAsync() == ContentDialogResult.Secondary ? (int)samples.Value : null;
    }

    private async Task ConfirmStyleBoardAsync(StyleLibraryBoard board)
    {
        if (_dialogOpen || _busy || _client is null) return;
        _dialogOpen = true;
        var client = _client;
        var lifetime = _lifetime.Token;
        try
        {
            CheckSession();
            var primary = await Dialog("确认同一款的海报和两张图", StyleLibraryPage.Text("确认后将把这三张图保存为可复用的同款参考并冻结。正面半身和背面半身各包含十个角色；右下角全身海报用于查看完整着装。", 14), "确认三张图").ShowAsync();
            // Any result other than Primary leaves the board unconfirmed; finally still clears
            // _dialogOpen.
            if (primary != ContentDialogResult.Primary) return;
            CheckSession();
            // Confirmation goes to the server by board id; Refresh then reloads the page so the
            // board shows its new state.
            await client.ConfirmAsync(board.BoardId, lifetime);
            CheckSession();
            await Refresh();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Status.Text = ex.Message;
        }
        finally
        {
            _dialogOpen = false;
        }
    }
}
