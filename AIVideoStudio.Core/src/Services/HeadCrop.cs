using System.Security.Cryptography;
using System.Text;
using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Crops heads, faces and outfits out of photos around the faces a locator finds. Margins are
/// fractions of the face box: <c>side</c> left and right, <c>above</c> and <c>below</c> it. The
/// locator reads stored pixels without the EXIF orientation, so crops are cut from those too.
/// Every method gives null when no face is found or the crop fails; the reason goes to the log.
/// </summary>
public static class HeadCrop
{
    private const int JpegQuality = 95;

    /// <summary>The app's face locator, set by Services.Configure; null where faces cannot be found.</summary>
    public static IFaceBoxLocator? Faces { get; set; }

    /// <summary>The folder beside an image that holds the crops made from it.</summary>
    public static string DirectoryFor(string imagePath) =>
        Path.Combine(Path.GetDirectoryName(Path.GetFullPath(imagePath))!, "head-crops");

    /// <summary>The largest face with hair and neck.</summary>
    public static string? Derive(string imagePath, string directory, Action<string>? log = null,
        IFaceBoxLocator? faces = null, double side = 0.6, double above = 0.6, double below = 0.5) =>
        Head(imagePath, directory, "head", log, faces, side, above, below);

    /// <summary>Face and hair only, so hats, collars and bags around it stay out of an identity image.</summary>
    public static string? DeriveFaceOnly(string imagePath, string directory, Action<string>? log = null, IFaceBoxLocator? faces = null) =>
        Head(imagePath, directory, "face-only", log, faces, 0.25, 0.4, 0.15);

    /// <summary>The whole hairstyle and makeup.</summary>
    public static string? DeriveGroomingHead(string imagePath, string directory, Action<string>? log = null) =>
        Head(imagePath, directory, "grooming", log, null, 0.5, 0.7, 0.3);

    /// <summary>The face alone, tight, for a makeup colour board.</summary>
    public static string? DeriveMakeupFace(string imagePath, string directory, Action<string>? log = null) =>
        Head(imagePath, directory, "makeup", log, null, 0.05, 0.05, 0.05);

    /// <summary>One head out of a model photo or a six-view sheet; the neighbouring views are cut away.</summary>
    public static string? DeriveFromStandardSheet(string imagePath, string directory, Action<string>? log = null) =>
        Head(imagePath, directory, "sheet-head", log, null, 0.6, 0.6, 0.5);

    /// <summary>The same head out of a sheet's thumbnail.</summary>
    public static string? DeriveFromSheetThumbnail(string sheetPath, string directory, Action<string>? log = null) =>
        DeriveFromStandardSheet(sheetPath, directory, log);

    /// <summary>Everything below the lowest face, cut <paramref name="margin"/> of its height under the chin.</summary>
    public static string? OutfitOnly(string imagePath, string directory, Action<string>? log = null,
        IFaceBoxLocator? faces = null, double margin = 0.1) =>
        Cut(imagePath, directory, "outfit", log, faces, (boxes, width, height) =>
        {
            var lowest = boxes.MaxBy(box => box.Bottom)!;
            var top = Math.Clamp((int)Math.Ceiling(lowest.Bottom + lowest.Height * margin), 0, height - 1);
            return new SKRectI(0, top, width, height);
        });

    /// <summary>Three or more faces: several views of one person side by side.</summary>
    public static bool IsLikelySixViewSheet(string imagePath) => Faces is { } faces && faces.Locate(imagePath).Count >= 3;

    private static string? Head(string imagePath, string directory, string kind, Action<string>? log,
        IFaceBoxLocator? faces, double side, double above, double below) =>
        Cut(imagePath, directory, kind, log, faces, (boxes, width, height) =>
        {
            var face = boxes.MaxBy(box => box.Width * box.Height)!;
            double left = face.Left - face.Width * side, right = face.Right + face.Width * side;
            double top = face.Top - face.Height * above, bottom = face.Bottom + face.Height * below;
            // Another face inside the crop is cut off halfway between the two, so one person remains.
            foreach (var other in boxes)
            {
                if (ReferenceEquals(other, face) || other.Right <= left || other.Left >= right
                    || other.Bottom <= top || other.Top >= bottom) continue;
                if (other.Right <= face.Left) left = (other.Right + face.Left) / 2.0;
                else if (other.Left >= face.Right) right = (face.Right + other.Left) / 2.0;
                else if (other.Bottom <= face.Top) top = (other.Bottom + face.Top) / 2.0;
                else if (other.Top >= face.Bottom) bottom = (face.Bottom + other.Top) / 2.0;
            }
            return new SKRectI(
                Math.Clamp((int)Math.Floor(left), 0, width - 1), Math.Clamp((int)Math.Floor(top), 0, height - 1),
                Math.Clamp((int)Math.Ceiling(right), 1, width), Math.Clamp((int)Math.Ceiling(bottom), 1, height));
        });

    private static string? Cut(string imagePath, string directory, string kind, Action<string>? log,
        IFaceBoxLocator? faces, Func<IReadOnlyList<FaceBox>, int, int, SKRectI> area)
    {
        var name = Path.GetFileName(imagePath);
        try
        {
            var locator = faces ?? Faces;
            if (locator is null)
            {
                log?.Invoke($"裁剪（{kind}）：人脸检测不可用，{name} 不裁。");
                return null;
            }
            var boxes = locator.Locate(imagePath);
            if (boxes.Count == 0)
            {
                log?.Invoke($"裁剪（{kind}）：{name} 没有检测到人脸。");
                return null;
            }
            using var bitmap = SKBitmap.Decode(imagePath) ?? throw new InvalidOperationException("图片无法解码。");
            using var image = SKImage.FromBitmap(bitmap);
            using var crop = image.Subset(area(boxes, bitmap.Width, bitmap.Height)) ?? throw new InvalidOperationException("裁剪区域为空。");
            using var data = crop.Encode(SKEncodedImageFormat.Jpeg, JpegQuality);
            // The stamp tells apart sources of the same name; a rewritten source gets a new one.
            var stamp = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
                Path.GetFullPath(imagePath) + "|" + File.GetLastWriteTimeUtc(imagePath).Ticks)))[..12];
            return ImageFiles.Save(data, Path.Combine(directory, $"{Path.GetFileNameWithoutExtension(imagePath)}-{kind}-{stamp}.jpg"));
        }
        catch (Exception ex)
        {
            log?.Invoke($"裁剪（{kind}）：{name} 失败：{ex.Message}");
            return null;
        }
    }
}
