/*
 * Replays the garment group-selection dialog at window widths of 1280 and 960 logical pixels and
 * records whether it behaves as expected. For each width it resizes the window, opens the dialog
 * without awaiting it, waits for images to load, toggles checkboxes and reads layout, theme and
 * button state. It then closes the dialog and stores one result object. After both widths it
 * writes all results as JSON.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Text.Json;
using Windows.Graphics;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    async Task ValidateGroupOnViewChangesAsync(JsonElement preview)
    {
        // Each entry is an anonymous object, and the serializer turns its property names into the
        // JSON keys.
        var samples = new List<object>();
        try
        {
            // Cancelling _lifetime ends the whole run quietly, and no file is written.
            await Task.Delay(800, _lifetime.Token);
            int[] widths = [1280, 960];
            foreach (var requestedWidth in widths)
            {
                // The scale converts logical size to physical pixels: 1280×720 at scale 1.5
                // becomes 1920×1080.
                var scale = XamlRoot.RasterizationScale;
                (App.Window.AppWindow.Presenter as Microsoft.UI.Windowing.OverlappedPresenter)?.Restore();
                App.Window.AppWindow.Resize(new SizeInt32((int)(requestedWidth * scale), (int)(720 * scale)));
                await Task.Delay(250, _lifetime.Token);
                var selectedGroups = new HashSet<string>(StringComparer.Ordinal);
                // The set starts empty, so anything in it after opening came from the dialog's
                // initial selection.
                var dialog = CreateGroupSelectionDialog(preview, selectedGroups, false, 0);
                // The call is not awaited here so the open dialog can be inspected; it is awaited
                // after Hide.
                var operation = dialog.ShowAsync();
                await Task.Delay(350, _lifetime.Token);
                // These casts and Single assume a fixed layout; any mismatch throws and is logged
                // by the general catch.
                var content = (StackPanel)dialog.Content;
                var options = (Grid)((ScrollViewer)content.Children.OfType<ScrollViewer>().Single()).Content;
                var checks = options.Children.OfType<Border>().Select(c => (CheckBox)c.Child).ToArray();
                // 本地图片异步投影完成后再取稳定快照；最多等待约 30 秒，避免在图片仍为空时把 read-only 结果误判为永久失败。
                if (!_demo) for (var i = 0; i < 60 && checks.Any(c => { var body = (StackPanel)c.Content; var media = body.Children.OfType<Grid>().Single(); return body.Children.OfType<TextBlock>().Any(t => t.Text.Contains("正在读取")) || media.Children.OfType<TextBlock>().Any(t => t.Text == "商品资料") && media.Children.OfType<Image>().Any(image => image.Source == null); }); i++) await Task.Delay(500, _lifetime.Token);
                // If no checkbox is enabled, the enabled[0] assignment below throws.
                var enabled = checks.Where(c => c.IsEnabled).ToArray();
                var visible = selectedGroups.Count == GroupCount(preview, "generate_count");
                foreach (var item in enabled) item.IsChecked = false;
                // This line and the next read selectedGroups and the secondary button right after
                // toggling, so they rely on the dialog updating both synchronously.
                var noneSelected = selectedGroups.Count == 0 && !dialog.IsSecondaryButtonEnabled;
                enabled[0].IsChecked = true;
                var visibleSelection = selectedGroups.Count == 1 && dialog.SecondaryButtonText.Contains("¥0.50") && dialog.IsSecondaryButtonEnabled;
                var notice = (FrameworkElement)content.Children[4];
                var noticePoint = notice.TransformToVisual(dialog).TransformPoint(new Windows.Foundation.Point(0, 0));
                // The notice must end above the dialog's bottom edge, and the content must be no
                // wider than the dialog.
                var readOnlyNotice = noticePoint.Y + notice.ActualHeight < dialog.ActualHeight && content.ActualWidth <= dialog.ActualWidth;
                var hiddenGroup = dialog.ActualTheme == ElementTheme.Dark;
                var readOnlyCount = checks.Count(c => ((StackPanel)c.Content).Children.OfType<Grid>().Any(g => g.Children.OfType<Image>().Any()));
                var summaries = checks.Select(c => string.Join(" | ", ((StackPanel)c.Content).Children.OfType<TextBlock>().Select(t => t.Text))).ToArray();
                var previewBadges = checks.Count(c => ((StackPanel)c.Content).Children.OfType<Grid>().Any(g => g.Children.OfType<Image>().Any(image => image.Source != null)));
                // Pass needs every check true, every checkbox to hold an image slot, and at least
                // one loaded image.
                samples.Add(new { Width = requestedWidth, ContentHeight = checks.Length, NoticeWidth = checks.Count(c => !c.IsEnabled), AllEnabled = visible, NoneSelected = noneSelected, VisibleSelection = visibleSelection, ReadOnlyNotice = readOnlyNotice, HiddenGroup = hiddenGroup, ReadOnlySummaries = readOnlyCount, PreviewBadges = previewBadges, Summaries = summaries, Pass = visible && noneSelected && visibleSelection && readOnlyNotice && hiddenGroup && readOnlyCount == checks.Length && previewBadges > 0 });
                dialog.Hide();
                await operation;
            }
            // The file is overwritten on each completed run.
            await File.WriteAllTextAsync(Path.Combine(AppPaths.RootDirectory, "group-selection-replay.json"), System.Text.Json.JsonSerializer.Serialize(samples), _lifetime.Token);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Services.Logger.Write("离线商品勾选验证失败：" + ex); }
    }
}
