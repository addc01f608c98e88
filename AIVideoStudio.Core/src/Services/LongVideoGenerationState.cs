using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>What was generated for one long-video analysis, saved beside it.</summary>
public sealed class LongVideoGenerationState
{
    /// <summary>True once the user split, merged or moved segments.</summary>
    public bool SegmentsEdited { get; set; }
    public string? FinalOutputPath { get; set; }
    public string? BackgroundImagePath { get; set; }
    /// <summary>The extra people, pets and objects the video is generated with.</summary>
    public List<JobSubject> Subjects { get; set; } = [];
    /// <summary>The older form that kept only pet reference images.</summary>
    public List<string> PetImagePaths { get; set; } = [];
    public LongVideoNarrationState? Narration { get; set; }
    public List<LongVideoSegmentGeneration> Segments { get; set; } = [];
}
