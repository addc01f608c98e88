/*
 * Tests ImageCompressor on random-noise images, which compress poorly. CompressIfNeeded must
 * re-encode a large PNG as a JPEG under the byte limit, at a .jpg path built from the given base
 * name. PrepareForAnalysis must return a small JPEG's own path but scale a larger image so its
 * longest side equals maxSide.
 */
using AIVideoStudio.Core.Services;
using SkiaSharp;

namespace AIVideoStudio.Tests.Media;

public sealed class ImageCompressorTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-compress-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void CompressIfNeededBringsTheFileUnderTheByteLimit()
    {
        var source = Noise(1600, 1200, SKEncodedImageFormat.Png);

        var result = ImageCompressor.CompressIfNeeded(source, Path.Combine(_folder, "fit"), null, 150_000, 4096);

        // The output path gains .jpg from the given base name, and ResultBytes must equal the
        // file's size on disk.
        Assert.Equal(Path.Combine(_folder, "fit.jpg"), result.Path);
        Assert.Equal(new FileInfo(result.Path).Length, result.ResultBytes);
        Assert.True(result.ResultBytes <= 150_000, $"{result.ResultBytes} bytes");
        using var codec = SKCodec.Create(result.Path);
        Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
    }

    [Fact]
    public void PrepareKeepsAFittingJpegAndShrinksALargerImage()
    {
        var small = Noise(800, 600, SKEncodedImageFormat.Jpeg);
        var large = Noise(2000, 1000, SKEncodedImageFormat.Png);

        // An 800×600 JPEG already fits within 1280, so the same path comes back.
        Assert.Equal(small, ImageCompressor.PrepareForAnalysis(small, Path.Combine(_folder, "a"), maxSide: 1280));
        var prepared = ImageCompressor.PrepareForAnalysis(large, Path.Combine(_folder, "b"), maxSide: 1280);

        using var codec = SKCodec.Create(prepared);
        // 2000×1000 scaled by 1280 / 2000 = 0.64 gives 1280×640, keeping the 2:1 shape.
        Assert.Equal((1280, 640), (codec.Info.Width, codec.Info.Height));
    }

    private string Noise(int width, int height, SKEncodedImageFormat format)
    {
        // A fixed seed gives the same noise on every run, so encoded sizes and the byte-limit
        // check repeat.
        var random = new Random(7);
        using var bitmap = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Opaque);
        var pixels = new byte[width * height * 4];
        random.NextBytes(pixels);
        // Every fourth byte is alpha; setting it to 255 makes the data match the opaque alpha type
        // given to the bitmap.
        for (var i = 3; i < pixels.Length; i += 4) pixels[i] = 255;
        System.Runtime.InteropServices.Marshal.Copy(pixels, 0, bitmap.GetPixels(), pixels.Length);
        // Files are named by width and format, so the two images in one test never share a name.
        var path = Path.Combine(_folder, $"noise-{width}.{format}".ToLowerInvariant());
        using var data = bitmap.Encode(format, 95);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }
}
