/*
 * Builds a style cover poster with two image-generation passes that share one generator. Inputs
 * are checked first, and optional grooming and background-plate files are dropped when missing or
 * unusable. ShootEnglishAuthor then produces an English cover direction from the style's JSON
 * description and reference image. That direction drives a first "look" image made from the
 * identity, style and grooming references. The look image then feeds a second 9:16 poster request,
 * and both prompts are saved as text files next to outputPath.
 */
using System.Text.Json;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
namespace AIVideoStudio.App.Platform;
public static class CoverPosterGenerator
{
    public static async Task<string> GenerateAsync(StyleLibraryStyle style, LibraryModel? model, string identityPath,
        string styleReferencePath, string outputPath, Action<string> log, CancellationToken cancellationToken,
        string? backgroundPlatePath = null, StyleMakeupAsset? styleGrooming = null)
    {
        // Billing is checked before anything else, so no directories or prompt files are created
        // when it is off.
        if (Services.Billing is null)
            throw new InvalidOperationException("云端计费未启用，无法生成封面。");
        if (!File.Exists(identityPath))
            throw new InvalidOperationException("封面人物身份图不存在。");
        if (!File.Exists(styleReferencePath))
            throw new InvalidOperationException("风格参考图不存在。");
        // A missing grooming file is silently treated as no grooming rather than an error.
        if (styleGrooming is null || !File.Exists(styleGrooming.Path))
            styleGrooming = null;
        // The author output is English, so a grooming description containing CJK text is discarded
        // and the author's own hair and makeup are kept.
        if (styleGrooming is not null && StyleCompanionBinding.HasCjk(styleGrooming.Description))
        {
            log("封面：固定妆发描述不是英文，未套用；继续使用 author 妆发。");
            styleGrooming = null;
        }
        if (!string.IsNullOrWhiteSpace(backgroundPlatePath) && !File.Exists(backgroundPlatePath))
            backgroundPlatePath = null;
        if (!string.IsNullOrWhiteSpace(backgroundPlatePath))
        {
            // The plate path is replaced by whatever ValidateBackgroundPlate returns, using its
            // own cache folder for the face check.
            backgroundPlatePath = StyleReferenceFaceBlur.ValidateBackgroundPlate(
                backgroundPlatePath, Path.Combine(AppPaths.RootDirectory, "cache", "cover-background-face"), log);
        }
        Directory.CreateDirectory(Path.GetDirectoryName(outputPath)!);
        var directionText = DirectionText(style);
        var authorProject = Path.Combine(AppPaths.RootDirectory, "style-covers", "english-author");
        // This value becomes the style source passed to AuthorCoverAsync. It combines the Style
        // kind, style name, direction JSON, the "COVER" tag, the fixed evolution instruction and
        // the style reference path.
        var authorStyleSource = AIVideoStudio.Core.Services.ShootEnglishAuthor.CacheKey(
            CreativeDirectionKind.Style, style.Name, directionText, "COVER",
            "No fixed target product. Evolve one complete new look from the supplied style/original outfit evidence: " +
            "preserve its silhouette family, proportion, palette, material character, layering and accessory relationships; " +
            "do not copy exact garments, prints, logos, text, face or background. This evolved look becomes the locked cover look.",
            Array.Empty<string>(), new[] { styleReferencePath }, 1, false);
        var billing = new CloudBillingClient(Services.HttpClient, () => Services.Settings, log);
        var author = await AIVideoStudio.Core.Services.ShootEnglishAuthor.AuthorCoverAsync(
            Services.HttpClient, billing, authorProject, authorStyleSource, style.Name, directionText,
            styleReferencePath, log, cancellationToken);
        if (styleGrooming is not null && !string.IsNullOrEmpty(styleGrooming.Description))
        {
            // The with expression yields a modified copy, so the later prompts use the grooming
            // description instead of the author's HairMakeup.
            author = author with { HairMakeup = styleGrooming.Description.Trim() };
            log("封面：套用风格固定妆发 " + Path.GetFileName(styleGrooming.Path) + "，不采用 author 自编妆发。");
        }
        // One generator serves both passes, so the look image and the poster use the same
        // provider, model and 4K resolution.
        var generator = new FirstFrameGenerator(Services.HttpClient, Services.Billing, log)
        {
            Resolution = "4K",
            ProviderId = "aiimage-shot",
            ModelId = "image-2.5-sunburst"
        };
        var lookPrompt = CoverLookPromptRenderer.Build(author, model is not null, model?.Gender, 1, styleGrooming is not null);
        // References for the look pass are identity, then style reference, then grooming if
        // present.
        var lookReferences = new List<string> { identityPath, styleReferencePath };
        if (styleGrooming is not null) lookReferences.Add(styleGrooming.Path);
        var stem = Path.GetFileNameWithoutExtension(outputPath);
        var outputDir = Path.GetDirectoryName(outputPath)!;
        var lookPromptPath = Path.Combine(outputDir, stem + "-look.prompt.txt");
        var lookOutput = Path.Combine(outputDir, stem + "-look.jpg");
        await File.WriteAllTextAsync(lookPromptPath, lookPrompt, cancellationToken);
        log("封面：先生成一张按当前风格演变的新造型款式图（不照搬 hero 服装）…");
        var lookReferencePath = await generator.GenerateAsync(
            lookPrompt, lookReferences, lookOutput, "9:16",
            "style-cover-look-" + Guid.NewGuid().ToString("N"), cancellationToken);
        if (string.IsNullOrWhiteSpace(lookReferencePath) || !File.Exists(lookReferencePath))
            throw new InvalidOperationException("演变款式图已生成但没有找到本地文件，封面未生成。");
        log("封面：新造型款式图已生成 " + Path.GetFileName(lookReferencePath) + "；继续生成封面海报…");
        // The style reference goes to the poster only when no background plate exists. With a
        // plate, the renderer is told zero style files and receives the plate flag instead.
        var coverStyleFiles = string.IsNullOrWhiteSpace(backgroundPlatePath)
            ? new[] { styleReferencePath } : Array.Empty<string>();
        var copy = CoverCopyPolicy.FromAuthor(StyleKeywords(style), author.CoverTitle,
            author.CoverSubtitle, author.CoverCaption, author.DirectionName, author.ColorRelationships);
        log($"封面：英文排版 {copy.Title} / {copy.Subtitle} / {copy.Caption}");
        var prompt =
            CoverPosterPromptRenderer.Build(author, model is not null, model?.Gender,
                coverStyleFiles.Length, true, styleGrooming is not null,
                !string.IsNullOrWhiteSpace(backgroundPlatePath), copy);
        prompt = ImageOutputPolicy.ApplyCover(prompt);
        if (!string.IsNullOrWhiteSpace(backgroundPlatePath))
            log("封面：海报背景使用风格当前背景板 " + Path.GetFileName(backgroundPlatePath));
        var promptPath = Path.ChangeExtension(outputPath, ".prompt.txt");
        await File.WriteAllTextAsync(promptPath, prompt, cancellationToken);
        // Poster reference order is identity, look image, optional grooming, then either the style
        // reference or the background plate.
        var references = new List<string> { identityPath, lookReferencePath };
        if (styleGrooming is not null) references.Add(styleGrooming.Path);
        references.AddRange(coverStyleFiles);
        if (!string.IsNullOrWhiteSpace(backgroundPlatePath))
            references.Add(backgroundPlatePath);
        var path = await generator.GenerateAsync(
            prompt, references, outputPath, "9:16",
            "style-cover-" + Guid.NewGuid().ToString("N"), cancellationToken, null, true);
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            throw new InvalidOperationException("封面已生成但没有找到本地文件。");
        log($"封面海报：已生成 {Path.GetFileName(path)}；提示词 {Path.GetFileName(promptPath)}。");
        return path;
    }

