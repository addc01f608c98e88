/*
 * Provides an interactive canvas for calibrating a print area on an image: a center line, a neck
 * line, a printable box and two measuring rulers. Draw rebuilds every shape from the shared state
 * on each call and caches the scale and origin that Pixel then uses to turn pointer positions into
 * clamped image pixels. A pointer press picks an action from the current Tool, and a drag
 * recomputes the value from a snapshot taken at press time. Arrow keys nudge by one image pixel,
 * and every edit raises Changed and redraws.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;
using Windows.System;
using Color = Windows.UI.Color;
using CoreStates = Windows.UI.Core.CoreVirtualKeyStates;

namespace AIVideoStudio.App.Pages;

using Core = AIVideoStudio.Core.Services;

internal sealed partial class PrintCalibrationEditor : Grid
{
    private readonly Canvas canvas = new() { Background = new SolidColorBrush(Colors.Transparent) };
    private readonly Image image = new() { Stretch = Stretch.Fill, IsHitTestVisible = false };
    private readonly SolidColorBrush ink = new(Colors.MediumPurple), guide = new(Color.FromArgb(190, 168, 168, 178)), neckLine = new(Color.FromArgb(220, 80, 200, 140)),
        chestLine = new(Color.FromArgb(255, 64, 169, 255)), lengthLine = new(Color.FromArgb(255, 255, 176, 32)), white = new(Colors.White);
    private Core.LPrintCalibrationState? state;
    internal System.Action? Changed;
    /// <summary>
    /// Switching tools drops any half-finished two-click ruler measurement.
    /// </summary>
    internal string Tool { get => tool; set { if (tool != value) { tool = value; firstPoint = false; Draw(); } } }
    /// <summary>
    /// panX and panY are screen-pixel offsets applied after centering; scale, ox and oy are
    /// recomputed by every Draw, so Pixel, Line and the corner hit test always use the last drawn
    /// layout.
    /// </summary>
    private double zoom = 1, panX, panY, scale = 1, ox, oy;
    private bool dragging;
    /// <summary>
    /// start and measureStart are in image pixels; screenStart stays in screen pixels because
    /// panning works in screen space.
    /// </summary>
    private Point start, measureStart, screenStart;
    private double startPanX, startPanY;
    private string hit = "";
    private string tool = "中线";
    private Core.PrintCalibrationValue initial;
    /// <summary>
    /// True between the first and second click of a ruler tool, and also drives the crosshair drawn
    /// at measureStart.
    /// </summary>
    private bool firstPoint;

    internal PrintCalibrationEditor()
    {
        MinHeight = 240;
        Background = new SolidColorBrush(Colors.LightGray);
        Children.Add(canvas);
        // Needed so the Focus call on pointer press succeeds and KeyDown reaches this control.
        IsTabStop = true;
        SizeChanged += (_, _) => Draw();
        canvas.PointerPressed += (_, e) =>
        {
            if (state is null) return;
            Focus(FocusState.Pointer);
            var p = Pixel(e.GetCurrentPoint(canvas).Position);
            if (Tool is "胸宽尺线" or "衣长尺线")
            {
                // The first click only records the start point; the second click submits both
                // points and clears the flag, so rulers never start a drag.
                if (!firstPoint) { measureStart = p; firstPoint = true; Draw(); return; }
                if (Tool == "胸宽尺线") state.MeasureChest(measureStart.X, measureStart.Y, p.X, p.Y);
                else state.MeasureLength(measureStart.X, measureStart.Y, p.X, p.Y);
                firstPoint = false;
                Changed?.Invoke(); Draw(); return;
            }
            start = p;
            screenStart = e.GetCurrentPoint(canvas).Position;
            startPanX = panX; startPanY = panY;
            // Drag moves rebuild the value from this snapshot plus the total offset, so clamping
            // on one move does not carry into later ones.
            initial = state.Value;
            hit = Tool;
            if (Tool == "可印区")
            {
                var s = state.Value;
                // The distance is converted to screen pixels, so corners grab within 24 on-screen
                // pixels at any zoom; at scale 0.5 that is 48 image pixels. Bottom-right is tested
                // first, and a press away from both corners moves the whole box.
                hit = Math.Abs(p.X - s.Right) * scale < 24 && Math.Abs(p.Y - s.Bottom) * scale < 24 ? "框右下" : Math.Abs(p.X - s.Left) * scale < 24 && Math.Abs(p.Y - s.Top) * scale < 24 ? "框左上" : "框移动";
            }
            // Called once per press; the Change calls during the drag then pass false, unlike
            // arrow-key nudges, which pass true.
            state.Checkpoint();
            dragging = true; canvas.CapturePointer(e.Pointer); e.Handled = true;
        };
        canvas.PointerMoved += (_, e) =>
        {
            if (!dragging || state is null) return;
            var p = Pixel(e.GetCurrentPoint(canvas).Position); double dx = p.X - start.X, dy = p.Y - start.Y;
            // hit only equals "平移" when Tool is set to it; panning uses raw screen deltas so its
            // speed ignores zoom.
            if (hit == "平移")
            {
                var moveP = e.GetCurrentPoint(canvas).Position;
                panX = startPanX + moveP.X - screenStart.X; panY = startPanY + moveP.Y - screenStart.Y;
                Draw(); return;
            }
            var v = initial;
            // Corner drags keep the box at least one pixel wide and tall, for example Right cannot
            // drop below Left + 1.
            state.Change(a => hit switch { "中线" => v with { CenterX = p.X }, "领口" => v with { NeckY = p.Y }, "框右下" => v with { Right = Math.Max(v.Left + 1, p.X), Bottom = Math.Max(v.Top + 1, p.Y) }, "框左上" => v with { Left = Math.Min(v.Right - 1, p.X), Top = Math.Min(v.Bottom - 1, p.Y) }, _ => Move(v, dx, dy) }, false);
            Changed?.Invoke(); Draw();
        };
        // Any of release, cancel or capture loss ends the drag, so a lost pointer cannot leave
        // dragging stuck on.
        canvas.PointerReleased += (_, e) => { dragging = false; canvas.ReleasePointerCapture(e.Pointer); };
        canvas.PointerCanceled += (_, _) => dragging = false;
        canvas.PointerCaptureLost += (_, _) => dragging = false;
        KeyDown += (_, e) =>
        {
            if (state is null) return;
            bool control = Microsoft.UI.Input.InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Control).HasFlag(CoreStates.Down);
            if (control && e.Key == VirtualKey.Z) state.Undo();
            else if (control && e.Key == VirtualKey.Y) state.Redo();
            else
            {
                // Nudges are one image pixel, not one screen pixel, whatever the zoom.
                var dx = e.Key == VirtualKey.Left ? -1.0 : e.Key == VirtualKey.Right ? 1 : 0;
                var dy = e.Key == VirtualKey.Up ? -1.0 : e.Key == VirtualKey.Down ? 1 : 0;
                if (dx == 0 && dy == 0) return;
                // "中线" only reacts to left/right and "领口" only to up/down; any other tool moves
                // the box.
                state.Change(v => Tool == "中线" ? v with { CenterX = v.CenterX + dx } : Tool == "领口" ? v with { NeckY = v.NeckY + dy } : Move(v, dx, dy), true);
            }
            e.Handled = true; Changed?.Invoke(); Draw();
        };
    }
    private Core.PrintCalibrationValue Move(Core.PrintCalibrationValue v, double dx, double dy)
    {
        // Clamping keeps the box inside the image: with Left 10, Right 190 and Width 200, a dx of
        // 30 becomes 10, giving Left 20 and Right 200.
        dx = Math.Clamp(dx, -v.Left, state!.Width - v.Right);
        dy = Math.Clamp(dy, -v.Top, state!.Height - v.Bottom);
        return v with { Left = v.Left + dx, Right = v.Right + dx, Top = v.Top + dy, Bottom = v.Bottom + dy };
    }
    internal void SetImage(BitmapImage bitmap, Core.LPrintCalibrationState value)
    {
        image.Source = bitmap; state = value; firstPoint = false; Fit();
    }
    internal void Clear() { state = null; image.Source = null; canvas.Children.Clear(); }
    internal void Fit() { zoom = 1; panX = panY = 0; Draw(); }
    internal void Zoom(double factor) { zoom = Math.Clamp(zoom * factor, .25, 8); Draw(); }
    internal void ActualPixels()
    {
        if (state is null) return;
        // Sets zoom to the inverse of the fit factor so Draw's scale comes out as 1, one image
        // pixel per screen pixel.
        zoom = 1 / Math.Max(.001, Math.Min((ActualWidth - 24) / state.Width, (ActualHeight - 24) / state.Height));
        Draw();
    }
    /// <summary>
    /// Inverts the mapping in Line (screen = origin + pixel × scale) and clamps to the image
    /// bounds; it relies on scale and ox/oy from the last Draw.
    /// </summary>
    private Point Pixel(Point p) => new(Math.Clamp((p.X - ox) / scale, 0, state!.Width), Math.Clamp((p.Y - oy) / scale, 0, state!.Height));
    private void Line(double x1, double y1, double x2, double y2, SolidColorBrush stroke, double thickness = 2, DoubleCollection? dash = null)
    {
        var line = new Microsoft.UI.Xaml.Shapes.Line { X1 = ox + x1 * scale, Y1 = oy + y1 * scale, X2 = ox + x2 * scale, Y2 = oy + y2 * scale, Stroke = stroke, StrokeThickness = thickness, IsHitTestVisible = false };
        if (dash is not null) line.StrokeDashArray = dash;
        canvas.Children.Add(line);
    }
    private void Ruler(Core.LPrintReference r, double cm, string label, SolidColorBrush stroke)
    {
        // A default reference means nothing has been measured yet, so no ruler is drawn.
        if (r == default) return;
        // Mostly horizontal rulers get round end markers with the badge above the midpoint; the
        // others get square markers with the badge to the right.
        bool horizontal = Math.Abs(r.X2 - r.X1) >= Math.Abs(r.Y2 - r.Y1);
        Line(r.X1, r.Y1, r.X2, r.Y2, stroke, 2.6);
        foreach (var pt in new[] { new Point(r.X1, r.Y1), new Point(r.X2, r.Y2) })
        {
            Shape marker = horizontal ? new Ellipse { Width = 12, Height = 12, Fill = stroke, Stroke = white, StrokeThickness = 1.5 } : new Microsoft.UI.Xaml.Shapes.Rectangle { Width = 11, Height = 11, Fill = stroke, Stroke = white, StrokeThickness = 1.5, RadiusX = 2, RadiusY = 2 };
            // The offsets are half the marker size, which centers each marker on its endpoint.
            marker.IsHitTestVisible = false; Canvas.SetLeft(marker, ox + pt.X * scale - (horizontal ? 6 : 5.5)); Canvas.SetTop(marker, oy + pt.Y * scale - (horizontal ? 6 : 5.5)); canvas.Children.Add(marker);
        }
        var badge = new Border
        {
            Background = stroke,
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(5, 1, 5, 1),
            IsHitTestVisible = false,
            Child = new TextBlock
            {
                Text = label + " " + (cm > 0 ? cm.ToString("0.##") + " cm" : "未填写"),
                FontSize = 11,
                Foreground = horizontal ? white : new SolidColorBrush(Color.FromArgb(255, 38, 30, 18))
            }
        };
        var mx = ox + (r.X1 + r.X2) / 2 * scale;
        var my = oy + (r.Y1 + r.Y2) / 2 * scale;
        Canvas.SetLeft(badge, horizontal ? mx - badge.Padding.Left : mx + 8);
        Canvas.SetTop(badge, horizontal ? my - 24 : my - 10);
        canvas.Children.Add(badge);
    }
    internal void Draw()
    {
        // Clipping to the control bounds stops a zoomed or panned image from drawing outside the
        // control.
        Clip = new RectangleGeometry { Rect = new Rect(0, 0, Math.Max(0, ActualWidth), Math.Max(0, ActualHeight)) };
        canvas.Children.Clear();
        if (state is null || ActualWidth < 1 || ActualHeight < 1) return;
        // Fits the image inside a 24-pixel margin, then applies zoom: a 524×324 control and a
        // 1000×600 image give min(0.5, 0.5) = 0.5, and ox = (524 − 500) / 2 = 12. The .001 floor
        // keeps scale positive when the control is smaller than the margin.
        scale = Math.Max(.001, Math.Min((ActualWidth - 24) / state.Width, (ActualHeight - 24) / state.Height)) * zoom;
        ox = (ActualWidth - state.Width * scale) / 2 + panX;
        oy = (ActualHeight - state.Height * scale) / 2 + panY;
        image.Width = state.Width * scale; image.Height = state.Height * scale;
        Canvas.SetLeft(image, ox); Canvas.SetTop(image, oy); canvas.Children.Add(image);
        var v = state.Value;
        Line(v.CenterX, 0, v.CenterX, state.Height, guide, 1.5, new DoubleCollection { 6, 4 });
        Line(0, v.NeckY, state.Width, v.NeckY, neckLine, 1.5, new DoubleCollection { 6, 4 });
        var box = new Microsoft.UI.Xaml.Shapes.Rectangle { Width = Math.Max(0, (v.Right - v.Left) * scale), Height = Math.Max(0, (v.Bottom - v.Top) * scale), Stroke = ink, StrokeThickness = 2, IsHitTestVisible = false };
        Canvas.SetLeft(box, ox + v.Left * scale); Canvas.SetTop(box, oy + v.Top * scale); canvas.Children.Add(box);
        // Handle dots mark both box corners and the ends of the center and neck lines.
        foreach (var (pt, fill) in new[] { (new Point(v.Left, v.Top), ink), (new Point(v.Right, v.Bottom), ink), (new Point(v.CenterX, 0), guide), (new Point(0, v.NeckY), neckLine) })
        {
            var e = new Ellipse { Width = 14, Height = 14, Fill = fill, IsHitTestVisible = false }; Canvas.SetLeft(e, ox + pt.X * scale - 7); Canvas.SetTop(e, oy + pt.Y * scale - 7); canvas.Children.Add(e);
        }
        Ruler(state.ChestReference, state.ChestCm, "胸宽", chestLine);
        Ruler(state.LengthReference, state.LengthCm, "衣长", lengthLine);
        // The crosshair marks the pending first ruler point until the second click.
        if (firstPoint) { Line(measureStart.X - 10, measureStart.Y, measureStart.X + 10, measureStart.Y, ink); Line(measureStart.X, measureStart.Y - 10, measureStart.X, measureStart.Y + 10, ink); }
    }
}
