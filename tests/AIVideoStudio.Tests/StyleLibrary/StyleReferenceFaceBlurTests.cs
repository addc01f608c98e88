/*
 * Checks how face boxes are handled in reference images. A locator stub always reports the same
 * box or none, and each image has one-pixel black and white stripes. Prepare blurs the box, so the
 * stripes there average to grey, while pixels outside keep their exact colours.
 * PrepareTargetReferences fills a found face with flat grey and counts it as masked. With no face
 * found, it returns the original path unchanged.
 */
using AIVideoStudio.Core.Services;
using SkiaSharp;

namespace AIVideoStudio.Tests.StyleLibrary;

public sealed class StyleReferenceFaceBlurTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temp folder, which Dispose deletes with everything in it.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-faceblur-").FullName;
    /// <summary>
    /// Pixel (130, 100) is used inside this box and (20, 300) outside it.
    /// </summary>
    private static readonly FaceBox Face = new(100, 60, 160, 140);

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>Black and white stripes one pixel wide, which a blur turns grey.</summary>
    private string Striped()
    {
        using var bitmap = new SKBitmap(300, 400);
        for (var y = 0; y < bitmap.Height; y++)
        for (var x = 0; x < bitmap.Width; x++)
            bitmap.SetPixel(x, y, x % 2 == 0 ? SKColors.Black : SKColors.White);
        var path = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".png");
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    [Fact]
    public void TheFaceBoxesOfAReferenceAreBlurredAndTheRestIsKept()
    {
        var source = Striped();

        var blurred = StyleReferenceFaceBlur.Prepare(source, Path.Combine(_folder, "out"), new Faces(Face));

        using var bitmap = SKBitmap.Decode(blurred);
        var inside = bitmap.GetPixel(130, 100);
        // A blurred stripe pixel is neither black nor white; a range is used because the exact
        // grey depends on the blur.
        Assert.InRange(inside.Red, 60, 195);
        // Column 20 is even and column 21 odd, so these outside pixels must keep their original
        // black and white exactly.
        Assert.Equal(SKColors.Black, bitmap.GetPixel(20, 300));
        Assert.Equal(SKColors.White, bitmap.GetPixel(21, 300));
    }

    [Fact]
    public void TargetReferencesGetTheirFacesCoveredAndPhotosWithoutFacesStayAsTheyAre()
    {
        var withFace = Striped();
        var directory = Path.Combine(_folder, "out");

        var prepared = StyleReferenceFaceBlur.PrepareTargetReferences([withFace], directory, new Faces(Face), needsHead: true);
        // With no faces found, the image is left alone and its original path is returned as is.
        var untouched = StyleReferenceFaceBlur.PrepareTargetReferences([withFace], directory, new Faces());

        Assert.Equal(1, prepared.MaskedCount);
        using var bitmap = SKBitmap.Decode(prepared.Paths[0]);
        // Unlike the blur, the mask gives exactly 128 grey.
        Assert.Equal(new SKColor(128, 128, 128), bitmap.GetPixel(130, 100));
        // This pixel just above the box's top edge at 60 stays its original black.
        Assert.Equal(SKColors.Black, bitmap.GetPixel(100, 58));
        Assert.Equal((0, withFace), (untouched.MaskedCount, untouched.Paths[0]));
    }

    /// <summary>
    /// Returns the same boxes for every image path.
    /// </summary>
    private sealed class Faces(params FaceBox[] boxes) : IFaceBoxLocator
    {
        public IReadOnlyList<FaceBox> Locate(string imagePath) => boxes;
    }
}
