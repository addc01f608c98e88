using System.Runtime.InteropServices.WindowsRuntime;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;

namespace AIVideoStudio.App.Views;

/// <summary>
/// The editable mannequin of the digital-human studio: the bundled mannequin warped to the body sliders,
/// proportion guides, and drag handles for shoulder, waist and hip. Without a bundled mannequin image it keeps
/// the guides and handles on the default anchors.
/// </summary>
internal sealed class DigitalHumanFigure : Grid
{
    private const double FrameWidth = 400, FrameHeight = 600;
    private static readonly string[] Handles = ["shoulder", "waist", "hip"];
    private readonly Grid _content = new() { Width = FrameWidth, Height = FrameHeight };
    private readonly Image _image = new() { Stretch = Stretch.Fill };
    private readonly Canvas _overlay = new();
    private readonly CompositeTransform _zoom = new();
    private readonly LatestFigureRenderer<(string Key, MannequinParameters Parameters)> _renderer;
    private WriteableBitmap? _bitmap;
    private string _key = "";
    private MannequinAnchors _anchors = MannequinAnchors.Default(false);
    private MannequinParameters _parameters = new();
    private bool _headCloseUp, _editable, _guides;
    private string? _dragging, _missingKey;

    /// <summary>A handle was dragged: the slider key and the value its position gives.</summary>
    public event Action<string, int>? AdjustmentRequested;

    public DigitalHumanFigure()
    {
        _content.Children.Add(_image);
        _content.Children.Add(_overlay);
        _content.RenderTransform = _zoom;
        var frame = new Grid { Width = FrameWidth, Height = FrameHeight, Clip = new RectangleGeometry { Rect = new(0, 0, FrameWidth, FrameHeight) } };
        frame.Children.Add(_content);
        Children.Add(new Viewbox { Child = frame });
        _renderer = new(Render, Publish, Failed, TimeSpan.FromMilliseconds(60));
    }

    public void Update(DigitalHumanSpec spec, string angle, bool headCloseUp, bool editable, bool guides)
    {
        var male = spec.Gender == "MALE";
        var key = (male ? "male-" : "female-") + angle;
        if (key != _key) { _key = key; _anchors = MannequinAnchors.Default(male); }
        _parameters = new MannequinParameters(spec.Shoulder, spec.Waist, spec.Hip, spec.Leg, spec.HeadScale).Bounded();
        _headCloseUp = headCloseUp; _editable = editable; _guides = guides;
        _renderer.Request((key, _parameters));
        Redraw();
    }

    private static async Task<MannequinFrame> Render((string Key, MannequinParameters Parameters) request, CancellationToken ct)
    {
        var asset = await MannequinAssetCache.GetAsync(request.Key, ct).ConfigureAwait(false);
        return DigitalHumanWarp.Render(asset.Pixels, asset.Anchors, request.Parameters, ct);
    }

    private async Task Publish(long version, (string Key, MannequinParameters Parameters) request, MannequinFrame frame)
    {
        var anchors = (await MannequinAssetCache.GetAsync(request.Key, CancellationToken.None).ConfigureAwait(false)).Anchors;
        // The frame goes back to its pool when this returns, so its pixels are copied first.
        var pixels = frame.Span.ToArray();
        int width = frame.Width, height = frame.Height;
        DispatcherQueue.TryEnqueue(() =>
        {
            if (!_renderer.IsCurrent(version)) return;
            if (_bitmap is null || _bitmap.PixelWidth != width || _bitmap.PixelHeight != height)
                _image.Source = _bitmap = new WriteableBitmap(width, height);
            using (var target = _bitmap.PixelBuffer.AsStream()) target.Write(pixels);
            _bitmap.Invalidate();
            _anchors = anchors;
            Redraw();
        });
    }

    private void Failed(long version, (string Key, MannequinParameters Parameters) request, Exception error) =>
        DispatcherQueue.TryEnqueue(() =>
        {
            if (!_renderer.IsCurrent(version)) return;
            if (_missingKey != request.Key) Services.Logger.Write($"数字人人台示意图不可用（{request.Key}）：{error.Message}");
            _missingKey = request.Key;
            _image.Source = _bitmap = null;
            Redraw();
        });

    private void Redraw()
    {
        var a = _anchors;
        var headY = (a.Top + a.HeadBottom) / 2 * FrameHeight;
        _zoom.CenterX = a.CenterX * FrameWidth; _zoom.CenterY = headY;
        _zoom.ScaleX = _zoom.ScaleY = _headCloseUp ? 2.6 : 1;
        _zoom.TranslateX = _headCloseUp ? FrameWidth / 2 - _zoom.CenterX : 0;
        _zoom.TranslateY = _headCloseUp ? FrameHeight / 2 - headY : 0;
        _overlay.Children.Clear();
        if (_guides)
            foreach (var (label, at) in new[] { ("肩", a.Shoulder), ("腰", a.Waist), ("臀", a.Hip), ("膝", a.Knee) })
            {
                var y = DigitalHumanWarp.ForwardY(a, _parameters, at) * FrameHeight;
                _overlay.Children.Add(new Line { X1 = 0, X2 = FrameWidth, Y1 = y, Y2 = y, Stroke = new SolidColorBrush(Colors.SteelBlue), StrokeThickness = 1, StrokeDashArray = [4, 4] });
                var text = new TextBlock { Text = label, FontSize = 12, Foreground = new SolidColorBrush(Colors.SteelBlue) };
                Canvas.SetLeft(text, 6); Canvas.SetTop(text, y - 16);
                _overlay.Children.Add(text);
            }
        if (!_editable || _headCloseUp) return;
        foreach (var key in Handles)
        {
            var (x, y) = DigitalHumanWarp.ControlPoint(a, _parameters, key);
            var handle = new Ellipse { Width = 18, Height = 18, Fill = new SolidColorBrush(Colors.White), Stroke = new SolidColorBrush(Colors.DodgerBlue), StrokeThickness = 3, Tag = key };
            Canvas.SetLeft(handle, x * FrameWidth - 9); Canvas.SetTop(handle, y * FrameHeight - 9);
            ToolTipService.SetToolTip(handle, "拖动调整" + key switch { "shoulder" => "肩宽", "waist" => "腰围", _ => "臀围" });
            handle.PointerPressed += OnHandlePressed;
            _overlay.Children.Add(handle);
        }
    }

    // Handles are rebuilt on every redraw, so the drag is tracked on the overlay, which stays.
    private void OnHandlePressed(object sender, PointerRoutedEventArgs e)
    {
        if (!_editable || sender is not Ellipse { Tag: string key }) return;
        _dragging = key;
        _overlay.CapturePointer(e.Pointer);
        _overlay.PointerMoved -= OnDrag; _overlay.PointerMoved += OnDrag;
        _overlay.PointerReleased -= OnRelease; _overlay.PointerReleased += OnRelease;
        _overlay.PointerCaptureLost -= OnRelease; _overlay.PointerCaptureLost += OnRelease;
        e.Handled = true;
    }

    private void OnDrag(object sender, PointerRoutedEventArgs e)
    {
        if (_dragging is null) return;
        var x = e.GetCurrentPoint(_content).Position.X / FrameWidth;
        AdjustmentRequested?.Invoke(_dragging, DigitalHumanWarp.ValueAtControl(_anchors, _dragging, x));
        e.Handled = true;
    }

    private void OnRelease(object sender, PointerRoutedEventArgs e)
    {
        _dragging = null;
        _overlay.ReleasePointerCaptures();
    }
}
