namespace AIVideoStudio.Core.Services;

/// <summary>What a creative direction is derived from: a library style, or reference photos of a style.</summary>
public enum CreativeDirectionKind
{
    Style,
    ReferenceStyle,
}
