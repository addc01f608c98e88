using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The rules a print layout must meet: every colour and face it is developed on must have an
/// approved L-size calibration, and the print (width, offset below the neck line and offset from
/// the centre line, all in cm) must lie inside that face's printable box.
/// </summary>
public static class PrintLayoutRules
{
    public readonly record struct Issue(string Color, string Side, string Reason);

    /// <summary>A placement in cm: print width, distance below the neck line, and offset of its middle from the centre line.</summary>
    public readonly record struct Fit(double Width, double Offset, double Center);

    /// <summary>What keeps each colour/face of the blank's payload from taking a print.</summary>
    public static IReadOnlyList<Issue> CheckL(JsonElement blank, IEnumerable<string> colors, IEnumerable<string> sides)
    {
        var variants = blank.ValueKind == JsonValueKind.Object && blank.TryGetProperty("variants", out var list) && list.ValueKind == JsonValueKind.Array
            ? list.EnumerateArray().ToArray() : [];
        var issues = new List<Issue>();
        foreach (var color in colors)
        {
            var variant = variants.FirstOrDefault(item => string.Equals(Text(item, "color"), color, StringComparison.OrdinalIgnoreCase));
            foreach (var side in sides)
            {
                var zone = variant.ValueKind == JsonValueKind.Object && variant.TryGetProperty(side, out var face) ? face : default;
                var reason = variant.ValueKind != JsonValueKind.Object ? "胚衫没有这个颜色"
                    : Text(zone, "file_id").Length == 0 ? "缺少底图"
                    : !(zone.TryGetProperty("approved", out var approved) && approved.ValueKind == JsonValueKind.True) || Number(zone, "calibration_version") != 3
                        ? "尚未完成 L 码标定确认"
                    : Number(zone, "px_per_cm_x") <= 0 || Number(zone, "px_per_cm_y") <= 0 ? "标定缺少尺度"
                    : !ValidBox(zone) ? "可印区无效"
                    : null;
                if (reason is not null) issues.Add(new Issue(color, side, reason));
            }
        }
        return issues;
    }

    /// <summary>
    /// The placement moved and shrunk as little as needed to lie inside <paramref name="bounds"/>
    /// (pixels), rounded to 0.01 cm. The print is <paramref name="ratio"/> times as high as wide.
    /// </summary>
    public static Fit FitAxes(double width, double offset, double center, double ratio, double pixelsPerCmX, double pixelsPerCmY,
        double centerX, double neckY, PrintPlacement.Bounds bounds)
    {
        var widest = Math.Min((bounds.Right - bounds.Left) / pixelsPerCmX, ratio > 0 ? (bounds.Bottom - bounds.Top) / (ratio * pixelsPerCmX) : double.MaxValue);
        width = Math.Max(0, Math.Min(width, widest));
        double w = width * pixelsPerCmX, h = width * ratio * pixelsPerCmX;
        var left = Math.Max(bounds.Left, Math.Min(centerX + center * pixelsPerCmX - w / 2, bounds.Right - w));
        var top = Math.Max(bounds.Top, Math.Min(neckY + offset * pixelsPerCmY, bounds.Bottom - h));
        return new Fit(Math.Round(width, 2), Math.Round((top - neckY) / pixelsPerCmY, 2), Math.Round((left + w / 2 - centerX) / pixelsPerCmX, 2));
    }

    private static string Text(JsonElement element, string key) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out var value) ? value.ToString() : "";

    private static double Number(JsonElement element, string key) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out var value) && value.ValueKind == JsonValueKind.Number ? value.GetDouble() : 0;

    private static bool ValidBox(JsonElement zone) =>
        zone.TryGetProperty("printable_box", out var box) && box.ValueKind == JsonValueKind.Array && box.GetArrayLength() == 4
        && box.EnumerateArray().All(item => item.ValueKind == JsonValueKind.Number)
        && box[2].GetDouble() > box[0].GetDouble() && box[3].GetDouble() > box[1].GetDouble();
}
