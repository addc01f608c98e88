namespace AIVideoStudio.Core.Services;

/// <summary>One photo of a product image group made in the product workspace.</summary>
public sealed class GarmentImageRecord
{
    public string GarmentId { get; set; } = "";
    public string Color { get; set; } = "";
    public string? LocalPath { get; set; }
    public string Note { get; set; } = "";
    public string ProductGroup { get; set; } = "";
    /// <summary>How many photos make one set of the product; 0 when not recorded.</summary>
    public int SetSize { get; set; }
}
