using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Draws a detail page on this machine with SkiaSharp, one 750-pixel-wide slice per recipe
/// section: a title band (brand and logo on the first), the section's images, its text and, for
/// sizes, the table. A private template's header.png goes first and the footer slice last; its
/// editor settings (<see cref="DetailProductionTemplateLayout"/>) set how photos fit, the brand logo
/// and the model portrait.
/// </summary>
public sealed class DetailProductionRenderer
{
    public const int PageWidth = 750;
    private const float Pad = 40, Gap = 16;
    private static readonly SKColor Ink = new(0x22, 0x22, 0x22), Muted = new(0x76, 0x76, 0x76), Rule = new(0xE6, 0xE6, 0xE6), Band = new(0xF6, 0xF6, 0xF6);

    public Task<DetailProductionRenderResult> RenderAsync(DetailProductionRecipe recipe, IReadOnlyDictionary<string, string> images,
        string? logoPath, string workDirectory, CancellationToken token, string? footerSlice = null,
        string? privateTemplateDirectory = null, string? privateTemplateRoot = null) =>
        Task.Run(() => Render(recipe, images, logoPath, workDirectory, token, footerSlice, privateTemplateDirectory, privateTemplateRoot), token);

    private static DetailProductionRenderResult Render(DetailProductionRecipe recipe, IReadOnlyDictionary<string, string> images,
        string? logoPath, string workDirectory, CancellationToken token, string? footerSlice, string? privateDirectory, string? privateRoot)
    {
        var directory = Path.Combine(workDirectory, "detail-render", DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "-" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(directory);
        var slices = new List<string>();
        DetailProductionTemplateLayout? layout = null;
        string Next() => Path.Combine(directory, $"slice-{slices.Count + 1:00}.png");
        if (privateDirectory is not null)
        {
            // A private pack may only use files of the account's own template folder.
            var root = Path.GetFullPath(privateRoot ?? throw new InvalidOperationException("私有模板缺少账号模板目录。")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(privateDirectory).StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("私有模板不在当前账号的模板目录里。");
            var header = Path.Combine(privateDirectory, "header.png");
            if (File.Exists(header))
            {
                using var picture = DetailProductionDrawing.Load(header);
                using var scaled = ImageFiles.Resize(picture, (double)PageWidth / picture.Width);
                slices.Add(DetailProductionDrawing.SavePng(scaled, Next()));
            }
            layout = DetailProductionTemplateLayout.Read(privateDirectory);
            var portrait = Path.Combine(privateDirectory, DetailProductionTemplateLayout.PortraitFileName);
            if (File.Exists(portrait))
                images = new Dictionary<string, string>(images) { [DetailProductionTemplateLayout.PortraitFileName] = portrait };
        }
        using var logo = logoPath is not null && File.Exists(logoPath) ? DetailProductionDrawing.LoadWithAlpha(logoPath, 512) : null;
        var brandLogoPath = Path.Combine(privateDirectory ?? "", DetailProductionTemplateLayout.LogoFileName);
        using var brandLogo = privateDirectory is not null && File.Exists(brandLogoPath) ? DetailProductionDrawing.LoadWithAlpha(brandLogoPath, 512) : null;
        foreach (var recipeSection in recipe.Sections)
        {
            token.ThrowIfCancellationRequested();
            var section = recipeSection.Kind == "model_info" && images.ContainsKey(DetailProductionTemplateLayout.PortraitFileName)
                ? recipeSection with { ImageIds = [DetailProductionTemplateLayout.PortraitFileName] } : recipeSection;
            // The template's brand logo takes the brand text's place on the first section, below any header.
            var lead = ReferenceEquals(recipeSection, recipe.Sections[0]);
            using var slice = DrawSection(section, images, slices.Count == 0 && brandLogo is null ? recipe.Brand : null, slices.Count == 0 ? logo : null,
                lead ? brandLogo : null, layout);
            slices.Add(DetailProductionDrawing.SavePng(slice, Next()));
        }
        if (footerSlice is not null)
        {
            var target = Next();
            File.Copy(footerSlice, target, overwrite: true);
            slices.Add(target);
        }
        if (slices.Count == 0) throw new InvalidOperationException("本机排版没有可画的内容。");
        return new DetailProductionRenderResult(directory, slices);
    }

    private static SKBitmap DrawSection(DetailProductionRecipeSection section, IReadOnlyDictionary<string, string> images, string? brand, SKBitmap? logo,
        SKBitmap? brandLogo, DetailProductionTemplateLayout? layout)
    {
        var blocks = new List<(float Height, Action<SKCanvas, float> Draw)>();
        using var titleFont = DetailProductionDrawing.Font(section.Kind == "hero" ? 44 : 36);
        using var textFont = DetailProductionDrawing.Font(26);
        using var smallFont = DetailProductionDrawing.Font(22);
        blocks.Add((120, (canvas, top) =>
        {
            using var band = DetailProductionDrawing.Paint(Band);
            canvas.DrawRect(0, top, PageWidth, 120, band);
            using var ink = DetailProductionDrawing.Paint(Ink);
            canvas.DrawText(section.Title, PageWidth / 2f, top + 76, SKTextAlign.Center, titleFont, ink);
            using var muted = DetailProductionDrawing.Paint(Muted);
            if (!string.IsNullOrWhiteSpace(brand)) canvas.DrawText(brand, Pad, top + 36, SKTextAlign.Left, smallFont, muted);
            if (brandLogo is not null) DetailProductionDrawing.DrawContained(canvas, brandLogo, SKRect.Create(Pad, top + 12, 160, 48));
            if (logo is not null) DetailProductionDrawing.DrawContained(canvas, logo, SKRect.Create(PageWidth - Pad - 160, top + 12, 160, 48));
        }));
        var loaded = section.ImageIds.Where(images.ContainsKey).Select(id => DetailProductionDrawing.Load(images[id], 1600)).ToArray();
        try
        {
            var columns = section.Kind is "hero" or "model_info" or "gallery" || loaded.Length == 1 ? 1 : 2;
            var cell = (PageWidth - 2 * Pad - (columns - 1) * Gap) / columns;
            // With editor settings the hero is cropped to its factor at its focus, close-ups fill their
            // cells but the middle two ("mixed"), and model photos fill or fit as chosen.
            bool Covers(int index) => layout is not null && section.Kind switch
            {
                "hero" => true,
                "details" => layout.DetailsFit == "cover" || (layout.DetailsFit == "mixed" && index is not (1 or 2)),
                "gallery" => layout.GalleryModelFit == "cover",
                _ => false,
            };
            var index = 0;
            foreach (var row in loaded.Chunk(columns))
            {
                var height = section.Kind == "hero" && layout is not null ? cell * (float)layout.Zoom
                    : row.Max(image => cell * Math.Min(1.5f, (float)image.Height / image.Width));
                var first = index;
                index += row.Length;
                blocks.Add((height + Gap, (canvas, top) =>
                {
                    for (var column = 0; column < row.Length; column++)
                        if (Covers(first + column))
                            DetailProductionDrawing.DrawCovering(canvas, row[column], SKRect.Create(Pad + column * (cell + Gap), top, cell, height), section.Kind != "hero" || layout!.Focus != "top");
                        else DetailProductionDrawing.DrawContained(canvas, row[column], SKRect.Create(Pad + column * (cell + Gap), top, cell, height));
                }));
            }
            var lines = section.Lines.SelectMany(line => DetailProductionDrawing.Wrap(section.Kind == "hero" ? "· " + line : line, textFont, PageWidth - 2 * Pad)).ToArray();
            if (lines.Length > 0)
                blocks.Add((lines.Length * 42 + Gap, (canvas, top) =>
                {
                    using var ink = DetailProductionDrawing.Paint(Ink);
                    for (var index = 0; index < lines.Length; index++)
                        canvas.DrawText(lines[index], Pad, top + 32 + index * 42, SKTextAlign.Left, textFont, ink);
                }));
            if (section.SizeRows.Count > 0) blocks.Add(SizeTable(section, smallFont));
            var total = (int)Math.Ceiling(blocks.Sum(block => block.Height) + Pad);
            var bitmap = new SKBitmap(PageWidth, total, SKColorType.Rgba8888, SKAlphaType.Opaque);
            using var surface = new SKCanvas(bitmap);
            surface.Clear(SKColors.White);
            var y = 0f;
            foreach (var block in blocks)
            {
                block.Draw(surface, y);
                y += block.Height;
            }
            return bitmap;
        }
        finally
        {
            foreach (var image in loaded) image.Dispose();
        }
    }

    private static (float, Action<SKCanvas, float>) SizeTable(DetailProductionRecipeSection section, SKFont font)
    {
        var keys = section.SizeRows.SelectMany(row => row.Measurements.Keys).Distinct(StringComparer.Ordinal).ToArray();
        var header = new[] { "尺码" }.Concat(keys.Select(key => $"{key}({section.SizeUnit})")).ToArray();
        var rows = section.SizeRows.Select(row => new[] { row.Size.Value }
            .Concat(keys.Select(key => row.Measurements.TryGetValue(key, out var value) ? value.Value : "-")).ToArray()).ToArray();
        const float rowHeight = 56;
        var width = (PageWidth - 2 * Pad) / header.Length;
        return ((rows.Length + 1) * rowHeight + Gap, (canvas, top) =>
        {
            using var band = DetailProductionDrawing.Paint(Band);
            using var rule = DetailProductionDrawing.Paint(Rule);
            using var ink = DetailProductionDrawing.Paint(Ink);
            canvas.DrawRect(Pad, top, PageWidth - 2 * Pad, rowHeight, band);
            foreach (var (cells, index) in rows.Prepend(header).Select((cells, index) => (cells, index)))
            {
                var rowTop = top + index * rowHeight;
                canvas.DrawLine(Pad, rowTop + rowHeight, PageWidth - Pad, rowTop + rowHeight, rule);
                for (var column = 0; column < cells.Length; column++)
                    canvas.DrawText(cells[column], Pad + column * width + width / 2, rowTop + 36, SKTextAlign.Center, font, ink);
            }
        });
    }
}
