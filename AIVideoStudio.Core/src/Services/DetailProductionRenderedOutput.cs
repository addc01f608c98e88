using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>A rendered detail page checked slice by slice, with a long preview image of the whole page.</summary>
public sealed record DetailProductionRenderedOutput(IReadOnlyList<LocalDetailOutputFile> Slices, LocalDetailOutputFile Preview)
{
    private const int PreviewWidth = 375;

    /// <summary>Reads every slice's size (failing on one that cannot be read) and stacks them into a preview JPEG.</summary>
    public static Task<DetailProductionRenderedOutput> CreateAsync(DetailProductionRenderResult render, string workDirectory, CancellationToken token) =>
        Task.Run(() =>
        {
            var slices = render.Slices.Select(path =>
            {
                token.ThrowIfCancellationRequested();
                using var codec = SKCodec.Create(path) ?? throw new InvalidDataException("详情切片无法读取：" + Path.GetFileName(path));
                return new LocalDetailOutputFile(Path.GetFileName(path), path, codec.Info.Width, codec.Info.Height, "DETAIL");
            }).ToArray();
            var heights = slices.Select(slice => (int)Math.Ceiling(slice.Height!.Value * (double)PreviewWidth / slice.Width!.Value)).ToArray();
            using var preview = new SKBitmap(PreviewWidth, heights.Sum(), SKColorType.Rgba8888, SKAlphaType.Opaque);
            using (var canvas = new SKCanvas(preview))
            {
                var top = 0;
                for (var index = 0; index < slices.Length; index++)
                {
                    using var slice = SKBitmap.Decode(slices[index].Path);
                    using var image = SKImage.FromBitmap(slice);
                    canvas.DrawImage(image, SKRect.Create(0, top, PreviewWidth, heights[index]), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
                    top += heights[index];
                }
            }
            var previewPath = Path.Combine(workDirectory, "detail-preview.jpg");
            using (var image = SKImage.FromBitmap(preview))
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 85))
                ImageFiles.Save(data, previewPath);
            return new DetailProductionRenderedOutput(slices, new LocalDetailOutputFile("detail-preview.jpg", previewPath, PreviewWidth, heights.Sum(), "PREVIEW"));
        }, token);
}
