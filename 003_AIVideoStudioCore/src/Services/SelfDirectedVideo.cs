using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>A video made without a reference video: its images are all it is made from.</summary>
public static class SelfDirectedVideo
{
    /// <summary>Copies the job's images into its folder's inputs and points the job at the copies, so it no longer depends on the picked files.</summary>
    public static void ImportAssets(JobRecord record, string workDirectory)
    {
        var inputs = Directory.CreateDirectory(Path.Combine(workDirectory, "inputs")).FullName;
        var number = 0;
        string? Import(string? path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return path;
            var target = Path.Combine(inputs, $"{++number:00}{Path.GetExtension(path)}");
            File.Copy(path, target, overwrite: true);
            return target;
        }
        record.ImagePath = Import(record.ImagePath);
        record.AppearanceImagePath = Import(record.AppearanceImagePath);
        record.ExtraImagePaths = record.ExtraImagePaths.Select(path => Import(path)!).ToList();
        record.ProductImagePaths = record.ProductImagePaths.Select(path => Import(path)!).ToList();
    }
}
