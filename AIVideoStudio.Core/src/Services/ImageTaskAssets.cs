using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Copies an image task's inputs into inputs/ of its work folder and points the job at the copies:
/// the outfit photos (the first is the main one), the reference photos, the products, the person and
/// the backgrounds; then how many photos it makes and at what size.
/// </summary>
public static class ImageTaskAssets
{
    public static void Import(JobRecord record, IEnumerable<string> outfitPaths, IEnumerable<string> referencePaths,
        IEnumerable<string> productPaths, string? appearancePath, IEnumerable<string>? backgroundPaths, int count,
        Action<string>? log, string? resolution, string? aspectRatio)
    {
        if (string.IsNullOrWhiteSpace(record.WorkDirectory))
            throw new InvalidOperationException("任务没有工作目录，无法导入素材。");
        var inputs = Directory.CreateDirectory(Path.Combine(record.WorkDirectory, "inputs")).FullName;
        var number = 0;
        string Copy(string path)
        {
            var target = Path.Combine(inputs, $"{++number:00}{Path.GetExtension(path)}");
            File.Copy(path, target, overwrite: true);
            return target;
        }
        List<string> CopyAll(IEnumerable<string>? paths) =>
            (paths ?? []).Where(File.Exists).Distinct(StringComparer.OrdinalIgnoreCase).Select(Copy).ToList();

        var outfits = CopyAll(outfitPaths);
        if (outfits.Count == 0) throw new InvalidOperationException("没有可用的服装图片。");
        record.ImagePath = outfits[0];
        record.ExtraImagePaths = outfits.Skip(1).ToList();
        var references = CopyAll(referencePaths);
        record.Inputs = outfits.Concat(references)
            .Select((path, index) => new InputRecord { Kind = InputKind.Image, LocalPath = path, SortIndex = index }).ToList();
        record.StyleToneTargetPath = references.FirstOrDefault();
        record.ProductImagePaths = CopyAll(productPaths);
        record.AppearanceImagePath = File.Exists(appearancePath) ? Copy(appearancePath) : null;
        if (backgroundPaths is not null) record.PhotoBackgroundPaths = CopyAll(backgroundPaths);
        record.ImageGenerationCount = Math.Max(1, count);
        if (!string.IsNullOrWhiteSpace(resolution)) record.ImageResolution = resolution;
        if (!string.IsNullOrWhiteSpace(aspectRatio)) record.AspectRatioOverride = aspectRatio;
        log?.Invoke($"图片任务素材已导入：服装 {outfits.Count} 张，参考 {references.Count} 张，商品 {record.ProductImagePaths.Count} 张。");
    }
}
