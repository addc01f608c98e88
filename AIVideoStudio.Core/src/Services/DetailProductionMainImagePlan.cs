namespace AIVideoStudio.Core.Services;

/// <summary>The photo order of each main-image format: the saved manual order where there is one, else the automatic one.</summary>
public static class DetailProductionMainImagePlan
{
    /// <summary>
    /// One order per format, with paths relative to the product folder. A saved order keeps its
    /// photos that are still sources, and only those: photos the editor left out stay out. A format
    /// without one follows <paramref name="listOrder"/> (主图设置's list order, indexes of the sources).
    /// </summary>
    public static IReadOnlyList<DetailProductionMainImageOrder> Build(DetailProductionFacts facts, DetailProductionFolderInput input, IReadOnlyList<string> sourceFiles, int[]? listOrder = null)
    {
        var relative = sourceFiles.Select(path => Path.GetRelativePath(input.Folder, path).Replace('\\', '/')).ToArray();
        if (listOrder?.Length == relative.Length) relative = listOrder.Select(index => relative[index]).ToArray();
        return MainImageComposer.OutputSizes.Select(size =>
        {
            var saved = facts.MainImageOrders?.FirstOrDefault(order => string.Equals(order.Size, size.Key, StringComparison.OrdinalIgnoreCase));
            if (saved is null) return new DetailProductionMainImageOrder { Size = size.Key, SourceFiles = relative, Source = "automatic" };
            var kept = saved.SourceFiles.Where(file => relative.Contains(file, StringComparer.OrdinalIgnoreCase)).ToArray();
            return new DetailProductionMainImageOrder
            {
                Size = size.Key,
                SourceFiles = kept,
                Source = saved.Source,
            };
        }).ToArray();
    }

    /// <summary>The orders the composer follows, with absolute paths.</summary>
    public static IReadOnlyList<DetailProductionMainImageOrder> ComposeOrders(DetailProductionFacts facts, DetailProductionFolderInput input, IReadOnlyList<string> sources, int[]? listOrder = null) =>
        Build(facts, input, sources, listOrder).Select(order => order with
        {
            SourceFiles = order.SourceFiles.Select(file => DetailProductionMainImageSources.Absolute(input, file)).ToArray(),
        }).ToArray();
}
