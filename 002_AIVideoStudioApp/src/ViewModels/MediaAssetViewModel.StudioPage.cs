namespace AIVideoStudio.App.ViewModels;

public sealed partial class MediaAssetViewModel
{
    public void SetPath(string? path) => this.Path = path;
}
