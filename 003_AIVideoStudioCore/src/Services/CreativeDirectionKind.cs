namespace AIVideoStudio.Core.Services;

/// <summary>What a creative direction is derived from: a library style, reference photos of a style, or the catalog product alone.</summary>
public enum CreativeDirectionKind
{
    Style,
    ReferenceStyle,
    Catalog,
}
