namespace AIVideoStudio.App.ViewModels;

public sealed partial class MediaAssetViewModel
{
    /// <summary>A new file for the asset: what was read from the old one no longer holds.</summary>
    public void SetPath(string? path)
    {
        Errors = "";
        Info = null;
        Path = string.IsNullOrWhiteSpace(path) ? null : path;
    }

    /// <summary>The file's name, as the cloud is told it.</summary>
    public string Name => System.IO.Path.GetFileName(Path) ?? "";
}
