namespace AIVideoStudio.Core.Services;

/// <summary>A file sent along with an analysis prompt, introduced to the model by <see cref="Label"/> (such as "@Image1 身份照").</summary>
public sealed record AnalysisMedia(string Kind, string Path, string Label)
{
    public static AnalysisMedia Image(string path, string label) => new("image", path, label);
}
