using System.Security.Cryptography;
using System.Text;
using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Hides the people of reference photos before they go to a generator, so their faces do not
/// compete with the identity of the shot: faces blurred, faces or heads covered opaquely, background
/// plates cleared of faces, presentation borders trimmed. Faces come from the given locator or
/// <see cref="HeadCrop.Faces"/>, in stored pixels. Each result is a new PNG in the directory; the
/// source path comes back unchanged when there is nothing to hide, no locator, or the image cannot
/// be read (the reason goes to the log).
/// </summary>
public static class StyleReferenceFaceBlur
{
    /// <summary>The prepared target photos, in order, and how many of them were changed.</summary>
    public sealed record TargetReferences(IReadOnlyList<string> Paths, int MaskedCount);

    private static readonly SKColor MaskColor = new(128, 128, 128);

    /// <summary>Blurs every face, with a little of its surroundings.</summary>
    public static string Prepare(string path, string directory, IFaceBoxLocator? faces = null) =>
        Cover(path, directory, "face-blur", null, faces, (face, _, _) => Around(face, 0.15, 0.15, 0.15), blur: true, oval: false);

    /// <summary>
    /// Hides the features of every face: blurred, or <paramref name="opaque"/>ly covered; the whole
    /// head with its hair, or only the face when <paramref name="keepHair"/>, so hair, head shape,
    /// body, composition and background stay.
    /// </summary>
    public static string PrepareHeadSafe(string path, string directory, Action<string>? log = null, bool opaque = false, bool keepHair = false) =>
        HeadSafe(path, directory, log, null, opaque, keepHair);

    /// <summary>
    /// Covers every head opaquely, down to below the chin, or to the chin when
    /// <paramref name="keepShoulders"/>; <paramref name="maskUpper"/> extends the cover to the top
    /// of the photo. Without <paramref name="preserveFrame"/> the cover spans the photo's whole
    /// width at head height, so nothing beside the head (hats, hands, hair) stays either.
    /// </summary>
    public static string PrepareHeadMask(string path, string directory, bool preserveFrame = false, bool keepShoulders = false,
        bool maskUpper = false) =>
        HeadMask(path, directory, null, null, preserveFrame, keepShoulders, maskUpper);

    /// <summary>
    /// The product photos with their source person hidden: the face only when the shot
    /// <paramref name="needsHead"/> (the head's place and hair guide the new person's), else the
    /// whole head.
    /// </summary>
    public static TargetReferences PrepareTargetReferences(IReadOnlyList<string> paths, string directory, IFaceBoxLocator? faces = null,
        bool needsHead = false, Action<string>? log = null)
    {
        var prepared = paths.Select(path => needsHead
            ? HeadSafe(path, directory, log, faces, opaque: true, keepHair: true)
            : HeadMask(path, directory, log, faces, preserveFrame: true, keepShoulders: false, maskUpper: false)).ToArray();
        return new TargetReferences(prepared, prepared.Where((path, index) => path != paths[index]).Count());
    }

    /// <summary>
    /// A background plate fit for use: faces of people in it blurred; null when it cannot be read.
    /// </summary>
    public static string? ValidateBackgroundPlate(string path, string directory, Action<string>? log = null)
    {
        if (!Readable(path, log)) return null;
        var prepared = Prepare(path, directory);
        if (prepared != path) log?.Invoke($"背景板：{Path.GetFileName(path)} 中有人物，已模糊人脸。");
        return prepared;
    }

    /// <summary>The plate <see cref="ValidateBackgroundPlate"/> makes; an unreadable image is an error.</summary>
    public static string PrepareBackgroundPlateVerified(string path, string directory, Action<string>? log = null) =>
        ValidateBackgroundPlate(path, directory, log) ?? throw new InvalidOperationException("背景板图片无法读取：" + Path.GetFileName(path));

