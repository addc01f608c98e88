/*
 * A grid control that stacks an original and a processed image in one viewport and shows the
 * processed one only to the right of a movable split. The split position is a 0 to 100 value held
 * by a slider placed under the viewport. Slider changes, viewport resizes, image loads and pointer
 * drags all lead to UpdateClip. UpdateClip recomputes the clips, the divider and handle positions,
 * and one zoom and pan transform that it applies to both images. The public zoom, pixel view and
 * reset methods only change state and then call UpdateClip, which also clamps the pan offsets.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using System;

namespace AIVideoStudio.App.Controls;

public sealed class PhotoFinishComparison : Grid
{
    private readonly Grid _viewport = new() { Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent) };
    private readonly Image _original = new() { Stretch = Stretch.Uniform };
    private readonly Image _processed = new() { Stretch = Stretch.Uniform };
    /// <summary>
    /// Clipping this wrapper rather than the processed image keeps the split in viewport
    /// coordinates while the image inside is scaled and panned.
    /// </summary>
    private readonly Grid _after = new();
    /// <summary>
    /// Divider and handle ignore hit testing so presses over them still reach the viewport's
    /// pointer handlers.
    /// </summary>
    private readonly Border _divider = new() { Width = 2, HorizontalAlignment = HorizontalAlignment.Left, Background = new SolidColorBrush(Microsoft.UI.Colors.White), IsHitTestVisible = false };
    private readonly Border _handle = new()
    {
        Width = 38,
        Height = 38,
        CornerRadius = new CornerRadius(19),
        HorizontalAlignment = HorizontalAlignment.Left,
        VerticalAlignment = VerticalAlignment.Center,
        Background = new SolidColorBrush(Microsoft.UI.Colors.Black),
        BorderBrush = new SolidColorBrush(Microsoft.UI.Colors.White),
        BorderThickness = new Thickness(1),
        IsHitTestVisible = false,
        Child = new TextBlock { Text = "↔", FontSize = 23, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }
    };
    private readonly Slider _position = new() { Minimum = 0, Maximum = 100, Value = 50, StepFrequency = 1 };
    private bool _dragging;
    private double _zoom = 1;
    private bool _pixelView;
    /// <summary>
    /// Effective scale set by UpdateClip: _zoom normally, or in pixel view the scale showing one
    /// source pixel per physical screen pixel.
    /// </summary>
    private double _displayScale = 1;
    private bool _panning;
    private Point _start;
    private double _panX, _panY, _startPanX, _startPanY;

    public PhotoFinishComparison()
    {
        RowDefinitions.Add(new RowDefinition());
        RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _after.Children.Add(_processed);
        _viewport.Children.Add(_original); _viewport.Children.Add(_after); _viewport.Children.Add(_divider); _viewport.Children.Add(_handle);
        Children.Add(_viewport);
        Grid.SetRow(_position, 1);
        Children.Add(_position);
        AutomationProperties.SetName(_position, "原图与后期效果对比分隔位置");
        _viewport.SizeChanged += (_, _) => UpdateClip();
        _position.ValueChanged += (_, _) => UpdateClip();
        _viewport.PointerPressed += PressedEvent;
        _viewport.PointerMoved += MovedEvent;
        // Ends a drag and frees the capture taken in PressedEvent.
        _viewport.PointerReleased += (_, e) => { _dragging = false; _viewport.ReleasePointerCapture(e.Pointer); };
        _viewport.PointerCanceled += (_, _) => _dragging = false;
        _viewport.PointerCaptureLost += (_, _) => _dragging = false;
    }

    public void SetImages(string original, string processed)
    {
        _original.Source = LoadImage(original);
        _processed.Source = LoadImage(processed);
        UpdateClip();
    }

    private BitmapImage LoadImage(string path)
    {
        using var codec = SkiaSharp.SKCodec.Create(path) ?? throw new System.IO.IOException("对比照片无法解码。");
        // Decode size is set to the codec's full dimensions, and UpdateClip reads the resulting
        // PixelWidth and PixelHeight for fit and pan limits.
        var image = new BitmapImage { DecodePixelType = DecodePixelType.Physical, DecodePixelWidth = codec.Info.Width, DecodePixelHeight = codec.Info.Height };
        // Pixel dimensions are only known once the image opens, so the layout is recomputed then.
        image.ImageOpened += (_, _) => UpdateClip();
        image.UriSource = new Uri(path);
        return image;
    }

    public void SetZoom(double zoom)
    {
        _pixelView = false;
        // Limits zoom to 1 through 3, so a request of 5 becomes 3.
        _zoom = Math.Clamp(zoom, 1, 3);
        UpdateClip();
    }

    public void SetPixelView() { _pixelView = true; UpdateClip(); }

    public void ResetView()
    {
        _panX = _panY = 0;
        _pixelView = false;
        _zoom = 1;
        _position.Value = 50;
        UpdateClip();
    }

    private void Move(double x)
    {
        // Converts a viewport x to a percentage, so x 300 in a 600 wide viewport gives 50;
        // clamping covers drags outside the viewport.
        if (_viewport.ActualWidth > 0) _position.Value = Math.Clamp(x / _viewport.ActualWidth * 100, 0, 100);
    }

    private void UpdateClip()
    {
        var width = _viewport.ActualWidth;
        var height = _viewport.ActualHeight;
        var x = width * _position.Value / 100;
        _displayScale = _zoom;
        if (_original.Source is BitmapImage source && source.PixelWidth > 0 && source.PixelHeight > 0)
        {
            // Uniform stretch factor, so a 4000x3000 image in an 800x500 viewport gives min(0.2,
            // 0.1667), which is 0.1667.
            var fit = Math.Min(width / source.PixelWidth, height / source.PixelHeight);
            // With fit 0.1667 and rasterization scale 1.5, the scale is 1/0.25 = 4; this path is
            // not limited to the 1 to 3 zoom range.
            if (_pixelView && fit > 0) _displayScale = 1 / (fit * (XamlRoot?.RasterizationScale ?? 1));
            // Pan limit is half the overflow of the scaled image: 4000*0.1667*4 is about 2667,
            // minus 800 is 1867, halved is about 933.
            var maxX = Math.Max(0, source.PixelWidth * fit * _displayScale - width) / 2;
            var maxY = Math.Max(0, source.PixelHeight * fit * _displayScale - height) / 2;
            _panX = Math.Clamp(_panX, -maxX, maxX);
            _panY = Math.Clamp(_panY, -maxY, maxY);
        }
        // At scale 1 or below the image fits, so any pan is dropped.
        if (_displayScale <= 1) _panX = _panY = 0;
        _viewport.Clip = new Microsoft.UI.Xaml.Media.RectangleGeometry { Rect = new Rect(0, 0, width, height) };
        _original.RenderTransformOrigin = new Point(.5, .5);
        _processed.RenderTransformOrigin = new Point(.5, .5);
        _original.RenderTransform = new Microsoft.UI.Xaml.Media.CompositeTransform { ScaleX = _displayScale, ScaleY = _displayScale, TranslateX = _panX, TranslateY = _panY };
        _processed.RenderTransform = new Microsoft.UI.Xaml.Media.CompositeTransform { ScaleX = _displayScale, ScaleY = _displayScale, TranslateX = _panX, TranslateY = _panY };
        _after.Clip = new Microsoft.UI.Xaml.Media.RectangleGeometry { Rect = new Rect(x, 0, Math.Max(0, width - x), height) };
        _divider.Margin = new Thickness(x, 0, 0, 0);
        // Centres the 38 wide handle on the split and keeps it inside the viewport.
        _handle.Margin = new Thickness(Math.Clamp(x - 19, 0, Math.Max(0, width - 38)), 0, 0, 0);
    }

    private void PressedEvent(object _, PointerRoutedEventArgs e)
    {
        var point = e.GetCurrentPoint(_viewport);
        if (!point.Properties.IsLeftButtonPressed) return;
        _dragging = _viewport.CapturePointer(e.Pointer);
        _start = point.Position;
        // Pans only when zoomed and the press lands more than 24 pixels from the split; otherwise
        // the split jumps to the pointer.
        _panning = _displayScale > 1 && Math.Abs(_start.X - _viewport.ActualWidth * _position.Value / 100) > 24;
        _startPanX = _panX; _startPanY = _panY;
        if (!_panning) Move(_start.X);
        e.Handled = true;
    }

    private void MovedEvent(object _, PointerRoutedEventArgs e)
    {
        if (!_dragging) return;
        var p = e.GetCurrentPoint(_viewport).Position;
        // New pan is the pan at press time plus the pointer movement, then UpdateClip clamps it.
        if (_panning) { _panX = _startPanX + p.X - _start.X; _panY = _startPanY + p.Y - _start.Y; UpdateClip(); }
        else Move(p.X);
    }
}
