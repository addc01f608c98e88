namespace AIVideoStudio.Core.Services;

/// <summary>Cuts one item out of a material atlas by its box.</summary>
public static class GarmentMaterialCrop
{
    /// <summary>
    /// The pixel bounds of a box [x1, y1, x2, y2]; values up to 1 are fractions of the image, larger
    /// ones pixels. The box is ordered, clamped to the image and at least one pixel each way.
    /// </summary>
    public static (int Left, int Top, int Right, int Bottom) Bounds(int width, int height, double[] box)
    {
        if (box.Length != 4 || box.Any(v => double.IsNaN(v) || v < 0))
            throw new InvalidOperationException("白底图坐标无效，请重试识别。");
        var fractions = box.All(v => v <= 1);
        int X(double v) => Math.Clamp((int)Math.Round(fractions ? v * width : v), 0, width);
        int Y(double v) => Math.Clamp((int)Math.Round(fractions ? v * height : v), 0, height);
        int left = Math.Min(X(box[0]), X(box[2])), right = Math.Max(X(box[0]), X(box[2]));
        int top = Math.Min(Y(box[1]), Y(box[3])), bottom = Math.Max(Y(box[1]), Y(box[3]));
        if (right == left) { if (right < width) right++; else left--; }
        if (bottom == top) { if (bottom < height) bottom++; else top--; }
        return (left, top, right, bottom);
    }
}
