/*
 * Tests HeadCrop on generated 400×600 white photos with a red rectangle as the face; a fixed
 * IFaceBoxLocator supplies the face boxes. DeriveFaceOnly crops around the largest box with set
 * margins. Derive cuts its edge at the midpoint towards a neighbouring face, and with no faces it
 * returns null and logs one line.
 */
using AIVideoStudio.Core.Services;
using SkiaSharp;

namespace AIVideoStudio.Tests.Media;

public sealed class HeadCropTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-headcrop-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void FaceOnlyCropsAroundTheLargestFace()
    {
        var photo = Photo(new FaceBox(150, 100, 250, 220));
        var faces = new Faces(new FaceBox(20, 500, 60, 540), new FaceBox(150, 100, 250, 220));

        var crop = HeadCrop.DeriveFaceOnly(photo, Path.Combine(_folder, "crops"), null, faces);

        // Face 100×120 with a quarter of its width each side, 0.4 of its height above, 0.15 below.
        using var bitmap = SKBitmap.Decode(crop);
        // Width 100 + 2 × 25 = 150; height 120 + 0.4 × 120 + 0.15 × 120 = 120 + 48 + 18 = 186.
        Assert.Equal((150, 186), (bitmap.Width, bitmap.Height));
        // The crop starts at (125, 52) in the photo, so its pixel (75, 100) is photo pixel (200,
        // 152), inside the red face.
        Assert.True(bitmap.GetPixel(75, 100).Red > 200 && bitmap.GetPixel(75, 100).Green < 60);
    }

    [Fact]
    public void NeighbouringFaceIsCutAwayAndNoFaceGivesNull()
    {
        var photo = Photo(new FaceBox(100, 100, 200, 200));
        var directory = Path.Combine(_folder, "crops");

        var crop = HeadCrop.Derive(photo, directory, null, new Faces(new FaceBox(100, 100, 200, 200), new FaceBox(240, 110, 320, 190)));

        // The right edge stops halfway between the faces (220) instead of 0.6 × 100 past the face.
        using var bitmap = SKBitmap.Decode(crop);
        // The left edge keeps the full margin, 100 − 0.6 × 100 = 40, so the width is 220 − 40 =
        // 180.
        Assert.Equal(220 - 40, bitmap.Width);
        var log = new List<string>();
        Assert.Null(HeadCrop.Derive(photo, directory, log.Add, new Faces()));
        Assert.Single(log);
    }

    private string Photo(FaceBox face)
    {
        using var bitmap = new SKBitmap(400, 600);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.White);
            // The red fill covers the face box exactly, so pixel colours in a crop show whether
            // the face was kept.
            canvas.DrawRect(face.Left, face.Top, face.Width, face.Height, new SKPaint { Color = SKColors.Red });
        }
        var path = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".png");
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    /// <summary>
    /// It returns the same boxes for any path, so each test fixes exactly which faces HeadCrop
    /// sees.
    /// </summary>
    private sealed class Faces(params FaceBox[] boxes) : IFaceBoxLocator
    {
        public IReadOnlyList<FaceBox> Locate(string imagePath) => boxes;
    }
}
