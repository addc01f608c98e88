namespace AIVideoStudio.App.ViewModels;

public partial class ComposerViewModel
{
    /// <summary>
    /// The style's accessories changed: a shoot in that style reads its companions again instead
    /// of the ones taken when it was chosen.
    /// </summary>
    public void ForgetSingleStyleMaterialGeneration(string styleId)
    {
        if (PhotoStyle is { } style && style.StyleId == styleId) PhotoStyle = style with { Companions = null };
    }
}
