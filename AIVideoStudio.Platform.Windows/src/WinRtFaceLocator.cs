/*
 * Finds face bounding boxes in an image file with the Windows face detector and returns them in
 * the source image's pixel coordinates. Locate turns any failure or missing file into an empty
 * list, while LocateRequired throws for a missing file and blocks on the async pipeline. Each
 * image is decoded by the system decoder and shrunk so its longest edge is at most 1024, with
 * ImagePreviewFactory used when that throws, and the boxes are scaled back up. If no face is found
 * in a tall portrait image, its top 65% and 85% are cropped to temp JPEGs and searched again. One
 * detector is shared by the whole process and used by one detection at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using SkiaSharp;
using Windows.Graphics.Imaging;
using Windows.Media.FaceAnalysis;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Platform.Windows;

public sealed class WinRtFaceLocator : IFaceBoxLocatorStrict
{
    /// <summary>
    /// Longest edge handed to the detector; larger images are shrunk to it, smaller ones are never
    /// enlarged because the scale is capped at 1.
    /// </summary>
    private const int MaxDetectEdge = 1024;
    /// <summary>
    /// CreateGate guards lazy creation of the shared detector; DetectGate makes calls on that
    /// single instance run one at a time.
    /// </summary>
    private static readonly SemaphoreSlim CreateGate = new(1, 1);
    private static readonly SemaphoreSlim DetectGate = new(1, 1);
    /// <summary>
    /// Reset to null after a failed detection so the next call builds a fresh detector.
    /// </summary>
    private static FaceDetector? _detector;

    public IReadOnlyList<FaceBox> Locate(string imagePath)
    {
        try
        {
            return string.IsNullOrWhiteSpace(imagePath) || !File.Exists(imagePath)
                ? Array.Empty<FaceBox>()
                : LocateRequired(imagePath);
        }
        catch (Exception)
        {
            return Array.Empty<FaceBox>();
        }
    }

    public IReadOnlyList<FaceBox> LocateRequired(string imagePath)
    {
        if (string.IsNullOrWhiteSpace(imagePath) || !File.Exists(imagePath))
        {
            throw new FileNotFoundException("服装参考图不存在。", imagePath);
        }
        // The pipeline runs on a thread-pool task, so its awaits do not need the caller's context
        // while the caller blocks on GetResult.
        return Task.Run(() => LocateAsync(imagePath)).GetAwaiter().GetResult();
    }

    private static async Task<IReadOnlyList<FaceBox>> LocateAsync(string imagePath)
    {
        var (faces, fullWidth, fullHeight) = await DetectAsync(imagePath).ConfigureAwait(false);
        if (faces.Count > 0) return faces;
        // The crop retry only applies to tall images, e.g. 800x1200 qualifies (1200 > 960 and at
        // least 600) while 1000x1100 does not.
        if (fullHeight <= fullWidth * 1.2 || fullHeight < 600) return faces;

        var boxes = new List<FaceBox>();
        // Crops keep the full width and start at row 0, so boxes found in them are already in the
        // original image's coordinates.
        foreach (var fraction in new[] { 0.65, 0.85 })
        {
            string? cropped = null;
            try
            {
                cropped = CropTop(imagePath, fraction);
                if (cropped is null) continue;
                var (topFaces, _, _) = await DetectAsync(cropped).ConfigureAwait(false);
                foreach (var box in topFaces)
                {
                    // A box overlapping an already kept one with IoU above 0.4 counts as the same
                    // face seen in the other crop; the earlier box is kept.
                    if (!boxes.Any(existing => IntersectionOverUnion(existing, box) > 0.4))
                        boxes.Add(box);
                }
            }
            catch
            {
                // Crop fallback is best effort.
            }
            finally
            {
                // The temp JPEG is removed whether or not detection succeeded, and errors while
                // deleting are ignored.
                try { if (cropped is not null) File.Delete(cropped); } catch { }
            }
        }
        return boxes;
    }

    private static string? CropTop(string imagePath, double fraction)
    {
        using var source = SKBitmap.Decode(imagePath);
        if (source is null || source.Width <= 0 || source.Height <= 0) return null;
        // E.g. a 2000-pixel-high image at 0.65 keeps 1300 rows; the clamp keeps the count between
        // 1 and the full height.
        var height = Math.Clamp((int)Math.Round(source.Height * fraction), 1, source.Height);
        using var cropped = new SKBitmap(source.Width, height, false);
        using (var canvas = new SKCanvas(cropped))
        {
            // Identical source and destination rectangles copy the top rows unscaled.
            canvas.DrawBitmap(source,
                new SKRect(0, 0, source.Width, height),
                new SKRect(0, 0, source.Width, height));
        }
        var path = Path.Combine(Path.GetTempPath(), "avideo-face-crop-" + Guid.NewGuid().ToString("N") + ".jpg");
        using var image = SKImage.FromBitmap(cropped);
        using var data = image.Encode(SKEncodedImageFormat.Jpeg, 95);
        using (var stream = File.Create(path))
            data.SaveTo(stream);
        return path;
    }

    private static async Task<FaceDetector> SharedDetectorAsync()
    {
        var existing = Volatile.Read(ref _detector);
        if (existing is not null) return existing;
        await CreateGate.WaitAsync().ConfigureAwait(false);
        try
        {
            return _detector ??= await FaceDetector.CreateAsync();
        }
        finally
        {
            CreateGate.Release();
        }
    }

    private static async Task<(IReadOnlyList<FaceBox> Boxes, int FullWidth, int FullHeight)> DetectAsync(string imagePath)
    {
        try
        {
            return await DetectWithSystemDecoderAsync(imagePath).ConfigureAwait(false);
        }
        catch (Exception)
        {
            return await DetectWithBundledDecoderAsync(imagePath).ConfigureAwait(false);
        }
    }

    private static async Task<(IReadOnlyList<FaceBox> Boxes, int FullWidth, int FullHeight)> DetectWithSystemDecoderAsync(string imagePath)
    {
        using var stream = File.OpenRead(Path.GetFullPath(imagePath));
        using var raw = stream.AsRandomAccessStream();
        var decoder = await BitmapDecoder.CreateAsync(raw);
        var width = (int)decoder.PixelWidth;
        var height = (int)decoder.PixelHeight;
        // E.g. 3000x2000 gives scale 1024/3000 ≈ 0.341 and a 1024x683 bitmap; box edges are then
        // multiplied by about 2.93.
        var scale = Math.Min(1, (double)MaxDetectEdge / Math.Max(width, height));
        var scaledWidth = Math.Max(1, (int)Math.Round(width * scale));
        var scaledHeight = Math.Max(1, (int)Math.Round(height * scale));
        var transform = new BitmapTransform { ScaledWidth = (uint)scaledWidth, ScaledHeight = (uint)scaledHeight };
        using var bitmap = await decoder.GetSoftwareBitmapAsync(
            BitmapPixelFormat.Bgra8, BitmapAlphaMode.Ignore, transform,
            ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage);
        using var gray = SoftwareBitmap.Convert(bitmap, BitmapPixelFormat.Gray8);
        // The full dimensions are still returned so LocateAsync can make its portrait check.
        if (gray is null)
            return (Array.Empty<FaceBox>(), width, height);
        var faces = await DetectFacesAsync(gray).ConfigureAwait(false);
        var inverseScale = scale > 0 ? 1.0 / scale : 1.0;
        var boxes = new List<FaceBox>(faces.Count);
        foreach (var face in faces)
        {
            var box = face.FaceBox;
            // FaceBox is built from the left, top, right and bottom edges, not from a width and
            // height.
            boxes.Add(new FaceBox(
                (int)Math.Round(box.X * inverseScale),
                (int)Math.Round(box.Y * inverseScale),
                (int)Math.Round((box.X + box.Width) * inverseScale),
                (int)Math.Round((box.Y + box.Height) * inverseScale)));
        }
        return (boxes, width, height);
    }

    private static async Task<(IReadOnlyList<FaceBox> Boxes, int FullWidth, int FullHeight)> DetectWithBundledDecoderAsync(string imagePath)
    {
        var preview = ImagePreviewFactory.Load(imagePath, MaxDetectEdge);
        if (!preview.Succeeded || preview.Bgra8888 is null)
            throw new InvalidOperationException("人脸检测解码失败：" + (preview.Message ?? "未知格式"));
        using var bitmap = SoftwareBitmap.CreateCopyFromBuffer(
            preview.Bgra8888.AsBuffer(), BitmapPixelFormat.Bgra8, preview.Width, preview.Height, BitmapAlphaMode.Ignore);
        using var gray = SoftwareBitmap.Convert(bitmap, BitmapPixelFormat.Gray8);
        if (gray is null)
            return (Array.Empty<FaceBox>(), preview.SourceWidth, preview.SourceHeight);
        var faces = await DetectFacesAsync(gray).ConfigureAwait(false);
        // Separate X and Y factors are used because the preview's width and height are not derived
        // through one shared scale here.
        var inverseScale = preview.Width > 0 ? (double)preview.SourceWidth / preview.Width : 1.0;
        var scaleY = preview.Height > 0 ? (double)preview.SourceHeight / preview.Height : 1.0;
        var boxes = new List<FaceBox>(faces.Count);
        foreach (var face in faces)
        {
            var box = face.FaceBox;
            boxes.Add(new FaceBox(
                (int)Math.Round(box.X * inverseScale),
                (int)Math.Round(box.Y * scaleY),
                (int)Math.Round((box.X + box.Width) * inverseScale),
                (int)Math.Round((box.Y + box.Height) * scaleY)));
        }
        return (boxes, preview.SourceWidth, preview.SourceHeight);
    }

    private static async Task<IList<DetectedFace>> DetectFacesAsync(SoftwareBitmap bitmap)
    {
        var detector = await SharedDetectorAsync().ConfigureAwait(false);
        await DetectGate.WaitAsync().ConfigureAwait(false);
        try
        {
            var result = await detector.DetectFacesAsync(bitmap);
            GC.KeepAlive(detector);
            return result;
        }
        catch
        {
            // The field is cleared only if it still holds this instance, so a detector created
            // meanwhile by another call survives; rethrowing lets DetectAsync try the bundled
            // decoder.
            if (ReferenceEquals(Volatile.Read(ref _detector), detector))
                _detector = null;
            throw;
        }
        finally
        {
            DetectGate.Release();
        }
    }

    /// <summary>
    /// Intersection area divided by union area; two 10 by 10 boxes offset by 5 horizontally give 50
    /// / 150 ≈ 0.33, so LocateAsync keeps both. Zero-area unions return 0.
    /// </summary>
    private static double IntersectionOverUnion(FaceBox a, FaceBox b)
    {
        var left = Math.Max(a.Left, b.Left);
        var top = Math.Max(a.Top, b.Top);
        var right = Math.Min(a.Right, b.Right);
        var bottom = Math.Min(a.Bottom, b.Bottom);
        var intersection = Math.Max(0, right - left) * Math.Max(0, bottom - top);
        var union = a.Width * a.Height + b.Width * b.Height - intersection;
        return union <= 0 ? 0 : (double)intersection / union;
    }
}
