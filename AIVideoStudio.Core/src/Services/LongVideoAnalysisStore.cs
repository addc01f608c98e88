using System.Text.Json;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// A long-video analysis folder holds the analysis's plan (reviewed-analysis.json), the inputs it
/// was made from (project.json) and, once generating, generation.json.
/// </summary>
public static class LongVideoAnalysisStore
{
    internal const string PlanFileName = "reviewed-analysis.json";
    private const string ProjectFileName = "project.json";
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    /// <summary>Generation state was saved for the analysis (its generation.json), so it holds the subjects to restore.</summary>
    public static bool Exists(string? analysisDirectory) =>
        !string.IsNullOrWhiteSpace(analysisDirectory) && File.Exists(Path.Combine(analysisDirectory, "generation.json"));

    /// <summary>Blank folders never match; others compare as full paths, ignoring case and a trailing separator.</summary>
    public static bool SameAnalysisDirectory(string? left, string? right)
    {
        if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right)) return false;
        static string Normalize(string path) => Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
        return string.Equals(Normalize(left), Normalize(right), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The job was made for a segment of the analysis in <paramref name="analysisDirectory"/>.</summary>
    public static bool JobBelongsToAnalysis(JobRecord record, string? analysisDirectory) =>
        SameAnalysisDirectory(record.LongVideoAnalysisDirectory, analysisDirectory);

    public static void SaveProject(string analysisDirectory, LongVideoAnalysisProject project) =>
        SettingsStore.WriteAtomic(Path.Combine(analysisDirectory, ProjectFileName),
            stream => JsonSerializer.Serialize(stream, project, Options));

    /// <summary>
    /// The newest readable analysis under <paramref name="analysesRoot"/>, of <paramref name="referenceVideoPath"/>
    /// when one is given; null when there is none. A folder whose plan cannot be read is skipped.
    /// </summary>
    public static LongVideoAnalysisSnapshot? TryRestoreAnalysis(string analysesRoot, string? referenceVideoPath)
    {
        if (!Directory.Exists(analysesRoot)) return null;
        foreach (var directory in new DirectoryInfo(analysesRoot).EnumerateDirectories().OrderByDescending(item => item.CreationTimeUtc))
        {
            var planPath = Path.Combine(directory.FullName, PlanFileName);
            if (!File.Exists(planPath)) continue;
            try
            {
                var projectPath = Path.Combine(directory.FullName, ProjectFileName);
                LongVideoAnalysisProject project;
                using (var stream = File.Exists(projectPath) ? File.OpenRead(projectPath) : null)
                    project = stream is null ? new() : JsonSerializer.Deserialize<LongVideoAnalysisProject>(stream, Options) ?? new();
                if (!string.IsNullOrWhiteSpace(referenceVideoPath)
                    && !string.Equals(project.ReferenceVideoPath, referenceVideoPath, StringComparison.OrdinalIgnoreCase)) continue;
                var plan = LongVideoIntentPlan.Parse(File.ReadAllText(planPath));
                return new LongVideoAnalysisSnapshot(directory.FullName, project, plan, directory.CreationTime);
            }
            catch (Exception error) when (error is JsonException or InvalidOperationException or IOException)
            {
            }
        }
        return null;
    }
}
