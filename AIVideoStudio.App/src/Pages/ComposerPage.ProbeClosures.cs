using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using AIVideoStudio.Core.Services;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Linq;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private sealed partial class AnalysisProgressCheck
    {
        internal async void OnDialogOpened(ContentDialog sender, ContentDialogOpenedEventArgs args)
        {
            try
            {
                if (!IsProgressIdle())
                    throw new InvalidOperationException("分析前不应显示进度");
                foreach (string outcome in new[] { "success", "failure", "cancel" })
                {
                    // RunContinuationsAsynchronously keeps the awaiting body from running inline
                    // inside SetResult, so the check loop continues before the body throws.
                    var gate = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                    // The body waits on the gate so the progress display stays up while the
                    // screenshot is taken; the gate is released only after the capture.
                    Task run = progress.RunAsync(async () =>
                    {
                        await gate.Task;
                        if (outcome == "failure")
                            throw new IOException("离线模拟失败");
                        if (outcome == "cancel")
                            throw new OperationCanceledException();
                    });
                    // The half-second delay gives the display time to lay out; a width of zero
                    // means it never became visible.
                    await Task.Delay(500);
                    bool shown = IsProgressShown() && progress.ActualWidth > 0;
                    if (outcome == "success")
                    {
                        var bitmap = new RenderTargetBitmap();
                        await bitmap.RenderAsync(surface);
                        IBuffer pixels = await bitmap.GetPixelsAsync();
                        using (FileStream file = File.Create(Path.Combine(directory, "analyzing.png")))
                        {
                            BitmapEncoder encoder = await BitmapEncoder.CreateAsync(
                                BitmapEncoder.PngEncoderId, file.AsRandomAccessStream());
                            encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
                                (uint)bitmap.PixelWidth, (uint)bitmap.PixelHeight, 96, 96, pixels.ToArray());
                            await encoder.FlushAsync();
                        }
                    }
                    // Releasing the gate lets the run finish; the success case is captured first
                    // so the image shows the analyzing state.
                    gate.SetResult();
                    // Only the exception that matches the current outcome is absorbed; any other
                    // one escapes to the outer handler and fails the whole check.
                    try
                    {
                        await run;
                    }
                    catch (IOException) when (outcome == "failure")
                    {
                    }
                    catch (OperationCanceledException) when (outcome == "cancel")
                    {
                    }
                    checks.Add(new { outcome, shown, idle = IsProgressIdle() });
                    // Each outcome must both show progress while running and return to idle
                    // afterwards, including after failure and cancel.
                    if (!shown || !IsProgressIdle())
                        throw new InvalidOperationException("分析进度状态异常：" + outcome);
                }
                var closeGate = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                // This run is left pending on purpose so the dialog is hidden while progress is
                // still active.
                Task closing = progress.RunAsync(() => closeGate.Task);
                await Task.Delay(100);
                dialog.Hide();
                // Waiting on the closed signal with a five-second limit turns a dialog that never
                // reports closing into a timeout error instead of a hang.
                await closed.Task.WaitAsync(TimeSpan.FromSeconds(5));
                // Idle state is read before the pending run is released, so it reflects what
                // closing the dialog did, not the run ending on its own.
                bool idleAfterClose = IsProgressIdle();
                closeGate.SetResult();
                await closing;
                checks.Add(new { step = "close", idle = idleAfterClose });
                if (!idleAfterClose)
                    throw new InvalidOperationException("关闭后进度仍在运行");
                await File.WriteAllTextAsync(Path.Combine(directory, "evidence.json"),
                    JsonSerializer.Serialize(new { passed = true, checks }));
            }
            catch (Exception ex)
            {
                // Any failure is written out and the dialog is still hidden, so the check never
                // leaves the dialog open.
                await File.WriteAllTextAsync(Path.Combine(directory, "error.txt"), ex.ToString());
                dialog.Hide();
            }
        }
    }

    private sealed class ButtonBoundsCheck
    {
        public FrameworkElement surface = null!;

        internal object Measure(Button button)
        {
            // Bounds are taken in the coordinates of the window content so the button and every
            // ancestor share one coordinate space.
            Rect bounds = button.TransformToVisual(surface.XamlRoot.Content)
                .TransformBounds(new Rect(0, 0, button.ActualWidth, button.ActualHeight));
            bool inside = true;
            // Every ancestor up to the root is tested, not only the direct parent, so clipping by
            // any outer container is caught.
            for (DependencyObject? parent = VisualTreeHelper.GetParent(button);
                parent != null;
                parent = VisualTreeHelper.GetParent(parent))
            {
                // Elements with zero width or height are skipped because an empty rectangle would
                // mark every button as outside.
                if (parent is FrameworkElement element && element.ActualWidth > 0 && element.ActualHeight > 0)
                {
                    Rect container = element.TransformToVisual(surface.XamlRoot.Content)
                        .TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
                    // The one-pixel tolerance absorbs rounding from layout scaling; for example, a
                    // button edge at 100.4 still counts inside a container starting at 101.
                    inside &= bounds.X >= container.X - 1
                        && bounds.Y >= container.Y - 1
                        && bounds.Right <= container.Right + 1
                        && bounds.Bottom <= container.Bottom + 1;
                }
            }
            return new
            {
                name = button.Name,
                width = button.ActualWidth,
                height = button.ActualHeight,
                x = bounds.X,
                y = bounds.Y,
                inside
            };
        }
    }

    private sealed class SnapshotWriter
    {
        public string directory = "";

        internal async Task SaveAsync(FrameworkElement element, string name)
        {
            // The element must already be in the visual tree and laid out, or the render gives an
            // empty bitmap.
            var bitmap = new RenderTargetBitmap();
            await bitmap.RenderAsync(element);
            IBuffer pixels = await bitmap.GetPixelsAsync();
            using FileStream file = File.Create(Path.Combine(directory, name));
            BitmapEncoder encoder = await BitmapEncoder.CreateAsync(
                BitmapEncoder.PngEncoderId, file.AsRandomAccessStream());
            // The pixel data is premultiplied BGRA at 96 DPI, so the saved size in pixels equals
            // the rendered pixel size.
            encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
                (uint)bitmap.PixelWidth, (uint)bitmap.PixelHeight, 96, 96, pixels.ToArray());
            await encoder.FlushAsync();
        }
    }

    private sealed partial class WhiteModelDialogState
    {
        public ComboBox categoryBox = null!;
        public ComboBox styleBox = null!;
        public TextBlock styleHint = null!;
        public List<string> selected = null!;
        public ComposerPage page = null!;
        public Button confirm = null!;
        public TextBlock status = null!;
        public ProgressRing ring = null!;
        public ProgressBar progressBar = null!;
        public HyperlinkButton cancelJob = null!;
        public Button choose = null!;
        public TextBox nameBox = null!;
        public Button generate = null!;
        public string? sourcePath;
        public Button importLibrary = null!;
        public Button downloadLibrary = null!;
        public DispatcherTimer elapsedTimer = null!;
        public CancellationTokenSource? previewLoad;
        public StackPanel library = null!;
        public TextBox searchBox = null!;
        public TextBlock categoryCount = null!;
        public int visibleCount;
        public Image preview = null!;
        public TextBlock previewEmpty = null!;
        public int slot;
        public Func<PhotoWhiteModelEntry, bool, bool>? canUseEntry;
        public Action<string>? setStatus;
        public Action<double>? setProgress;
        public Action<string>? finish;

        internal void RefreshCategories()
        {
            string? current = categoryBox.SelectedItem as string;
            // The three fixed entries always come first; library categories follow once each,
            // ignoring case, sorted by ordinal order.
            var categories = new List<string> { "全部", "系统", "我的" };
            categories.AddRange(PhotoWhiteModelStore.ListLibrary(null)
                .Select(entry => entry.Category)
                .Where(category => !string.IsNullOrWhiteSpace(category))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(category => category, StringComparer.Ordinal));
            categoryBox.ItemsSource = categories;
            // The previous choice is kept if it still exists; otherwise, or on first load,
            // selection falls back to the first entry.
            categoryBox.SelectedIndex = current == null ? 0 : Math.Max(0, categories.IndexOf(current));
        }

#if false // second copy: ShowWhiteModelManagerAsync (.WhiteModelDialog.cs) shows the style's hint itself
        internal void StyleBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is range-checked because the selection can be -1 while items are being
            // replaced.
            if (styleBox.SelectedIndex >= 0 && styleBox.SelectedIndex < PhotoWhiteModelPrompts.All.Count)
                styleHint.Text = PhotoWhiteModelPrompts.All[styleBox.SelectedIndex].Hint;
        }
