namespace AIVideoStudio.Core.Services;

/// <summary>A colour the product comes in, with the images that show it.</summary>
public sealed record DetailProductionColor(string Name, IReadOnlyList<string> ImageIds);
