/*
 * Builds the develop screen's layout pieces, keeps one print draft per garment side, and runs a
 * visual probe against a local backend. Row, Vertical and Property compose grids, and
 * DevelopWorkspace chooses between tabs and three columns from the page's current width. SaveFace
 * and RestoreFace move the page's design fields (_design, _width, _offset, _center, _process) into
 * and out of _faces, which is keyed by _side. ProbeAsync and CaptureProbeDialog do nothing unless
 * the probe environment variables are set and Endpoint points at 127.0.0.1. When they run, they
 * resize the window, step through screens and write measurements and PNG snapshots into the probe
 * folder.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;
using System.Net.Http.Headers;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using static AIVideoStudio.App.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage : Page
{
    /// <summary>
    /// Each item gets its own column, in argument order. A negative width makes the column Auto,
    /// and any other width is a star weight. For example, (a, .7) and (b, 1) give b about 1/1.7 ≈
    /// 59% of the space left after the 12-pixel spacing.
    /// </summary>
    private static Grid Row(params (FrameworkElement Element, double Width)[] items)
    {
        var grid = new Grid { ColumnSpacing = 12 };
        var index = 0;
        foreach (var item in items)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = item.Width < 0 ? GridLength.Auto : new GridLength(item.Width, GridUnitType.Star)
            });
            grid.Children.Add(item.Element);
            // The post-increment gives the first element column 0, the next column 1, and so on.
            Grid.SetColumn(item.Element, index++);
        }
        return grid;
    }
    /// <summary>
    /// The head sits in an Auto row and the body fills a star row beneath it. A footer adds a third
    /// Auto row only when one is passed.
    /// </summary>
    private static Grid Vertical(FrameworkElement head, FrameworkElement body, FrameworkElement? foot = null)
    {
        var grid = new Grid { RowSpacing = 14 };
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        // The head needs no SetRow because Grid.Row defaults to 0.
        grid.Children.Add(head);
        grid.Children.Add(body);
        Grid.SetRow(body, 1);
        if (foot is not null)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.Children.Add(foot);
            Grid.SetRow(foot, 2);
        }
        return grid;
    }
    /// <summary>
    /// The key takes a 0.7 star column and the value takes a 1 star column, so values get the wider
    /// share.
    /// </summary>
    private static Grid Property(string key, string value) =>
        Row((Quiet(key, 13), .7), (Label(value, 13), 1));
    /// <summary>
    /// Stacks a photo of the given size over a 12-point caption and wraps them in a card.
    /// </summary>
    private Border Thumb(string file, string caption, double size = 66) =>
        SurfaceCard(Stack(Photo(file, size), Quiet(caption, 12)), 8);
    /// <summary>
    /// The text goes into column 1 of the shared _footer grid, centered vertically, with an inset
    /// from the column's left edge.
    /// </summary>
    private void FooterSummary(string text)
    {
        var summary = Quiet(text, 12);
        summary.VerticalAlignment = VerticalAlignment.Center;
        summary.Margin = new Thickness(14, 0, 8, 0);
        Grid.SetColumn(summary, 1);
        _footer.Children.Add(summary);
    }
    /// <summary>
    /// The layout depends on ActualWidth when the method is called. At 860 the panes become tabs.
    /// At 1100 the columns are 300, star and 280. At 1487 they are 340, star and 300.
    /// </summary>
    private Grid DevelopWorkspace(UIElement left, UIElement stage, UIElement right)
    {
        PivotItem Tab(string header, UIElement content) => new()
        {
            Header = new TextBlock
            {
                Text = header,
                FontSize = 15,
                FontWeight = FontWeights.SemiBold
            },
            Content = content
        };
        var workspace = new Grid();
        // Below 1000 pixels, each pane becomes a pivot tab and only one shows at a time.
        if (ActualWidth < 1000)
        {
            var pivot = new Pivot();
            pivot.Items.Add(Tab("AI 与印花", left));
            pivot.Items.Add(Tab("上身预览", stage));
            pivot.Items.Add(Tab("版式与款式", right));
            workspace.Children.Add(pivot);
            return workspace;
        }
        var narrow = ActualWidth < 1250;
        workspace.ColumnSpacing = 18;
        workspace.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(narrow ? 300 : 340)
        });
        workspace.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(1, GridUnitType.Star)
        });
        workspace.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(narrow ? 280 : 300)
        });
        // The two side panes get padding and a divider line on the edge that faces the stage,
        // which stays unframed.
        var controls = new Border
        {
            Child = left,
            Padding = new Thickness(0, 0, 14, 0),
            BorderBrush = Line,
            BorderThickness = new Thickness(0, 0, 1, 0)
        };
        var preview = new Border { Child = stage };
        var revision = new Border
        {
            Child = right,
            Padding = new Thickness(14, 0, 0, 0),
            BorderBrush = Line,
            BorderThickness = new Thickness(1, 0, 0, 0)
        };
        // controls needs no SetColumn because it stays in column 0 by default.
        workspace.Children.Add(controls);
        workspace.Children.Add(preview);
        workspace.Children.Add(revision);
        Grid.SetColumn(preview, 1);
        Grid.SetColumn(revision, 2);
        return workspace;
    }
    /// <summary>
    /// A draft is stored only when _design holds a JSON object. Otherwise the side's entry is
    /// removed, so no earlier draft lingers for that side.
    /// </summary>
    private void SaveFace()
    {
        if (_design.ValueKind == JsonValueKind.Object)
            _faces[_side] = new FaceDraft(_design, _width, _offset, _center, _process);
        else _faces.Remove(_side);
    }
    /// <summary>
    /// RememberEdit runs before the fields are cleared, so it sees the state as it was. The method
    /// is synchronous and returns an already completed task.
    /// </summary>
    private Task ClearCurrentDesigns()
    {
        RememberEdit();
        _design = default;
        _faces.Clear();
        ChangedDevelopment();
        Render();
        return Task.CompletedTask;
    }
    private void RestoreFace(string side)
    {
        // The outgoing side must be saved before _side changes, or its edits would be filed under
        // the new side.
        SaveFace();
        _side = side;
        if (_faces.TryGetValue(side, out var face))
        {
            _design = face.Design; _width = face.Width; _offset = face.Offset;
            _center = face.Center; _process = face.Process;
        }
        else
        {
            // A side with no draft gets the defaults 24, 8 and 0, while _process keeps its current
            // value.
            _design = default; _width = 24; _offset = 8; _center = 0;
        }
        Render();
    }
    private async Task ProbeAsync()
    {
        var output = Environment.GetEnvironmentVariable("AIVIDEO_PRINT_CENTER_PROBE");
        // Three conditions are required: a probe folder, a data root, and an absolute Endpoint
        // whose host is 127.0.0.1.
        if (string.IsNullOrWhiteSpace(output) ||
            string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("AIVIDEO_DATA_ROOT")) ||
            !Uri.TryCreate(Endpoint, UriKind.Absolute, out var endpoint) || endpoint.Host != "127.0.0.1")
            return;
        Directory.CreateDirectory(output);
        // These two switches send control to the other probes instead, and the trash switch is
        // checked first.
        if (Environment.GetEnvironmentVariable("AIVIDEO_PRINT_DESIGN_TRASH_QA") == "1")
        {
            await ProbeDesignTrashAsync(output);
            return;
        }
        if (Environment.GetEnvironmentVariable("AIVIDEO_PRINT_VISUAL_QA") == "1")
        {
            await ProbeVisualWorkbenchAsync(output);
            return;
        }
        try
        {
            var records = new List<object>();
            // Two window sizes times four screens gives eight footer records.
            foreach (var size in new[] { new Windows.Graphics.SizeInt32(1487, 1058), new Windows.Graphics.SizeInt32(860, 800) })
            {
                App.Window.AppWindow.Resize(size);
                await Task.Delay(500);
                foreach (var screen in new[] { "blanks", "develop", "confirm", "export" })
                {
                    // The named style is used if it exists, with the first style as a fallback.
                    // double.Parse or First throwing here ends the run in error.txt.
                    _style = _styles.FirstOrDefault(s => S(P(s), "name") == "隔离测试印花T恤");
                    if (_style.ValueKind != JsonValueKind.Object) _style = _styles.First();
                    var p = P(_style);
                    _width = double.Parse(S(p, "width_cm"));
                    _offset = double.Parse(S(p, "offset_cm"));
                    _center = double.Parse(S(p, "center_offset_cm"));
                    _blank = _blanks.First(b => S(b, "id") == S(p, "blank_id"));
                    _design = _designs.First(d => S(d, "id") == S(p, "design_id"));
                    _colors.Clear();
                    foreach (var c in A(p, "colors")) _colors.Add(c.ToString());
                    _screen = screen;
                    Render();
                    await Task.Delay(1000);
                    UpdateLayout();
                    // This is the footer's top position in page coordinates. It counts as visible
                    // when the top is at least 0 and the bottom is within the page height plus 1
                    // pixel. For example, with a height of 800, a y of 740 and a footer height of
                    // 61, the bottom is 801 and passes.
                    var footerPoint = _footer.TransformToVisual(this).TransformPoint(new Windows.Foundation.Point());
                    records.Add(new
                    {
                        screen,
                        width = ActualWidth,
                        height = ActualHeight,
                        y = footerPoint.Y,
                        bottom = footerPoint.Y + _footer.ActualHeight,
                        visible = footerPoint.Y >= 0 && footerPoint.Y + _footer.ActualHeight <= ActualHeight + 1
                    });
                    // This writes a marker such as "develop-860". The loop then waits up to 100 ×
                    // 100 ms, about 10 s, for "develop-860.continue" and proceeds regardless.
                    var ready = screen + "-" + size.Width;
                    await File.WriteAllTextAsync(Path.Combine(output, "ready.txt"), ready);
                    for (var i = 0; i < 100 && !File.Exists(Path.Combine(output, ready + ".continue")); i++)
                        await Task.Delay(100);
                }
            }
            foreach (var size in new[] { new Windows.Graphics.SizeInt32(1487, 1058), new Windows.Graphics.SizeInt32(860, 800) })
            {
                App.Window.AppWindow.Resize(size);
                await Task.Delay(300);
                // A second pass at both sizes runs ShowAiDevelopment and then Clean.
                await ShowAiDevelopment();
                await Clean();
            }
            // evidence.json is written only after both passes finish. Any exception writes
            // error.txt instead.
            await File.WriteAllTextAsync(Path.Combine(output, "evidence.json"),
                System.Text.Json.JsonSerializer.Serialize(records, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
        }
        catch (Exception error)
        {
            await File.WriteAllTextAsync(Path.Combine(output, "error.txt"), error.ToString());
        }
    }
    /// <summary>
    /// This uses the same guard as ProbeAsync. When the guard passes, each time the dialog opens it
    /// is snapshotted 800 ms later as "ai-&lt;label&gt;-800".
    /// </summary>
    private void CaptureProbeDialog(ContentDialog dialog, string label)
    {
        var output = Environment.GetEnvironmentVariable("AIVIDEO_PRINT_CENTER_PROBE");
        if (string.IsNullOrWhiteSpace(output) ||
            string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("AIVIDEO_DATA_ROOT")) ||
            !Uri.TryCreate(Endpoint, UriKind.Absolute, out var endpoint) || endpoint.Host != "127.0.0.1")
            return;
        dialog.Opened += async (_, _) =>
        {
            await Task.Delay(800);
            UpdateLayout();
            await SaveVisualProbeImageAsync(dialog, output, "ai-" + label + "-800");
        };
    }
    private static async Task SaveVisualProbeImageAsync(UIElement target, string output, string name)
    {
        var size = target.ActualSize;
        // Each dimension is rounded up with a minimum of 1, so a zero-size element still renders.
        // For example, 640.2 × 0 becomes 641 × 1.
        var width = Math.Max(1, (int)Math.Ceiling(size.X));
        var height = Math.Max(1, (int)Math.Ceiling(size.Y));
        var bitmap = new RenderTargetBitmap();
        await bitmap.RenderAsync(target, width, height);
        var pixels = await bitmap.GetPixelsAsync();
        var folder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(output);
        var file = await folder.CreateFileAsync(name + ".png", Windows.Storage.CreationCollisionOption.ReplaceExisting);
        using (var stream = await file.OpenAsync(Windows.Storage.FileAccessMode.ReadWrite))
        {
            var encoder = await Windows.Graphics.Imaging.BitmapEncoder.CreateAsync(
                Windows.Graphics.Imaging.BitmapEncoder.PngEncoderId, stream);
            // RenderTargetBitmap pixels come as premultiplied BGRA8 at the requested size, which
            // is why these encoder settings match them.
            encoder.SetPixelData(Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8,
                Windows.Graphics.Imaging.BitmapAlphaMode.Premultiplied,
                (uint)width, (uint)height, 96, 96, pixels.ToArray());
            await encoder.FlushAsync();
        }
        // A JSON sidecar with the same name records the size, the element type and an ISO 8601
        // capture time.
        await File.WriteAllTextAsync(
            Path.Combine(output, name + ".json"),
            JsonSerializer.Serialize(new
            {
                name,
                width,
                height,
                type = target.GetType().Name,
                captured_at = DateTimeOffset.Now.ToString("O")
            }, new JsonSerializerOptions { WriteIndented = true }));
    }
}
