using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>What a video job sends when it runs, so that image numbers of a reviewed plan can be matched to it.</summary>
public static class ReviewedVideoExecution
{
    /// <summary>The images in the order they are submitted (@Image1 first): the job's inputs that exist, then <paramref name="additional"/>.</summary>
    public static IReadOnlyList<string> SubmittedImages(JobRecord record, IEnumerable<string>? additional) =>
        record.AllImagePaths.Concat(additional ?? []).Where(File.Exists).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
}
