using System.Text.Json;
using AIVideoStudio.Core.Batch;

namespace AIVideoStudio.Core.Models;

/// <summary>A video batch: every unit of a batch folder with every chosen reference video, and the job each video is made as.</summary>
public static class SingleVideoBatchPlanner
{
    /// <summary>Units in order, each with the videos in order; without videos, one self-directed video per unit.</summary>
    public static IReadOnlyList<SingleVideoBatchItem> Create(IReadOnlyList<PhotoBatchUnit> units, IReadOnlyList<string> videos) =>
        units.SelectMany((unit, index) => videos.Count == 0
                ? [new SingleVideoBatchItem(unit, index, null, null)]
                : videos.Select(video => new SingleVideoBatchItem(unit, index, video, Path.GetFileName(video))))
            .ToList();

    /// <summary>
    /// The job of the <paramref name="index"/>-th of <paramref name="count"/> videos: the batch
    /// template's settings with the unit's images (the first as the main one), its video and, when
    /// given, the person it is worn by.
    /// </summary>
    public static JobRecord CreateRecord(string templateJson, SingleVideoBatchItem item, int index, int count, string? appearance)
    {
        var template = JsonSerializer.Deserialize<JobRecord>(templateJson) ?? throw new InvalidOperationException("批量视频模板无法读取。");
        var video = item.VideoPath is null ? "自导原创" : Path.GetFileNameWithoutExtension(item.VideoPath);
        var job = PhotoBatchDirectory.CloneTemplate(template, $"{item.Unit.Name} · {video} ({index + 1}/{count})");
        job.ImagePath = item.Unit.Paths.FirstOrDefault();
        job.ExtraImagePaths = item.Unit.Paths.Skip(1).ToList();
        job.VideoPath = item.VideoPath;
        job.AppearanceImagePath = appearance;
        job.CatalogSource = item.Unit.CatalogSource;
        job.BatchIndex = index;
        return job;
    }
}
