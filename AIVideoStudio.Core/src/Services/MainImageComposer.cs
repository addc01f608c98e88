using System.IO.Compression;
using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Makes the listing main images on this machine: every source photo in every format, fitted on
/// the background colour, with the brand logo at its centre position, plus a ZIP of them all.
/// </summary>
public static class MainImageComposer
{
    public sealed record Result(IReadOnlyList<MainImageFile> Files, string Archive);

    public static IReadOnlyList<MainImageSize> OutputSizes { get; } = [new("1:1", 1440, 1440), new("3:4", 1440, 1920)];

    /// <param name="logoX">Logo centre as a fraction of the width.</param>
    /// <param name="logoY">Logo centre as a fraction of the height.</param>
    /// <param name="logoHeight">Logo height in pixels of a 1440-pixel-wide image.</param>
    /// <param name="orders">Per-format photo order; a format without one uses <paramref name="sources"/> as given.</param>
    public static Result Compose(IReadOnlyList<string> sources, string directory, string? logoPath, double logoX, double logoY, int logoHeight,
        string background, IReadOnlyList<DetailProductionMainImageOrder>? orders)
    {
        if (sources.Count == 0) throw new InvalidOperationException("没有主图原图。");
        Directory.CreateDirectory(directory);
        foreach (var old in Directory.EnumerateFiles(directory, "*.png")) File.Delete(old);
        var color = DetailProductionDrawing.Color(DetailProductionMediaSettings.NormalizeMainBackground(background));
        using var logo = logoPath is not null ? DetailProductionDrawing.LoadWithAlpha(logoPath) : null;
        var files = new List<MainImageFile>();
        foreach (var size in OutputSizes)
        {
            var ordered = orders?.FirstOrDefault(order => string.Equals(order.Size, size.Key, StringComparison.OrdinalIgnoreCase))?.SourceFiles
                .Where(File.Exists).ToArray() is { Length: > 0 } chosen ? chosen : sources;
            for (var index = 0; index < ordered.Count; index++)
            {
                using var photo = DetailProductionDrawing.Load(ordered[index], Math.Max(size.Width, size.Height));
                using var bitmap = new SKBitmap(size.Width, size.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
                using (var canvas = new SKCanvas(bitmap))
                {
                    canvas.Clear(color);
                    DetailProductionDrawing.DrawContained(canvas, photo, SKRect.Create(0, 0, size.Width, size.Height));
                    if (logo is not null)
                    {
                        var height = logoHeight * size.Width / 1440f;
                        var width = height * logo.Width / logo.Height;
                        var left = Math.Clamp((float)(logoX * size.Width) - width / 2, 0, Math.Max(0, size.Width - width));
                        var top = Math.Clamp((float)(logoY * size.Height) - height / 2, 0, Math.Max(0, size.Height - height));
                        DetailProductionDrawing.DrawContained(canvas, logo, SKRect.Create(left, top, width, height));
                    }
                }
                var name = $"{size.Key.Replace(':', 'x')}-{index + 1:00}.png";
                files.Add(new MainImageFile(name, DetailProductionDrawing.SavePng(bitmap, Path.Combine(directory, name)), size.Width, size.Height, size.Key));
            }
        }
        var archive = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar) + ".zip";
        File.Delete(archive);
        using (var zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            foreach (var file in files) zip.CreateEntryFromFile(file.Path, file.Filename);
        return new Result(files, archive);
    }
}
