namespace AIVideoStudio.App.ViewModels;

public sealed partial class StudioStyleTile
{
    /// <summary>A tile can go into a shoot when it is not being prepared and the composer holds target images.</summary>
    public bool IsReady(ComposerViewModel composer) => !IsBusy && composer.AllImagePaths.Count > 0;
}
