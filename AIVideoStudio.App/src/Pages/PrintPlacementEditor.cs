/*
 * Shows a print placement editor: a blank garment image with artwork laid over it, guide lines, a
 * dashed printable area and a size readout, all drawn on one canvas. Placement is held in
 * centimetres (WidthCm, OffsetCm, CenterCm). Draw turns these into a rectangle in source-image
 * pixels, then scales and offsets it to screen. Dragging or resizing works the other way: pointer
 * positions go into image pixels, the rectangle is clamped by PrintPlacement, and the result is
 * converted back to centimetres and reported through Changed. Middle-button drag pans the view,
 * and Zoom scales it.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;
using Color = Windows.UI.Color;

namespace AIVideoStudio.App.Pages;

internal sealed class PrintPlacementEditor : Grid
{
    /// <summary>
    /// The transparent brush makes empty parts of the canvas receive pointer events, which a null
    /// background would not.
    /// </summary>
    private readonly Canvas _canvas = new() { Background = new SolidColorBrush(Colors.Transparent) };
    private readonly Image _blank = new() { Stretch = Stretch.Fill };
    private readonly Image _art = new() { Stretch = Stretch.Fill };
    /// <summary>
    /// Overlays ignore hit testing, so presses over them reach the canvas handlers.
    /// </summary>
    private readonly Rectangle _bounds = new() { Stroke = new SolidColorBrush(Color.FromArgb(255, 172, 151, 246)), StrokeThickness = 1, IsHitTestVisible = false };
    private readonly Rectangle _handle = new() { Width = 14, Height = 14, Fill = new SolidColorBrush(Color.FromArgb(255, 172, 151, 246)), IsHitTestVisible = false };
    private readonly Rectangle _safe = new() { Stroke = new SolidColorBrush(Color.FromArgb(130, 172, 151, 246)), StrokeThickness = 1, StrokeDashArray = [5, 5], IsHitTestVisible = false };
    private readonly Line _centerLine = new() { Stroke = new SolidColorBrush(Color.FromArgb(210, 110, 92, 205)), StrokeThickness = 1, StrokeDashArray = [4, 4], IsHitTestVisible = false };
    private readonly Line _neckLine = new() { Stroke = new SolidColorBrush(Color.FromArgb(180, 110, 92, 205)), StrokeThickness = 1, StrokeDashArray = [2, 4], IsHitTestVisible = false };
    private readonly TextBlock _measure = new() { FontSize = 11, Foreground = new SolidColorBrush(Colors.Black), Padding = new Thickness(5, 2, 5, 2), IsHitTestVisible = false };
    /// <summary>
    /// Sizes and positions are in source-image pixels; _px and _py are pixels per centimetre
    /// horizontally and vertically; _cx is the centre line x and _neck the neck line y.
    /// </summary>
    private double _imageW = 400, _imageH = 500, _artRatio = 1, _cx = 200, _neck = 80, _px = 10, _py = 10, _scale = 1, _originX, _originY;
    /// <summary>
    /// The current art rectangle in image pixels, plus its snapshot and the press point taken when
    /// a drag starts.
    /// </summary>
    private double _left, _top, _w, _h, _startX, _startY, _startLeft, _startTop, _startW;
    /// <summary>
    /// The printable area as left, top, right and bottom, in image pixels.
    /// </summary>
    private double[] _box = [0, 0, 400, 500];
    private bool _dragging, _resizing, _calibrated, _panning;
    private double _zoom = 1, _panX, _panY, _panStartX, _panStartY;
    internal double WidthCm = 24, OffsetCm = 8, CenterCm;
    internal Action<double, double, double>? Changed;
    internal Action? EditStarted;
    /// <summary>
    /// Values outside 0.5 to 4 are clamped, so 5 becomes 4.
    /// </summary>
    internal void Zoom(double value) { _zoom = Math.Clamp(value, .5, 4); Draw(); }
    internal void FitView() { _zoom = 1; _panX = _panY = 0; Draw(); }
    internal PrintPlacementEditor()
    {
        Background = new SolidColorBrush(Color.FromArgb(255, 231, 231, 233));
        Children.Add(_canvas);
        _canvas.Children.Add(_blank);
        _canvas.Children.Add(_safe);
        _canvas.Children.Add(_centerLine);
        _canvas.Children.Add(_neckLine);
        _canvas.Children.Add(_art);
        _canvas.Children.Add(_bounds);
        _canvas.Children.Add(_handle);
        _canvas.Children.Add(_measure);
        SizeChanged += (_, _) => Draw();
        _canvas.PointerPressed += (_, e) =>
        {
            // Panning works even without artwork. It records the start point in screen units,
            // unlike a drag, which records image units.
            if (e.GetCurrentPoint(_canvas).Properties.IsMiddleButtonPressed) { _panning = true; var v = e.GetCurrentPoint(_canvas).Position; _startX = v.X; _startY = v.Y; _panStartX = _panX; _panStartY = _panY; _canvas.CapturePointer(e.Pointer); return; }
            if (_art.Source is null) return;
            var p = Point(e.GetCurrentPoint(_canvas).Position);
            // The press is a resize when it is within 20 screen pixels of the bottom-right corner
            // on both axes. At scale 0.5, a gap of 30 image pixels is 15 on screen, so it counts.
            _resizing = Math.Abs(p.X - (_left + _w)) * _scale < 20 && Math.Abs(p.Y - (_top + _h)) * _scale < 20;
            // A press outside both the art and the handle is ignored and left unhandled.
            if (!_resizing && (p.X < _left || p.X > _left + _w || p.Y < _top || p.Y > _top + _h)) return;
            EditStarted?.Invoke(); _dragging = true; _startX = p.X; _startY = p.Y; _startLeft = _left; _startTop = _top; _startW = _w; _canvas.CapturePointer(e.Pointer); e.Handled = true;
        };
        _canvas.PointerMoved += (_, e) =>
        {
            if (_panning) { var v = e.GetCurrentPoint(_canvas).Position; _panX = _panStartX + v.X - _startX; _panY = _panStartY + v.Y - _startY; Draw(); return; }
            if (!_dragging) return;
            var p = Point(e.GetCurrentPoint(_canvas).Position);
            // Resize starts from the snapshot, with height rebuilt from width and aspect ratio;
            // the requested width is the start width plus the horizontal pointer travel.
            if (_resizing) { var size = PrintPlacement.Resize(new PrintPlacement.Rect(_startLeft, _startTop, _startW, _startW * _artRatio), _startW + p.X - _startX, new PrintPlacement.Bounds(_box[0], _box[1], _box[2], _box[3])); _w = size.Width; _h = size.Height; _left = size.Left; _top = size.Top; }
            else { var rect = PrintPlacement.Move(new PrintPlacement.Rect(_startLeft, _startTop, _w, _h), p.X - _startX, p.Y - _startY, new PrintPlacement.Bounds(_box[0], _box[1], _box[2], _box[3])); _left = rect.Left; _top = rect.Top; }
            // Converts back to centimetres. With _px and _py at 10, _w 240, _top 160, _neck 80,
            // _left 80 and _cx 200, this gives width 24, offset 8 and centre 0.
            WidthCm = Math.Round(_w / _px, 2); OffsetCm = Math.Round((_top - _neck) / _py, 2); CenterCm = Math.Round((_left + _w / 2 - _cx) / _px, 2);
            Changed?.Invoke(WidthCm, OffsetCm, CenterCm); Draw(); e.Handled = true;
        };
        _canvas.PointerReleased += (_, e) => { _dragging = _panning = false; _canvas.ReleasePointerCapture(e.Pointer); };
        // Cancel and capture loss clear both modes, so a later move does nothing.
        _canvas.PointerCanceled += (_, _) => _dragging = _panning = false;
        _canvas.PointerCaptureLost += (_, _) => _dragging = _panning = false;
    }
    /// <summary>
    /// Maps a canvas point to image pixels. With origin 16 and scale 0.5, screen x 116 becomes 200.
    /// </summary>
    private Point Point(Point p) => new((p.X - _originX) / _scale, (p.Y - _originY) / _scale);
    /// <summary>
    /// When pixelsPerCmY is null, the vertical scale falls back to px.
    /// </summary>
    internal void SetImages(BitmapImage blank, BitmapImage art, double imageW, double imageH, double artRatio, double cx, double neck, double px, double[] box, bool calibrated = true, double? pixelsPerCmY = null)
    { _blank.Source = blank; _art.Source = art; _imageW = imageW; _imageH = imageH; _artRatio = artRatio; _cx = cx; _neck = neck; _px = px; _py = pixelsPerCmY ?? px; _box = box; _calibrated = calibrated; Draw(); }
    /// <summary>
    /// Changed is not raised here. When constrain is set, FitAxes adjusts the values only if the
    /// image is calibrated and artwork is present.
    /// </summary>
    internal void Parameters(double width, double offset, double center, bool constrain = false)
    { WidthCm = width; OffsetCm = offset; CenterCm = center; if (constrain && _calibrated && _art.Source is not null) { var result = PrintLayoutRules.FitAxes(width, offset, center, _artRatio, _px, _py, _cx, _neck, new PrintPlacement.Bounds(_box[0], _box[1], _box[2], _box[3])); WidthCm = result.Width; OffsetCm = result.Offset; CenterCm = result.Center; } Draw(); }
    private void Place(FrameworkElement item, double x, double y, double w, double h) { Canvas.SetLeft(item, _originX + x * _scale); Canvas.SetTop(item, _originY + y * _scale); item.Width = Math.Max(0, w * _scale); item.Height = Math.Max(0, h * _scale); }
    private void Draw()
    {
        // Does nothing before layout gives the control a size; SizeChanged calls it again later.
        if (ActualWidth <= 0 || ActualHeight <= 0) return;
        Clip = new RectangleGeometry { Rect = new Rect(0, 0, ActualWidth, ActualHeight) };
        // Fits the image inside a 16-pixel margin on each side, then applies zoom. A 432×532
        // control with a 400×500 image gives scale 1.
        _scale = Math.Max(.001, Math.Min((ActualWidth - 32) / _imageW, (ActualHeight - 32) / _imageH)) * _zoom;
        _originX = (ActualWidth - _imageW * _scale) / 2 + _panX; _originY = (ActualHeight - _imageH * _scale) / 2 + _panY;
        // While dragging, the pointer-driven rectangle is kept. Otherwise it is rebuilt from
        // centimetres: width 24 at 10 px/cm is 240, and ratio 1.25 gives height 300.
        if (!_dragging) { _w = WidthCm * _px; _h = WidthCm * _artRatio * _px; _left = _cx + CenterCm * _px - _w / 2; _top = _neck + OffsetCm * _py; }
        Place(_blank, 0, 0, _imageW, _imageH); Place(_art, _left, _top, _w, _h); Place(_bounds, _left, _top, _w, _h); Place(_safe, _box[0], _box[1], _box[2] - _box[0], _box[3] - _box[1]);
        _centerLine.X1 = _centerLine.X2 = _originX + _cx * _scale; _centerLine.Y1 = _originY; _centerLine.Y2 = _originY + _imageH * _scale;
        _neckLine.X1 = _originX; _neckLine.X2 = _originX + _imageW * _scale; _neckLine.Y1 = _neckLine.Y2 = _originY + _neck * _scale;
        _measure.Text = $"L码 · 印花 {WidthCm:0.##} × {WidthCm * _artRatio:0.##} cm\n可印 {(_box[2] - _box[0]) / _px:0.##} × {(_box[3] - _box[1]) / _py:0.##} cm";
        Canvas.SetLeft(_measure, _originX + 6); Canvas.SetTop(_measure, _originY + 6);
        // Centres the 14-pixel handle on the art's bottom-right corner.
        Canvas.SetLeft(_handle, _originX + (_left + _w) * _scale - 7); Canvas.SetTop(_handle, _originY + (_top + _h) * _scale - 7);
        // Guides and the readout need both a blank image and calibration; the frame and handle
        // need only artwork.
        var visible = _blank.Source is not null && _calibrated ? Visibility.Visible : Visibility.Collapsed;
        _neckLine.Visibility = _measure.Visibility = _safe.Visibility = _centerLine.Visibility = visible;
        _bounds.Visibility = _handle.Visibility = _art.Source is null ? Visibility.Collapsed : Visibility.Visible;
    }
}