    /// <summary>
    /// Keywords come from the current lightweight presentation when it has any. Otherwise they are
    /// read from the raw analysis JSON's "style_keywords" array, and otherwise an empty list is
    /// returned.
    /// </summary>
    private static IReadOnlyList<string> StyleKeywords(StyleLibraryStyle style)
    {
        var analysis = StyleLightweightPresentation.Current(style)?.Analysis.StyleKeywords;
        if (analysis is { Count: > 0 }) return analysis;
        if (style.Analysis.ValueKind == JsonValueKind.Object &&
            style.Analysis.TryGetProperty("style_keywords", out var keywords) &&
            keywords.ValueKind == JsonValueKind.Array)
        {
            // Non-string and blank entries are dropped, so ["warm", 3, " "] yields just "warm".
            return keywords.EnumerateArray()
                .Where(value => value.ValueKind == JsonValueKind.String)
                .Select(value => value.GetString() ?? "")
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .ToArray();
        }
        return Array.Empty<string>();
    }

    private static string DirectionText(StyleLibraryStyle style)
    {
        var payload = StyleLightweightPresentation.Current(style);
        return JsonSerializer.Serialize(new
        {
            name = style.Name,
            summary = style.Summary,
            analysis = payload?.Analysis,
            hero_photo_id = style.HeroPhotoId,
            hero_photo_ids = StyleHeroPhoto.Ids(style)
        }, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
    }
}
