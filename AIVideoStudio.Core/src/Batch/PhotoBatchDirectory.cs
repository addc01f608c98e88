using System.Text.Json;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Batch;

/// <summary>A batch folder as batch units, and the job each unit is made from.</summary>
public static class PhotoBatchDirectory
{
    private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".webp", ".bmp"];

    /// <summary>
    /// The units of <paramref name="directory"/>: with <paramref name="flat"/> each image in it is a
    /// unit, otherwise each subfolder holding images is one, named after the folder. Names sort
    /// in order.
    /// </summary>
    public static IReadOnlyList<PhotoBatchUnit> Scan(string directory, bool flat = false) => flat
        ? Images(directory).Select(path => new PhotoBatchUnit(Path.GetFileNameWithoutExtension(path), [path])).ToList()
        : Directory.EnumerateDirectories(directory).Order(StringComparer.OrdinalIgnoreCase)
            .Select(folder => new PhotoBatchUnit(Path.GetFileName(folder), Images(folder)))
            .Where(unit => unit.Paths.Count > 0).ToList();

    /// <summary>A new job with the template's settings and inputs: a new id and title, nothing run yet.</summary>
    public static JobRecord CloneTemplate(JobRecord template, string title)
    {
        var job = JsonSerializer.Deserialize<JobRecord>(JsonSerializer.Serialize(template))!;
        job.Id = Guid.NewGuid().ToString("N");
        job.Title = title;
        job.CreatedAt = DateTimeOffset.Now;
        job.Status = JobStatus.Pending;
        job.StatusDetail = job.ErrorMessage = job.RemoteTaskId = job.ImageSubmissionTaskId = job.OutputVideoPath = null;
        job.CompletedAt = null;
        job.ImageSubmissionUnconfirmed = job.VideoSubmissionUnconfirmed = false;
        job.ImageShotTaskIds = [];
        job.Attempts = [];
        job.ImageOutputPaths = [];
        job.OotdVideoPaths = [];
        return job;
    }

    /// <summary>The same from the template as saved (its JSON).</summary>
    public static JobRecord CloneTemplate(string templateJson, string title) =>
        CloneTemplate(JsonSerializer.Deserialize<JobRecord>(templateJson) ?? throw new InvalidOperationException("批量模板无法读取。"), title);

    private static List<string> Images(string directory) => Directory.EnumerateFiles(directory)
        .Where(path => ImageExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase))
        .Order(StringComparer.OrdinalIgnoreCase).ToList();
}
