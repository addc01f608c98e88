using System.Collections.Concurrent;
using System.Security.Cryptography;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Finds an earlier client shoot of the same inputs, so the same shoot is not queued and paid for
/// twice. Two shoots match when their settings, style and the content of their input pictures
/// match; files each job makes in its own work folder (outfit sheets, downloaded style assets)
/// do not count, as they differ from job to job.
/// </summary>
public static class ClientShootIdempotency
{
    private static readonly ConcurrentDictionary<string, string> ContentHashes = new(StringComparer.OrdinalIgnoreCase);

    public static JobRecord? FindExisting(IEnumerable<JobRecord> jobs, JobRecord job)
    {
        if (job.ClientShoot is not { Shots.Count: > 0 }) return null;
        var settings = Settings(job);
        string? key = null;
        return jobs
            .Where(other => other.Id != job.Id && other.TaskKind == job.TaskKind && other.ClientShoot is { Shots.Count: > 0 })
            .Where(other => Settings(other) == settings)
            .OrderByDescending(other => other.CreatedAt)
            .FirstOrDefault(other => Inputs(other) == (key ??= Inputs(job)));
    }

    private static string Settings(JobRecord job) => string.Join("|", job.ImageGenerationCount, job.AspectRatioOverride,
        job.ImageResolution, job.PhotoLineSet, job.PhotoStyleReference?.StyleId, job.RandomIdentitySeed,
        job.ClientShoot!.CaptureLook, job.ClientShoot.WearingRole, job.ClientShoot.CompleteOutfitTarget,
        job.ClientShoot.LookBoardTarget, job.ClientShoot.WhiteBoardTarget, job.ClientShoot.TargetPaths.Count);

    private static string Inputs(JobRecord job)
    {
        var spec = job.ClientShoot!;
        var own = string.IsNullOrWhiteSpace(job.WorkDirectory) ? null : Path.GetFullPath(job.WorkDirectory);
        var references = spec.Shots.SelectMany(shot => shot.ReferencePaths)
            .Where(path => own is null || !Path.GetFullPath(path).StartsWith(own, StringComparison.OrdinalIgnoreCase))
            .Select(Content).Distinct().Order(StringComparer.Ordinal);
        return string.Join("|", spec.TargetPaths.Select(Content)) + "#" + string.Join("|", references);
    }

    /// <summary>The file's SHA-256, remembered by path, size and write time; the path itself for a missing file.</summary>
    private static string Content(string path)
    {
        var file = new FileInfo(path);
        if (!file.Exists) return path;
        return ContentHashes.GetOrAdd($"{file.FullName}|{file.Length}|{file.LastWriteTimeUtc.Ticks}", _ =>
        {
            using var stream = file.OpenRead();
            return Convert.ToHexString(SHA256.HashData(stream));
        });
    }
}
