namespace AIVideoStudio.Core.Services;

/// <summary>
/// How the target images of one shoot relate. The modes up to SeparateModels can be shot in one
/// style shoot; Unsupported is a set whose intent cannot be met (unrelated products, say).
/// </summary>
public enum TargetSetMode
{
    /// <summary>All images show the same product or outfit.</summary>
    MatchIdentities,
    /// <summary>One image is a worn look that supplies the rest of the outfit.</summary>
    OutfitFromLook,
    /// <summary>The product is shown on different people; the other images are evidence of it.</summary>
    SeparateModels,
    Unsupported,
}
