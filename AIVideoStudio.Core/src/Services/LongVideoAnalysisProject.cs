using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>The inputs a long-video analysis was made from, saved beside it so it can be reopened.</summary>
public sealed class LongVideoAnalysisProject
{
    public string? ReferenceVideoPath { get; set; }
    public string? IdentityImagePath { get; set; }
    /// <summary>True when the identity image was sent as @Image1.</summary>
    public bool IdentityIncluded { get; set; }
    public List<string> ImagePaths { get; set; } = [];
    public List<JobSubject> Subjects { get; set; } = [];
    /// <summary>The older form that kept only pet reference images.</summary>
    public List<string> PetImagePaths { get; set; } = [];
}
