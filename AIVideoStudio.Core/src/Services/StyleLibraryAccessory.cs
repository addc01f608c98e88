namespace AIVideoStudio.Core.Services;

/// <summary>
/// An entry of a public board's companion menu, or a library item shown as one: the kind says
/// what the entry is generated into (组合名, 风格, 版单, 附加图, 时刻图).
/// </summary>
public sealed class StyleLibraryAccessory
{
    public string Slug { get; init; } = "";
    public string Name { get; init; } = "";
    public string? Category { get; init; }
    public string CategoryLabel => StyleLibraryItem.CategoryLabel(Category ?? "");
    public string Description { get; init; } = "";
    public string ImageUrl { get; init; } = "";
    /// <summary>title, style, template, attachment or look.</summary>
    public string Kind { get; init; } = "";
    public bool IsTitle => Kind == "title";
    public bool IsStyle => Kind == "style";
    public bool IsTemplate => Kind == "template";
    public bool IsAttachment => Kind == "attachment";
    public bool IsLook => Kind == "look";

    /// <summary>Whether dropping this entry leaves a preview it shares with others in place.</summary>
    public bool KeepsPreview { get; internal set; }

    public void SuppressPreviewCleanupIfUnloaded() => KeepsPreview = true;
}
