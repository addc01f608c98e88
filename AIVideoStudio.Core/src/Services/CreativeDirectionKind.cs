namespace AIVideoStudio.Core.Services;

/// <summary>What a creative direction is derived from: a library style, reference photos of a style, or a catalog look.</summary>
public enum CreativeDirectionKind
{
    Style,
    ReferenceStyle,
    Catalog,
}