    /// <summary>
    /// The lower body: below the lowest face, from a little under halfway down to the feet; the lower
    /// half of a photo without a face. Null when the photo cannot be read.
    /// </summary>
    public static string? PrepareLowerBodyReference(string path, string directory)
    {
        try
        {
            using var bitmap = SKBitmap.Decode(path);
            if (bitmap is null) return null;
            var lowest = Faces(path, null).MaxBy(face => face.Bottom);
            var top = lowest is null ? bitmap.Height / 2 : (int)(lowest.Bottom + (bitmap.Height - lowest.Bottom) * 0.45);
            return top >= bitmap.Height - 1 ? null : Save(bitmap, new SKRectI(0, top, bitmap.Width, bitmap.Height), path, directory, "lower-body");
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Cuts away a border of one even colour around the picture, such as a product card's margin.</summary>
    public static string TrimPresentationBorder(string path, string directory, Action<string>? log = null)
    {
        try
        {
            using var bitmap = SKBitmap.Decode(path) ?? throw new InvalidOperationException("图片无法解码。");
            var border = bitmap.GetPixel(0, 0);
            bool Plain(int x0, int y0, int x1, int y1)
            {
                for (var y = y0; y < y1; y++)
                for (var x = x0; x < x1; x++)
                    if (!Near(bitmap.GetPixel(x, y), border)) return false;
                return true;
            }
            int left = 0, top = 0, right = bitmap.Width, bottom = bitmap.Height;
            while (top < bottom - 1 && Plain(0, top, bitmap.Width, top + 1)) top++;
            while (bottom - 1 > top && Plain(0, bottom - 1, bitmap.Width, bottom)) bottom--;
            while (left < right - 1 && Plain(left, top, left + 1, bottom)) left++;
            while (right - 1 > left && Plain(right - 1, top, right, bottom)) right--;
            // A picture of one colour has no content to keep.
            if (right - left < 2 || bottom - top < 2 || (left, top, right, bottom) == (0, 0, bitmap.Width, bitmap.Height)) return path;
            log?.Invoke($"参考图：{Path.GetFileName(path)} 已去掉展示边框。");
            return Save(bitmap, new SKRectI(left, top, right, bottom), path, directory, "trimmed");
        }
        catch (Exception ex)
        {
            log?.Invoke($"参考图：{Path.GetFileName(path)} 去边框失败，使用原图：{ex.Message}");
            return path;
        }
    }

    private static string HeadSafe(string path, string directory, Action<string>? log, IFaceBoxLocator? faces, bool opaque, bool keepHair) =>
        Cover(path, directory, keepHair ? "face-safe" : "head-safe", log, faces,
            (face, _, _) => keepHair ? Around(face, 0.05, 0, 0.05) : Around(face, 0.5, 0.8, 0.3), blur: !opaque, oval: keepHair);

    private static string HeadMask(string path, string directory, Action<string>? log, IFaceBoxLocator? faces, bool preserveFrame,
        bool keepShoulders, bool maskUpper) =>
        Cover(path, directory, "head-mask", log, faces, (face, width, _) =>
        {
            var head = Around(face, 0.5, 0.8, keepShoulders ? 0.1 : 0.45);
            return new SKRect(preserveFrame ? head.Left : 0, maskUpper ? 0 : head.Top, preserveFrame ? head.Right : width, head.Bottom);
        }, blur: false, oval: false);

    private static SKRect Around(FaceBox face, double side, double above, double below) =>
        new((float)(face.Left - face.Width * side), (float)(face.Top - face.Height * above),
            (float)(face.Right + face.Width * side), (float)(face.Bottom + face.Height * below));

    /// <summary>Blurs or fills the region each face gives, as a rectangle or an oval.</summary>
    private static string Cover(string path, string directory, string kind, Action<string>? log, IFaceBoxLocator? locator,
        Func<FaceBox, int, int, SKRect> region, bool blur, bool oval)
    {
        try
        {
            var faces = Faces(path, locator);
            if (faces.Count == 0) return path;
            using var bitmap = SKBitmap.Decode(path) ?? throw new InvalidOperationException("图片无法解码。");
            using var original = SKImage.FromBitmap(bitmap);
            using (var canvas = new SKCanvas(bitmap))
            {
                foreach (var face in faces)
                {
                    var area = region(face, bitmap.Width, bitmap.Height);
                    using var shape = new SKPath();
                    if (oval) shape.AddOval(area); else shape.AddRect(area);
                    canvas.Save();
                    canvas.ClipPath(shape, antialias: true);
                    if (blur)
                    {
                        var sigma = Math.Max(6f, Math.Max(area.Width, area.Height) / 5);
                        using var paint = new SKPaint { ImageFilter = SKImageFilter.CreateBlur(sigma, sigma, SKShaderTileMode.Clamp) };
                        canvas.DrawImage(original, 0, 0, paint);
                    }
                    else canvas.DrawColor(MaskColor);
                    canvas.Restore();
                }
            }
            return Save(bitmap, new SKRectI(0, 0, bitmap.Width, bitmap.Height), path, directory, kind);
        }
        catch (Exception ex)
        {
            log?.Invoke($"参考图遮挡（{kind}）：{Path.GetFileName(path)} 失败，使用原图：{ex.Message}");
            return path;
        }
    }

    private static IReadOnlyList<FaceBox> Faces(string path, IFaceBoxLocator? locator) =>
        (locator ?? HeadCrop.Faces)?.Locate(path) ?? [];

    private static bool Readable(string path, Action<string>? log)
    {
        using var codec = File.Exists(path) ? SKCodec.Create(path) : null;
        if (codec is null) log?.Invoke($"背景板：{Path.GetFileName(path)} 无法读取，不使用。");
        return codec is not null;
    }

    private static bool Near(SKColor a, SKColor b) =>
        Math.Abs(a.Red - b.Red) <= 12 && Math.Abs(a.Green - b.Green) <= 12 && Math.Abs(a.Blue - b.Blue) <= 12;

    private static string Save(SKBitmap bitmap, SKRectI area, string source, string directory, string kind)
    {
        using var image = SKImage.FromBitmap(bitmap);
        using var part = image.Subset(area) ?? throw new InvalidOperationException("区域为空。");
        using var data = part.Encode(SKEncodedImageFormat.Png, 100);
        // The stamp tells apart sources of the same name; a rewritten source gets a new one.
        var stamp = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            Path.GetFullPath(source) + "|" + File.GetLastWriteTimeUtc(source).Ticks)))[..12];
        return ImageFiles.Save(data, Path.Combine(directory, $"{Path.GetFileNameWithoutExtension(source)}-{kind}-{stamp}.png"));
    }
}
