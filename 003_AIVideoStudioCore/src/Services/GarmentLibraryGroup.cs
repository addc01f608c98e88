namespace AIVideoStudio.Core.Services;

/// <summary>A group of product photos chosen together.</summary>
public sealed class GarmentLibraryGroup
{
    public List<GarmentImageRecord> Images { get; set; } = [];
}
