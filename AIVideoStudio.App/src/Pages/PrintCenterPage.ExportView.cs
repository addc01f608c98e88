/*
 * Builds the print center's final step, which shows a style's colors and preview images and saves
 * it to the product catalog. It also holds the helpers that save the draft style, bring in a
 * design, and load the blank and artwork into the placement editor. Steps that await server or
 * file work take snapshots first (edit version, blank id and revision, preview epoch and color).
 * They compare these again afterwards, so results that arrive late do not overwrite newer state.
 * The color helpers map display color names to the server color names through the blank's
 * variants.
 */
using System.Text.Json;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Windows.UI;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage : Page
{
    private void ExportView()
    {
        // Without a loaded style object there is nothing to export, so the page switches back to
        // the styles screen and re-renders instead.
        if (_style.ValueKind != JsonValueKind.Object)
        {
            _screen = "styles";
            Render();
            return;
        }
        var s = P(_style);
        var name = Field("商品名称", S(s, "name"));
        var groups = new ComboBox { Header = "商品分组", HorizontalAlignment = HorizontalAlignment.Stretch };
        groups.Items.Add(new ComboBoxItem { Content = "默认分组", Tag = "" });
        groups.SelectedIndex = 0;
        // Not awaited: the server's groups are appended after the default item once they arrive,
        // and the default item's empty Tag stays selected until the user picks another.
        _ = LoadGroups(groups);
        var code = Field("成品款号", S(s, "code")); code.IsReadOnly = true;
        var createGroup = Action("＋ 新建分组", () => CreateGroupAsync(groups));
        // The category comes from the blank snapshot's target_scope; any value other than LOWER,
        // FULL_BODY or SET, including a missing one, falls to the last label.
        var summary = Stack(
            Label("商品信息", 19),
            name,
            code,
            Row((groups, 1), (createGroup, -1)),
            Property("商品类别", S(s.TryField("blank_snapshot"), "target_scope") switch { "LOWER" => "下装", "FULL_BODY" => "连身服装", "SET" => "套装", _ => "上装" }),
            Label("颜色与商品资料", 16),
            Row((Quiet("颜色", 12), .6), (Quiet("正面图"), 1.0), (Quiet("背面图"), 1.0), (Quiet("状态"), .6)));
        // One row per preview color; the first front and first back preview of that color are
        // shown, and a missing back preview is replaced by placeholder text.
        foreach (var group in A(s, "previews").GroupBy(v => S(v, "color")))
        {
            var front = group.FirstOrDefault(v => S(v, "side") == "front");
            var back = group.FirstOrDefault(v => S(v, "side") == "back");
            summary.Children.Add(SurfaceCard(Row((Label(group.Key), .6), (Photo(S(front, "file_id"), 58), 1.0), (back.ValueKind == JsonValueKind.Object ? Photo(S(back, "file_id"), 58) : (FrameworkElement)Quiet("未提供"), 1.0), (Quiet("✓ 已就绪"), .6)), 8));
        }
        summary.Children.Add(SurfaceCard(Stack(Label("随款保留", 16), Quiet("✓ 胚衫资料与底图版本    ✓ 印花原稿与透明稿"), Quiet("✓ 每面印花位置、尺寸及工艺    ✓ 颜色和尺码资料")), 14));
        summary.Children.Add(Quiet("存入后，使用现有商品中心继续拍照、出视频。"));
        var result = Label("");
        summary.Children.Add(result);
        _body.Children.Add(Columns((StyleSummary(), 1), (Scroll(summary), 1.5)));
        // Saving is enabled only when development is allowed and the style's status is
        // "confirmed"; the secondary button goes back to the develop view.
        Footer("确认存入商品中心 →", () => SaveToCatalogAsync(groups, name, result), _canDevelop && S(_style, "status") == "confirmed", "上一步", ShowDevelop);
        FooterSummary($"{A(s, "colors").Length} 个颜色 · {A(s, "previews").Length} 张商品图");
    }

    /// <summary>
    /// A cancelled load is silently ignored; any other failure shows a warning notice, while the
    /// picker keeps its default item and any items already added.
    /// </summary>
    private async Task LoadGroups(ComboBox picker)
    {
        try
        {
            var groups = new CloudGarmentClient(Services.HttpClient, Endpoint, Token);
            var items = await groups.ListAsync("garment-groups", _life.Token);
            Check();
            foreach (var group in items)
                picker.Items.Add(new ComboBoxItem { Content = S(group, "name"), Tag = S(group, "group_id") });
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            _notice.Message = "商品分组加载失败：" + ex.Message;
            _notice.Severity = InfoBarSeverity.Warning;
            _notice.IsOpen = true;
        }
    }

    private async Task SaveCurrentStyle()
    {
        // Open development issues stop the save before any network work and are listed one per
        // line in the exception message.
        var issues = DevelopmentIssues();
        if (issues.Length > 0) throw new InvalidOperationException("请先完成以下检查：\n" + string.Join("\n", issues));
        // Snapshot of the edit generation and the blank identity, taken before the awaited
        // validation so later changes can be detected.
        var savedVersion = _editVersion;
        var blankRevision = S(_blank, "revision");
        var blankId = S(_blank, "id");
        await ValidatePlacementForAllColors();
        // Accept the validation only if neither the edit generation nor the live
        // blank identity/revision changed; otherwise keep the dirty state for a retry.
        if (savedVersion != _editVersion || blankRevision != S(_blank, "revision") || blankId != S(_blank, "id"))
            throw new InvalidOperationException("校验期间编辑内容已变化，请重新保存。");
        // Only an unconfirmed draft, or one with unsaved edits, is written.
        if (_style.ValueKind == JsonValueKind.Object && _editVersion == _cleanVersion
            && _savedBlankRevision == blankRevision && _savedBlankId == blankId) return;
        // SaveFace is called before _faces is read to build the per-face payload.
        SaveFace();
        var ownFaces = _faces.ToDictionary(f => f.Key, f => new
        {
            design_id = S(f.Value.Design, "id"), width_cm = f.Value.Width,
            offset_cm = f.Value.Offset, center_x_cm = f.Value.Center, process = f.Value.Process,
        });
        // blank_revision is sent as an integer, so a non-numeric revision string makes int.Parse
        // throw before the request is made.
        _style = await Api("styles/l-size", new
        {
            name = _styleName, code = _styleCode, blank_id = S(_blank, "id"),
            blank_revision = int.Parse(blankRevision), selected_colors = ServerColorsFor(_blank, _colors),
            faces = ownFaces,
        });
        // The values recorded as clean are the pre-validation snapshot; the check above has
        // already shown that they equal the current ones.
        _cleanVersion = savedVersion; _savedBlankRevision = blankRevision; _savedBlankId = blankId;
        await Reload();
    }

    private async Task UploadDesign()
    {
        var file = await FilePickerHelpers.PickImageAsync(App.MainWindowHandle);
        // A cancelled picker returns null, and nothing is uploaded or changed.
        if (file is null) return;
        var uploaded = await _client.UploadAsync(file, _life.Token);
        Check();
        RememberEdit();
        // A fresh design resets placement to width 24, offset 8 and center 0; RememberEdit runs
        // first, before the previous values are lost.
        _width = 24; _offset = 8; _center = 0;
        _design = await Api("designs", new { name = System.IO.Path.GetFileNameWithoutExtension(file), source_file_id = S(uploaded, "id"), garment_safe_margin = false });
        ChangedDevelopment();
        SaveFace();
        await Reload();
        Render();
    }

    private async Task LoadPlacement(PrintPlacementEditor editor, string side, JsonElement design, long epoch = 0)
    {
        try
        {
            var previewColor = _previewColor;
            var variant = VariantForColor(P(_blank), previewColor);
            var geo = variant.TryField(side);
            var blankId = S(_blank, "id");
            // Checked after every await: if the epoch, preview color or blank changed meanwhile,
            // this load stops without touching the editor.
            bool Current() => PreviewIsCurrent(epoch, previewColor, blankId);
            if (geo.ValueKind != JsonValueKind.Object)
            {
                // The blank has no geometry for this side, so the editor is made non-interactive
                // and left as it was.
                editor.IsHitTestVisible = false;
                return;
            }
            var blank = await ReadBitmap(S(geo, "file_id"));
            if (!Current()) return;
            BitmapImage? artwork = null; double traceScale = 1;
            if (design.ValueKind == JsonValueKind.Object)
            {
                var bytes = await _client.FileAsync(S(P(design), "file_id"), _life.Token);
                Check();
                if (!Current()) return;
                // The pixel scan in PrepareArt runs off the UI thread; if it returns null, the raw
                // bytes are shown with a trace scale of 1.
                var prepared = await Task.Run(() => PrepareArt(bytes));
                if (prepared is {} ready)
                {
                    artwork = await BitmapFromBytesAsync(ready.Png);
                    traceScale = ready.Scale;
                }
                else artwork = await BitmapFromBytesAsync(bytes);
            }
            Check();
            if (!Current()) return;
            // l is true only when CheckL reports no problems for this color and side. Otherwise
            // the editor gets only the blank, a full-image box and unit scales.
            var l = PrintLayoutRules.CheckL(P(_blank), [previewColor], [side]).Count == 0;
            // Geometry is stored in image_width × image_height coordinates and rescaled to the
            // loaded bitmap. For example, image_width 2000 with a 1000 px bitmap gives scaleX 0.5,
            // so center_x 1000 becomes 500.
            var imageWidth = double.TryParse(S(geo, "image_width"), out var w) && w > 0 ? w : blank.PixelWidth;
            var imageHeight = double.TryParse(S(geo, "image_height"), out var h) && h > 0 ? h : blank.PixelHeight;
            var scaleX = blank.PixelWidth / imageWidth;
            var scaleY = blank.PixelHeight / imageHeight;
            var box = l ? ScalePoints(A(geo, "printable_box"), scaleX, scaleY).ToArray() : new[] { 0.0, 0.0, (double)blank.PixelWidth, (double)blank.PixelHeight };
            editor.SetImages(blank, l ? artwork : null, blank.PixelWidth, blank.PixelHeight, traceScale,
                l ? double.Parse(S(geo, "center_x")) * scaleX : blank.PixelWidth / 2,
                l ? double.Parse(S(geo, "neck_y")) * scaleY : 0,
                l ? double.Parse(S(geo, "px_per_cm_x")) * scaleX : 1,
                box,
                l,
                l ? double.Parse(S(geo, "px_per_cm_y")) * scaleY : 1);
            // Only a notice left by an earlier canvas-load failure is closed; other notices stay
            // open.
            if (_notice.Message?.StartsWith("画布加载失败：", StringComparison.Ordinal) == true) _notice.IsOpen = false;
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // Errors from a superseded workbench epoch are dropped; an epoch of 0 always reports.
            if (epoch != 0 && epoch != _workbenchEpoch) return;
            _notice.Message = "画布加载失败：" + ex.Message;
            _notice.IsOpen = true;
        }
    }

    /// <summary>
    /// Clears the light background, finds the bounding box of the remaining visible pixels, and
    /// crops a window with the source aspect ratio around it. Returns the PNG with its height/width
    /// ratio, or null when decoding fails or too little content remains.
    /// </summary>
    private static (byte[] Png, double Scale)? PrepareArt(byte[] bytes)
    {
        using var decoded = SkiaSharp.SKBitmap.Decode(bytes);
        if (decoded is null) return null;
        var width = decoded.Width;
        var height = decoded.Height;
        var pixels = decoded.Pixels;
        // The bounds start inverted so that the first kept pixel sets all four.
        var left = width; var top = height; var right = 0; var bottom = 0;
        for (var y = 0; y < height; y++)
            for (var x = 0; x < width; x++)
            {
                var index = y * width + x;
                var color = pixels[index];
                // Pixels that are already fully transparent are neither cleared nor counted as
                // content.
                if (color.Alpha == 0) continue;
                // A pixel is cleared when its channels differ by at most 26 and the lowest is at
                // least 165. For example, (200,210,220) is cleared and (150,150,150) is kept.
                var hi = Math.Max(color.Red, Math.Max(color.Green, color.Blue));
                var lo = Math.Min(color.Red, Math.Min(color.Green, color.Blue));
                // Remove only an unambiguous light checkerboard/white non-design
                // background, including semi-transparent antialiasing around it.
                if (hi - lo <= 26 && lo >= 165) pixels[index] = new SkiaSharp.SKColor(color.Red, color.Green, color.Blue, 0);
                else
                {
                    left = Math.Min(left, x); right = Math.Max(right, x + 1);
                    top = Math.Min(top, y); bottom = Math.Max(bottom, y + 1);
                }
            }
        // Content narrower or shorter than 4 px counts as no usable design.
        if (right - left < 4 || bottom - top < 4) return null;
        var aspect = (double)height / width;
        var contentWidth = right - left;
        var contentHeight = bottom - top;
        // The window is widened until, at the source aspect, it also covers the content height.
        // For example, a 1000×500 image with 100×200 content gives maxWidth = max(100, 200/0.5) =
        // 400 and maxHeight 200.
        var maxWidth = Math.Min(width, Math.Max(contentWidth, contentHeight / aspect));
        var maxHeight = Math.Min(height, maxWidth * aspect);
        var outputWidth = (int)Math.Round(maxWidth);
        var outputHeight = (int)Math.Round(maxHeight);
        // The window is first centered on the content and kept inside the image.
        var cropLeft = (int)Math.Clamp(Math.Round(left + (contentWidth - maxWidth) / 2), 0, width - outputWidth);
        var cropTop = (int)Math.Clamp(Math.Round(top + (contentHeight - maxHeight) / 2), 0, height - outputHeight);
        // The second clamp moves the window so that it covers the content's right/bottom edge and
        // starts no later than its left/top edge, where the window size allows it.
        cropLeft = Math.Clamp(cropLeft, Math.Max(0, right - outputWidth), Math.Min(left, width - outputWidth));
        cropTop = Math.Clamp(cropTop, Math.Max(0, bottom - outputHeight), Math.Min(top, height - outputHeight));
        left = cropLeft; top = cropTop; right = left + outputWidth; bottom = top + outputHeight;
        // The edited pixel array is assigned back so that the cleared pixels reach the bitmap
        // before the subset is extracted.
        decoded.Pixels = pixels;
        using var cropped = new SkiaSharp.SKBitmap(right - left, bottom - top, false);
        decoded.ExtractSubset(cropped, new SkiaSharp.SKRectI(left, top, right, bottom));
        using var image = SkiaSharp.SKImage.FromBitmap(cropped);
        using var data = image.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100);
        // The trace scale is the crop's height divided by its width, for example 200/400 = 0.5.
        return (data.ToArray(), (double)(bottom - top) / (right - left));
    }

    private async Task<BitmapImage> ReadBitmap(string id)
    {
        // Bitmaps are cached per file id only after a successful load, so two overlapping calls
        // for the same id may both download it.
        if (_placementImages.TryGetValue(id, out var cached)) return cached;
        var bytes = await _client.FileAsync(id, _life.Token);
        Check();
        return _placementImages[id] = await BitmapFromBytesAsync(bytes);
    }

    private async Task ShowAiDevelopment()
    {
        var design = await ShowAiWorkspaceAsync();
        if (UsableDesign(design))
        {
            // Placement is reset only when the returned design differs by id from the current one,
            // so reopening the same design keeps its size and position.
            var changedDesign = S(_design, "id") != S(design, "id");
            RememberEdit();
            if (changedDesign) { _width = 24; _offset = 8; _center = 0; }
            _design = design; ChangedDevelopment(); SaveFace(); _screen = "develop";
        }
        // Reload and Render run whether or not a usable design came back.
        await Reload(); Render();
    }

    private static SolidColorBrush Ink(byte r, byte g, byte b) => new(Color.FromArgb(255, r, g, b));

    /// <summary>
    /// Known Chinese or English color names map to fixed colors and anything else to a neutral
    /// gray. A leading '#' with 6 or 8 hex digits overrides this; 8 digits are read as AARRGGBB, so
    /// "#80ff0000" is half-transparent red.
    /// </summary>
    private static SolidColorBrush ColorSwatch(string name)
    {
        var normalized = name.Trim().ToLowerInvariant();
        var color = normalized switch
        {
            "白色" or "white" or "白" => Color.FromArgb(255, 245, 245, 245),
            "黑色" or "black" or "黑" => Color.FromArgb(255, 24, 24, 27),
            "红色" or "red" or "红" => Color.FromArgb(255, 210, 65, 75),
            "橙色" or "orange" or "橙" => Color.FromArgb(255, 236, 142, 45),
            "黄色" or "yellow" or "黄" => Color.FromArgb(255, 232, 196, 47),
            "绿色" or "green" or "绿" => Color.FromArgb(255, 63, 170, 108),
            "蓝色" or "blue" or "蓝" => Color.FromArgb(255, 67, 126, 218),
            "紫色" or "purple" or "紫" => Color.FromArgb(255, 154, 102, 218),
            "粉色" or "pink" or "粉" => Color.FromArgb(255, 230, 125, 169),
            "灰色" or "gray" or "grey" or "灰" => Color.FromArgb(255, 145, 148, 156),
            _ => Color.FromArgb(255, 110, 112, 122),
        };
        if (normalized.StartsWith('#'))
        {
            try
            {
                var hex = normalized[1..];
                if (hex.Length is 6 or 8)
                {
                    var offset = hex.Length == 8 ? 2 : 0;
                    var a = hex.Length == 8 ? Convert.ToByte(hex[..2], 16) : (byte)255;
                    color = Color.FromArgb(a, Convert.ToByte(hex[offset..(offset + 2)], 16),
                        Convert.ToByte(hex[(offset + 2)..(offset + 4)], 16),
                        Convert.ToByte(hex[(offset + 4)..(offset + 6)], 16));
                }
            }
            catch (FormatException) { }
        }
        return new SolidColorBrush(color);
    }

    private static StackPanel ColorChoice(string name)
    {
        var swatch = new Ellipse
        {
            Width = 14, Height = 14,
            Fill = ColorSwatch(name),
            Stroke = new SolidColorBrush(Color.FromArgb(150, 220, 220, 225)),
            StrokeThickness = 1, VerticalAlignment = VerticalAlignment.Center,
        };
        var text = Label(name, 13);
        text.VerticalAlignment = VerticalAlignment.Center;
        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children = { swatch, text },
        };
    }

    /// <summary>
    /// Expands each variant's server color into display colors through BlankImportWorkflow. A
    /// display color that repeats, ignoring case, keeps the first variant that produced it.
    /// </summary>
    private static BlankColorOption[] ColorOptions(JsonElement payload)
    {
        var options = new List<BlankColorOption>();
        foreach (var variant in A(payload, "variants"))
        {
            var server = S(variant, "color");
            foreach (var color in BlankImportWorkflow.Colors(server))
                if (!options.Any(item => string.Equals(item.Color, color, StringComparison.OrdinalIgnoreCase)))
                    options.Add(new BlankColorOption(color, server, variant));
        }
        return [.. options];
    }

    /// <summary>
    /// Returns a default JsonElement (Undefined) when no variant matches the color.
    /// </summary>
    private static JsonElement VariantForColor(JsonElement payload, string color)
        => ColorOptions(payload).FirstOrDefault(item => string.Equals(item.Color, color, StringComparison.OrdinalIgnoreCase))?.Variant ?? default;

    /// <summary>
    /// Returns an empty string when the color has no matching variant.
    /// </summary>
    private static string ServerColorFor(JsonElement blank, string color)
        => ColorOptions(P(blank)).FirstOrDefault(item =>
            string.Equals(item.Color, color, StringComparison.OrdinalIgnoreCase))?.ServerColor ?? "";

    /// <summary>
    /// Unmatched colors are dropped and duplicate server colors are merged, so several display
    /// colors from one variant are sent once.
    /// </summary>
    private static string[] ServerColorsFor(JsonElement blank, IEnumerable<string> colors)
        => colors.Select(color => ServerColorFor(blank, color))
            .Where(color => color.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

    private static TextBlock Quiet(string text, double size = 12)
    {
        var label = Label(text, size);
        label.Foreground = Muted;
        return label;
    }

    private static Border SurfaceCard(UIElement child, double padding = 16) => new()
    {
        Child = child, Padding = new(padding), Background = Surface,
        CornerRadius = new(8), BorderBrush = Line, BorderThickness = new(1),
    };
}
