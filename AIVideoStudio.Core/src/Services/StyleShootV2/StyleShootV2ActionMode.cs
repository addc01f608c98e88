namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>Poses follow the style's words only, or also the style's own photos as evidence.</summary>
public enum StyleShootV2ActionMode
{
    Natural,
    StyleReference,
}
