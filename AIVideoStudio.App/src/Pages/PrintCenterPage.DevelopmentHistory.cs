using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Win32;
using AIVideoStudio.Core.Services;
using System.Linq;
using SkiaSharp;
using System.Diagnostics;
using System;
using System.Runtime.CompilerServices;
using System.Buffers;
using WinRT;
using WinRT.Interop;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Windows.Graphics;
using Windows.Storage.Pickers;
using Windows.UI;
using IOPath = System.IO.Path;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage : Page
{
    private static readonly SolidColorBrush Accent = Ink(177,156,244), Muted = Ink(161,161,169), Line = Ink(62,62,67), Surface = Ink(43,43,47);
    private static async Task ScrollIntoView(FrameworkElement element) { await Task.Delay(180); try { element.StartBringIntoView(); } catch { } }
    private static Border Chip(string text) => new() { Background = Ink(50,50,55), CornerRadius = new(4), Padding = new(6,1,6,1), Child = new TextBlock { Text = text, FontSize = 10, Foreground = Muted } };
    private static Button Toolbar(string text, Action action) { var b = new Button { Content = text }; b.Click += (_, _) => action(); return b; }
    private static JsonObject Ref(LPrintReference r) => new() { ["x1"] = r.X1, ["y1"] = r.Y1, ["x2"] = r.X2, ["y2"] = r.Y2 };
    private static LPrintReference Ref(string key, JsonNode? captured) => new(N(captured?[key]?["x1"],0), N(captured?[key]?["y1"],0), N(captured?[key]?["x2"],0), N(captured?[key]?["y2"],0));
    private static string StatusText(string s, JsonNode? v) => v?[s]?["file_id"] is null ? "缺图" : v?[s]?["approved"]?.ToString()=="true" && N(v?[s]?["calibration_version"],0)==3 ? "已确认" : "待标定";
    private static FrameworkElement Swatch(Color color, string text) => new StackPanel { Orientation=Orientation.Horizontal, Spacing=5, Children={ new Border { Width=20,Height=3,Background=new SolidColorBrush(color),CornerRadius=new(1.5),VerticalAlignment=VerticalAlignment.Center }, new TextBlock { Text=text, FontSize=11, Foreground=Muted } } };
    private static Border Badge(string text, SolidColorBrush foreground, SolidColorBrush background) => new() { Background=background, CornerRadius=new(4), Padding=new(6,1,6,1), VerticalAlignment=VerticalAlignment.Center, Child=new TextBlock { Text=text, FontSize=11, Foreground=foreground } };
    private static Border StatusBadge(string status) => status == "confirmed" ? Badge("已确认", Ink(104,200,137), Ink(27,52,38)) : status == "trashed" ? Badge("回收站", Muted, Ink(50,50,55)) : Badge("草稿", Ink(238,178,90), Ink(58,44,28));
    private static string UpdatedText(JsonElement style) => long.TryParse(S(style,"updated_at"), out long unix) && unix>0 ? $"更新于 {System.DateTimeOffset.FromUnixTimeSeconds(unix).ToLocalTime():MM-dd HH:mm}" : "";
    // Second copies of the page's button factories; Action (PrintCenterPage.xaml.cs) and Toolbar are the ones that are built.
#if false
    private static Button AppBarButton(string text) => new() { Content=text, MinHeight=32, Padding=new(12,4,12,4), FontSize=13 };
    private static Button PrimaryButton(string text) => new() { Content=text, MinHeight=32, Padding=new(14,4,14,4), FontSize=13, CornerRadius=new(6), BorderThickness=new(1) };
#endif
    private static Border Pill(string text, SolidColorBrush fg, SolidColorBrush bg) => new() { Background=bg, CornerRadius=new(4), Padding=new(6,1,6,1), VerticalAlignment=VerticalAlignment.Center, Child=new TextBlock { Text=text, FontSize=11, Foreground=fg } };
    private static void Size(int width, int height) { (App.Window.AppWindow.Presenter as OverlappedPresenter)?.Restore(); App.Window.AppWindow.Resize(new SizeInt32(width, height)); }
    // Second copies: Hint (.RecheckHints.cs) and RefreshRecentAsync check the pending job inline; Action builds the page's buttons.
#if false
    private bool Selected(JsonElement j) => S(j,"id") == _pendingJob && S(j,"status") is "succeeded" or "failed";
    private bool Tracked(JsonElement j) => S(j,"id") == _pendingJob;
    private static Button Button(string text, Func<Task> action, bool accent=false)
    {
        var b = new Button { Content=text, MinHeight=30, Padding=new(10,2,10,2), FontSize=12 };
        if (accent) { b.Foreground=Accent; b.BorderBrush=Accent; }
        b.Click += async (_, _) => await action(); return b;
    }
#endif
    private sealed record BlankColorOption(string Color, string ServerColor, JsonElement Variant);
    private sealed partial record FaceDraft(JsonElement Design, double Width, double Offset, double Center, string Process);
    internal static IEnumerable<DependencyObject> Descendants(DependencyObject parent)
    {
        for (int i=0; i<VisualTreeHelper.GetChildrenCount(parent); i++) { var child=VisualTreeHelper.GetChild(parent,i); yield return child; foreach (var x in Descendants(child)) yield return x; }
    }
    private async Task ProbeVisualWorkbenchAsync(string output)
    {
        var checks = new List<object>();
        Task Shot(string name) => new VisualProbe { page = this, output = output, checks = checks }.CaptureAsync(name);
        try
        {
            // Starts from a fixed state: first blank, first design, no colours or faces, front
            // side.
            _blank=_blanks.First(); _design=_designs.First(); _colors.Clear(); _faces.Clear(); _screen="develop"; _side="front";
            SaveFace(); App.Window.AppWindow.Resize(new SizeInt32(1366,768)); await Task.Delay(300); Render(); await Task.Delay(1200);
            Descendants(_layout).OfType<NumberBox>().First(x=>x.Header?.ToString()=="印花宽度 · cm").Value=12.0;
            if (Math.Abs(_width-12)>.001 || Math.Abs(_activePlacement.WidthCm-12)>.001) throw new Exception("NumberBox/canvas linkage failed");
            checks.Add(new { name="parameter-canvas-link", ok=true });
            var before=(_width,_offset,_center);
            // Switching the previewed colour must leave width/offset/centre untouched. Placement
            // is shared across colours.
            _previewColor=ColorOptions(P(_blank)).Last().Color; Render(); await Task.Delay(1000);
            if (before!=(_width,_offset,_center)) throw new Exception("Previewing another color changed placement");
            checks.Add(new { name="preview-preserves-placement", ok=true });
            // Clearing every colour must survive a render without a colour being selected again.
            _colors.Clear(); Render();
            if (_colors.Count!=0) throw new Exception("Last deselected color was reselected");
            checks.Add(new { name="empty-selection-preserved", ok=true });
            _colors.Add(_previewColor); Render();
            await Shot("develop-1366");
            await EditBlank(_blank);
            App.Window.AppWindow.Resize(new SizeInt32(1920,1080)); await Task.Delay(300); _screen="develop"; Render(); await Shot("develop-1920");
            App.Window.AppWindow.Resize(new SizeInt32(860,800)); await Task.Delay(300); Render(); await Shot("develop-860");
            await EditBlank(_blank);
            var path=IOPath.Combine(output,"visual-qa.json");
            var report=JsonSerializer.Serialize(checks,new JsonSerializerOptions{WriteIndented=true});
            await File.WriteAllTextAsync(path,report);
            await File.WriteAllTextAsync(IOPath.Combine(output,"ready.txt"),"done");
        }
        catch(Exception x) { await File.WriteAllTextAsync(IOPath.Combine(output,"visual-qa-error.txt"),x.ToString()); }
    }
    private void ScheduleWorkbenchResize(double oldWidth,double newWidth)
    {
        // Three width bands with edges at 1000 and 1250. A rebuild is only scheduled when a resize
        // crosses from one band to another.
        static int Range(double width) => width<1000 ? 0 : width<1250 ? 1 : 2;
        // oldWidth<=0 is the first layout pass, which needs no re-render of its own.
        if (_screen!="develop" || oldWidth<=0 || Range(oldWidth)==Range(newWidth)) return;
        // Restarting with a fresh 100 ms timer debounces a burst of resize events into a single
        // SaveFace/Render.
        _responsiveTimer?.Stop();
        _responsiveTimer=new DispatcherTimer { Interval=TimeSpan.FromMilliseconds(100) };
        _responsiveTimer.Tick += (_,_)=>
        {
            _responsiveTimer.Stop();
            // The page can leave the develop screen or be torn down during the delay, so both are
            // checked again before rendering.
            if (_screen=="develop" && !_life.IsCancellationRequested) { SaveFace(); Render(); }
        };
        _responsiveTimer.Start();
    }
    private DevelopmentSnapshot SnapshotDevelopment()=>new(
        _design,_side,_process,_width,_offset,_center,
        _styleName,_styleCode,_previewColor,[.._colors],new(_faces));
    /// <summary>
    /// Call this before a change is applied, so the snapshot holds the state to return to. SaveFace
    /// runs first so the current side's unsaved fields are inside it.
    /// </summary>
    private void RememberEdit()
    {
        SaveFace();
        _editUndo.Add(SnapshotDevelopment());
        // Undo history is capped at 100 steps; the oldest is dropped first.
        if (_editUndo.Count>100) _editUndo.RemoveAt(0);
        // Any new edit invalidates the redo branch.
        _editRedo.Clear();
    }
    private void ChangedDevelopment()
    {
        _editVersion++;
        // Clearing _style marks the development as edited. The version bump separates it from the
        // clean version.
        _style=default;
    }
    /// <summary>
    /// One routine serves both directions: the current state goes onto the opposite stack, and the
    /// top of the source stack is restored. With an empty source stack nothing changes.
    /// </summary>
    private Task UndoDevelopment(bool redo=false)
    {
        var from=redo ? _editRedo : _editUndo;
        var to=redo ? _editUndo : _editRedo;
        if (from.Count==0) return Task.CompletedTask;
        SaveFace(); to.Add(SnapshotDevelopment());
        var value=from[^1]; from.RemoveAt(from.Count-1);
        _design=value.Design; _side=value.Side; _process=value.Process;
        _width=value.Width; _offset=value.Offset; _center=value.Center;
        _styleName=value.Name; _styleCode=value.Code; _previewColor=value.Preview;
        // Colours and faces are copied into the existing collections instead of reusing the
        // snapshot's, so later edits can't alter a stored snapshot.
        _colors.Clear(); foreach (var color in value.Colors) _colors.Add(color);
        _faces.Clear();
        foreach (var face in value.Faces) _faces[face.Key]=face.Value;
        // A restored snapshot holds valid numbers, so any earlier bad-input flag no longer
        // applies.
        _invalidLayoutInput=false;
        ChangedDevelopment(); Render();
        return Task.CompletedTask;
    }
    private string[] DevelopmentIssues()
    {
        // Saves the current side first so the checks see the face being edited.
        SaveFace();
        var issues=new List<string>();
        if (_colors.Count==0) issues.Add("至少选择一个款式颜色");
        if (_faces.Count==0) issues.Add("请为正面或背面选择印花素材");
        if (_invalidLayoutInput) issues.Add("请填写有效的印花尺寸与位置数值");
        issues.AddRange(PrintLayoutRules.CheckL(P(_blank),_colors,_faces.Keys)
            .Select(x=>$"{x.Color} · {(x.Side=="front"?"正面":"背面")}：{x.Reason}"));
        return [.. issues];
    }
    private void ResetDevelopmentHistory()
    {
        var blankId=S(_blank,"id");
        // History is kept per blank. Re-entering the same blank keeps undo/redo; switching blanks
        // wipes it and marks the state clean.
        if (blankId==_historyBlank) return;
        _historyBlank=blankId;
        _editUndo.Clear(); _editRedo.Clear(); _editVersion=_cleanVersion=0;
    }
    private async Task ValidatePlacementForAllColors()
    {
        foreach (var (side,face) in _faces)
        {
            var bytes=await _client.FileAsync(S(P(face.Design),"file_id"),_life.Token); Check();
            using var bitmap=SKBitmap.Decode(bytes) ?? throw new InvalidOperationException("印花原稿无法解码。");
            int left=bitmap.Width,top=bitmap.Height,right=0,bottom=0;
            // Trims to the opaque pixels only: left/top start at the far edges and right/bottom at
            // 0, so any pixel with Alpha>0 pulls them in. right and bottom are exclusive (x+1,
            // y+1). A 200×100 image with opaque pixels only in columns 50..149 and rows 10..59
            // gives a 100×50 box.
            for (int y=0;y<bitmap.Height;y++) for (int x=0;x<bitmap.Width;x++) if (bitmap.GetPixel(x,y).Alpha>0) { left=Math.Min(left,x); top=Math.Min(top,y); right=Math.Max(right,x+1); bottom=Math.Max(bottom,y+1); }
            // If no pixel is opaque the box never moves off its start values, so right<=left; that
            // case is rejected before it can reach a divide by zero in the ratio below.
            if (right<=left || bottom<=top) throw new InvalidOperationException("印花原稿完全透明，请换一张印花。");
            // Height over width of the opaque box, e.g. 50/100 = 0.5. The placement check uses
            // this shape rather than the full image size, so transparent margins don't count
            // against the printable area.
            double ratio=(double)(bottom-top)/(right-left);
            foreach (var color in _colors)
            {
                // Each colour variant has its own zone scale, centre, neck line and printable box.
                // The same centimetre placement is therefore checked once per selected colour.
                var zone=VariantForColor(P(_blank),color).TryField(side);
                var box=A(zone,"printable_box");
                var result=PrintLayoutRules.FitAxes(face.Width,face.Offset,face.Center,ratio,
                    zone.GetProperty("px_per_cm_x").GetDouble(),zone.GetProperty("px_per_cm_y").GetDouble(),
                    zone.GetProperty("center_x").GetDouble(),zone.GetProperty("neck_y").GetDouble(),
                    new PrintPlacement.Bounds(box[0].GetDouble(),box[1].GetDouble(),box[2].GetDouble(),box[3].GetDouble()));
                // FitAxes returns the placement clamped into this colour's printable box. Any axis
                // moving by more than .02 means the saved width, offset or centre doesn't fit for
                // this colour and side. The error is thrown and nothing is adjusted, so one colour
                // never silently changes the shared design.
                if (Math.Abs(result.Width-face.Width)>.02 || Math.Abs(result.Offset-face.Offset)>.02 || Math.Abs(result.Center-face.Center)>.02)
                    throw new InvalidOperationException($"{color} · {(side=="front"?"正面":"背面")}：印花超出可印区，请调整大小/位置或取消该颜色。预览颜色不会自动更改设计。");
            }
        }
    }
    /// <summary>
    /// The snapshot is taken before the face is removed, so undo brings the cleared print back.
    /// </summary>
    private async Task ClearThisFace() { RememberEdit(); _faces.Remove(_side); _design=default; ChangedDevelopment(); Render(); await Task.CompletedTask; }

    private async Task CalibrateCurrentBlank()
    {
        SaveFace();
        var revision=S(_blank,"revision");
        await EditBlank(_blank);
        // The development is marked changed only when calibration actually produced a new blank
        // revision.
        if (revision!=S(_blank,"revision")) { ChangedDevelopment(); Render(); }
    }
}
