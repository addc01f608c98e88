namespace AIVideoStudio.Core.Models;

/// <summary>An extra character in a video job (a person, a pet or an object) with its reference images.</summary>
public sealed class JobSubject
{
    public string? Id { get; set; }
    public string Kind { get; set; } = JobSubjectKinds.Pet;
    public string Label { get; set; } = "";
    public List<string> ImagePaths { get; set; } = [];
    public string? Description { get; set; }
    /// <summary>The segments of a long video the subject appears in.</summary>
    public List<int> SegmentIndexes { get; set; } = [];

    /// <summary>The label, or the kind's name when it has none.</summary>
    public string DisplayLabel => string.IsNullOrWhiteSpace(Label) ? JobSubjectKinds.DisplayName(Kind) : Label;

    public JobSubject Clone() => new()
    {
        Id = Id,
        Kind = Kind,
        Label = Label,
        ImagePaths = [.. ImagePaths],
        Description = Description,
        SegmentIndexes = [.. SegmentIndexes]
    };
}
