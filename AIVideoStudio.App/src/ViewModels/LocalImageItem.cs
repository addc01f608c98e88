namespace AIVideoStudio.App.ViewModels;

/// <summary>A picked local image in one of the composer's lists, or the list's trailing add tile.</summary>
public sealed class LocalImageItem
{
    public LocalImageItem(string? path, bool isAddPlaceholder = false)
    {
        Path = path;
        IsAddPlaceholder = isAddPlaceholder;
    }

    public static LocalImageItem AddPlaceholder() => new(null, true);

    public string? Path { get; }
    public bool IsAddPlaceholder { get; }
    public string PreviewPath => Path ?? "";
    public string FileName => System.IO.Path.GetFileName(Path) ?? "";
}
