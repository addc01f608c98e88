/*
 * Two diagnostic routines on the composer page that write layout and state evidence into folders
 * under the app root. The editor probe takes a state snapshot, records the bounds of the apply and
 * cancel buttons, renders the surface to a PNG, calls the supplied text change, and snapshots
 * again into evidence.json. The entry probe resizes the window through four widths. At each width
 * it checks that four entry elements neither overlap nor spill outside VideoCaptureOptions, saving
 * a screenshot per width. It then checks that the talking button is disabled at presentation index
 * 2, writes its evidence and restores a 1280-wide window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Graphics.Imaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// The caller supplies a snapshot function whose result is serialized into evidence.json; the
    /// dialog is hidden in the finally block whether the probe succeeds or throws.
    /// </summary>
    private static async Task RunTalkingEditorProbeAsync(FrameworkElement surface, Func<object> snapshot, Action changeText, ContentDialog dialog)
    {
        // The folder is reused on every run, and File.Create and WriteAllTextAsync overwrite
        // existing files.
        var probeDirectory = Path.Combine(AppPaths.RootDirectory, "talking-editor-probe");
        Directory.CreateDirectory(probeDirectory);
        try
        {
            surface.UpdateLayout();
            // Layout is forced and given time to settle so the first snapshot and the rendered
            // image reflect the shown dialog.
            await Task.Delay(300);
            var before = snapshot();
            IEnumerable<Button> source = WorkflowElements(surface).OfType<Button>();
            var buttons = source
                .Where(x => x.Name is "TalkingApply" or "TalkingCancel")
                .Select(button =>
                {
                    // Bounds are mapped into the surface's coordinates, so X and Y are relative to
                    // the surface rather than each button's own origin.
                    var bounds = button.TransformToVisual(surface).TransformBounds(new Rect(0.0, 0.0, button.ActualWidth, button.ActualHeight));
                    return new { button.Name, bounds.X, bounds.Y, bounds.Width, bounds.Height, button.IsEnabled };
                })
                .ToArray();
            var bitmap = new RenderTargetBitmap();
            await bitmap.RenderAsync(surface);
            var pixels = await bitmap.GetPixelsAsync();
            using (var stream = File.Create(Path.Combine(probeDirectory, "dialog.png")))
            {
                var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, stream.AsRandomAccessStream());
                // Pixels come back as BGRA8 premultiplied, matching the format declared to the PNG
                // encoder at 96 DPI.
                encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied, (uint)bitmap.PixelWidth, (uint)bitmap.PixelHeight, 96.0, 96.0, pixels.ToArray());
                await encoder.FlushAsync();
            }
            // Only the exact value "1" holds the dialog open for 15 seconds before the text
            // change.
            if (Environment.GetEnvironmentVariable("AIVIDEO_TALKING_EDITOR_PROBE_HOLD") == "1")
            {
                await Task.Delay(15000);
            }
            // The change is followed by a layout pass and a short delay so the second snapshot
            // sees the edited state.
            changeText();
            surface.UpdateLayout();
            await Task.Delay(100);
            var after = snapshot();
            await File.WriteAllTextAsync(
                Path.Combine(probeDirectory, "evidence.json"),
                JsonSerializer.Serialize(new { Ok = true, DialogShown = true, Title = dialog.Title, Before = before, After = after, Buttons = buttons }));
        }
        catch (Exception ex)
        {
            // On failure only error.txt is written; an evidence.json from an earlier run stays
            // untouched.
            await File.WriteAllTextAsync(Path.Combine(probeDirectory, "error.txt"), ex.ToString());
        }
        finally
        {
            dialog.Hide();
        }
    }

    private async Task RunTalkingEntryProbeAsync()
    {
        var probeDirectory = Path.Combine(AppPaths.RootDirectory, "talking-entry-probe");
        Directory.CreateDirectory(probeDirectory);
        var results = new List<object>();
        // Video mode and presentation index 0 are forced first so every width is measured in the
        // same state.
        ViewModel.IsImageMode = false;
        ViewModel.VideoPresentationIndex = 0;
        FrameworkElement[] entries = [ReferenceEditModeChoice, TalkingWorkflowButton, OriginalWorkflowButton, SelfDirectedModeChoice];
        int[] widths = [1800, 1280, 960, 760];
        foreach (var width in widths)
        {
            App.Window.AppWindow.Resize(new SizeInt32(width, 900));
            await Task.Delay(400);
            UpdateLayout();
            ResizeWorkspacePreviews();
            await Task.Delay(100);
            // All rectangles share VideoCaptureOptions coordinates, so they can be compared with
            // each other and with its size.
            var array = entries.Select((FrameworkElement entry) => entry.TransformToVisual(VideoCaptureOptions).TransformBounds(new Rect(0.0, 0.0, entry.ActualWidth, entry.ActualHeight))).ToArray();
            var overlaps = false;
            for (int i = 0; i < array.Length; i++)
            {
                for (int j = i + 1; j < array.Length; j++)
                {
                    // Two rectangles overlap only if their shared width and height both exceed 1;
                    // for spans 0–100 and 99–200 the shared width is 1, so they do not count.
                    bool overlap = Math.Min(array[i].Right, array[j].Right) - Math.Max(array[i].Left, array[j].Left) > 1.0 && Math.Min(array[i].Bottom, array[j].Bottom) - Math.Max(array[i].Top, array[j].Top) > 1.0;
                    overlaps = overlaps | overlap;
                }
            }
            // Each entry must have a nonzero size and lie within the container, with 1 pixel of
            // tolerance on every edge.
            var inside = array.All((Rect rect) => rect.Width > 0.0 && rect.Height > 0.0 && rect.X >= -1.0 && rect.Y >= -1.0 && rect.Right <= VideoCaptureOptions.ActualWidth + 1.0 && rect.Bottom <= VideoCaptureOptions.ActualHeight + 1.0);
            results.Add(new
            {
                Width = width,
                CardWidth = VideoCard.ActualWidth,
                Inside = inside,
                Overlaps = overlaps,
                Entries = entries.Select(entry => new { entry.Name, Row = Grid.GetRow(entry), Column = Grid.GetColumn(entry), entry.ActualWidth, entry.ActualHeight }).ToArray(),
                SummaryRow = Grid.GetRow(VideoSceneEditSummary),
                TalkingEnabled = TalkingWorkflowButton.IsEnabled
            });
            var bitmap = new RenderTargetBitmap();
            await bitmap.RenderAsync(VideoCaptureOptions);
            var pixels = await bitmap.GetPixelsAsync();
            using (var stream = File.Create(Path.Combine(probeDirectory, $"entries-{width}.png")))
            {
                var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, stream.AsRandomAccessStream());
                encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied, (uint)bitmap.PixelWidth, (uint)bitmap.PixelHeight, 96.0, 96.0, pixels.ToArray());
                await encoder.FlushAsync();
                // The throw happens after FlushAsync, so the screenshot of the failing width is
                // already saved; no evidence.json is written on this path.
                if (!inside | overlaps)
                {
                    throw new InvalidOperationException($"复刻讲解入口布局异常：{width}");
                }
            }
        }
        // The button's enabled state is read at index 2, and index 0 is then restored.
        ViewModel.VideoPresentationIndex = 2;
        await Task.Delay(100);
        var talkingDisabled = !TalkingWorkflowButton.IsEnabled;
        ViewModel.VideoPresentationIndex = 0;
        App.Window.AppWindow.Resize(new SizeInt32(1280, 900));
        await Task.Delay(150);
        await File.WriteAllTextAsync(
            Path.Combine(probeDirectory, "evidence.json"),
            JsonSerializer.Serialize(new { Ok = true, Results = results, MultiPersonTalkingDisabled = talkingDisabled }));
        // Evidence is written before this check, so a failing run still leaves its measurements on
        // disk.
        if (!talkingDisabled)
        {
            throw new InvalidOperationException("多人模式不应启用讲解入口");
        }
    }
}
