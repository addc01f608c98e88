namespace AIVideoStudio.Core.Services;

/// <summary>The order of source photos for one main-image format; Source is "automatic" or "manual".</summary>
public sealed record DetailProductionMainImageOrder
{
    public DetailProductionMainImageOrder()
    {
    }

    /// <summary>An order as chosen in the editor: "manual" when it differs from the automatic one.</summary>
    public DetailProductionMainImageOrder(string size, IReadOnlyList<string> sourceFiles, bool changed)
    {
        Size = size;
        SourceFiles = sourceFiles;
        Source = changed ? "manual" : "automatic";
    }

    public string Size { get; init; } = "";
    public IReadOnlyList<string> SourceFiles { get; init; } = [];
    public string Source { get; init; } = "automatic";
}
