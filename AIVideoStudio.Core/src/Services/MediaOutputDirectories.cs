using System.Security.Cryptography;
using System.Text;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Where finished photos and videos are saved under the output folder: one folder per task,
/// named from its title and id, so reopening or moving a task never moves its results.
/// </summary>
public static class MediaOutputDirectories
{
    private const string Images = "图片";
    private const string Videos = "视频";

    public static string ForClientShootTask(string outputRoot, JobRecord job) =>
        Path.Combine(outputRoot, Images, TaskFolder(job.Title, job.Id));

    /// <summary>The folder the job already names, else the one its title and id give.</summary>
    public static string ForImageTask(string outputRoot, JobRecord job) =>
        string.IsNullOrWhiteSpace(job.ImageOutputDirectory) ? ForClientShootTask(outputRoot, job) : job.ImageOutputDirectory;

    public static string ForVideoTask(string outputRoot, JobRecord job) =>
        string.IsNullOrWhiteSpace(job.VideoOutputDirectory)
            ? Path.Combine(outputRoot, Videos, TaskFolder(job.Title, job.Id))
            : job.VideoOutputDirectory;

    /// <summary>A task known only from the cloud; the owner keeps two accounts' tasks with one id apart.</summary>
    public static string ForCloudTask(string outputRoot, string owner, string jobId, string title, bool image)
    {
        var account = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(owner)))[..8].ToLowerInvariant();
        return Path.Combine(outputRoot, image ? Images : Videos, TaskFolder(title, jobId) + "-" + account);
    }

    /// <summary><paramref name="name"/> with the characters a file name can't hold replaced, or <paramref name="fallback"/> when nothing is left.</summary>
    public static string SafeName(string? name, string fallback)
    {
        var safe = JobStore.SanitizeFileName(name ?? "").TrimEnd('.', '_');
        return safe.Length == 0 ? fallback : safe.Length > 60 ? safe[..60] : safe;
    }

    private static string TaskFolder(string title, string id) => SafeName(title, "任务") + "-" + SafeName(id, "task");
}