#endif

        internal void LoadSelectedActions()
        {
            selected.Clear();
            foreach (int index in new[] { 1, 2, 3 })
            {
                string actionId = index switch
                {
                    1 => page.ViewModel.ImageFixedAction1,
                    2 => page.ViewModel.ImageFixedAction2,
                    _ => page.ViewModel.ImageFixedAction3
                };
                // Empty and repeated action ids are dropped, so at most three distinct ids are
                // kept in slot order.
                if (!string.IsNullOrWhiteSpace(actionId) && !selected.Contains(actionId))
                {
                    // Ids are kept only if the catalog resolves them or they start with "user-",
                    // checked without regard to case.
                    if (PhotoFixedActionCatalog.TryResolve(actionId, out _, out _)
                        || actionId.StartsWith("user-", StringComparison.OrdinalIgnoreCase))
                        selected.Add(actionId);
                }
            }
        }

        internal void UpdateConfirm()
        {
            confirm.Content = $"使用选中的 {selected.Count} 个";
            // Confirm is disabled with nothing selected, so it can never be used with an empty
            // list.
            confirm.IsEnabled = selected.Count > 0;
        }

#if false // second copy: the manager's timer and OnJobChanged (ShowWhiteModelManagerAsync, .WhiteModelDialog.cs) show the running job
        internal bool IsJobRunning()
        {
            WhiteModelJobState? job = page._whiteModelJob;
            return job != null && job.Running;
        }

        internal void UpdateRunningStatus()
        {
            WhiteModelJobState? job = page._whiteModelJob;
            if (job != null && job.Running)
                status.Text = job.Status + "（" + StepElapsedText(job) + "，可关闭窗口后台继续）";
        }
#endif
    }
}
