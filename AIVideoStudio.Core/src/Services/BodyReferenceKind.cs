namespace AIVideoStudio.Core.Services;

/// <summary>What a style's photos offer as a body reference.</summary>
public enum BodyReferenceKind
{
    FullBody,
    HalfBody,
    Headless,
}
