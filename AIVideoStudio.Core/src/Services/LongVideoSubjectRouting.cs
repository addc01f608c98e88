using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>Which extra subjects a long-video segment is generated with.</summary>
public static class LongVideoSubjectRouting
{
    /// <summary>The subjects with reference images that appear in the segment; one the analysis placed nowhere appears in every segment.</summary>
    public static IReadOnlyList<JobSubject> ActiveForSegment(IEnumerable<JobSubject> subjects, int segmentIndex) =>
        subjects.Where(subject => subject.ImagePaths.Any(path => !string.IsNullOrWhiteSpace(path)))
            .Where(subject => subject.SegmentIndexes.Count == 0 || subject.SegmentIndexes.Contains(segmentIndex))
            .ToList();
}
