/*
 * Writes one white bitmap, page width by 1000 pixels, as four numbered PNG slices in the detail
 * folder under the destination, then packs those slices into a ZIP named after the template. The
 * result lists the slices plus the archive as its files and the slices again as detail images,
 * with no main images and no facts path.
 */
using System.IO.Compression;
using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>Exports the blank template: a white detail page of four slices to be filled by hand, and its ZIP.</summary>
public static class DetailProductionBlankExporter
{
    private const int Slices = 4, SliceHeight = 1000;

    public static LocalDetailOutputResult Export(DetailProductionTemplate template, string destination, CancellationToken token)
    {
        var folder = Path.Combine(destination, DetailProductionFactsExporter.DetailFolder);
        Directory.CreateDirectory(folder);
        var files = new List<LocalDetailOutputFile>();
        // All four slices are identical, so one opaque bitmap is erased once and saved for every
        // slice.
        using var bitmap = new SKBitmap(DetailProductionRenderer.PageWidth, SliceHeight, SKColorType.Rgba8888, SKAlphaType.Opaque);
        bitmap.Erase(SKColors.White);
        for (var index = 0; index < Slices; index++)
        {
            token.ThrowIfCancellationRequested();
            // Index 0 gives 空白详情-01.png.
            var name = $"空白详情-{index + 1:00}.png";
            files.Add(new LocalDetailOutputFile(name, DetailProductionDrawing.SavePng(bitmap, Path.Combine(folder, name)),
                DetailProductionRenderer.PageWidth, SliceHeight, "DETAIL"));
        }
        var archive = Path.Combine(destination, template.Name + ".zip");
        // ZipArchiveMode.Create cannot open a file that already exists, so a leftover archive is
        // removed first. File.Delete does nothing when the file is absent.
        File.Delete(archive);
        using (var zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            foreach (var file in files) zip.CreateEntryFromFile(file.Path, file.Filename);
        return new LocalDetailOutputResult(destination, files.Append(new LocalDetailOutputFile(Path.GetFileName(archive), archive, null, null, "ARCHIVE")).ToArray(),
            files, [], archive, "");
    }
}
