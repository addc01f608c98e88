using System.Text.Json;
using System.Text.Json.Serialization;

namespace AIVideoStudio.Core.Services;

/// <summary>One product of a supplier import: its style number, the facts read for it and its files.</summary>
public sealed class SupplierImportStyle
{
    public string StyleNo { get; set; } = "";
    public string Name { get; set; } = "";
    public string Category { get; set; } = "";
    /// <summary>The product the style is saved to; empty for a new product.</summary>
    public string ProductId { get; set; } = "";
    /// <summary>NEW, or MERGE into <see cref="ProductId"/>.</summary>
    public string ImportMode { get; set; } = "NEW";
    public string CloudState { get; set; } = "";
    public JsonElement? MergePreview { get; set; }
    public string MergeContext { get; set; } = "";
    public bool Selected { get; set; } = true;
    public bool Analyzed { get; set; }
    public bool Completed { get; set; }
    public string Error { get; set; } = "";
    /// <summary>UPPER, LOWER or FULL_BODY.</summary>
    public string TargetScope { get; set; } = "UPPER";
    public string Composition { get; set; } = "";
    public string Fit { get; set; } = "";
    public string Length { get; set; } = "";
    public string Features { get; set; } = "";
    public string Summary { get; set; } = "";
    public string SizeChartId { get; set; } = "";
    /// <summary>The product sheet the facts were read from, when there was one.</summary>
    public string DocumentSource { get; set; } = "";
    public string ChinaZoneType { get; set; } = "";
    public string ProductCode { get; set; } = "";
    public string ThemeZh { get; set; } = "";
    public List<string> Warnings { get; set; } = [];
    public List<SupplierImportImage> Images { get; set; } = [];

    [JsonIgnore] public string DisplayName => Name.Length > 0 ? Name : StyleNo;
}
