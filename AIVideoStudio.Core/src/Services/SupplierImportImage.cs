using System.Text.Json.Serialization;

namespace AIVideoStudio.Core.Services;

/// <summary>One file of a supplier's folder, as the import plan keeps it.</summary>
public sealed class SupplierImportImage
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Path { get; set; } = "";
    /// <summary>The file's size in bytes when it was scanned.</summary>
    public long Length { get; set; }
    /// <summary>PRODUCT_SOURCE, SIZE_CHART, COMPOSITION_LABEL, COLOR_COLLECTION, DETAIL, WEAR_REFERENCE, LOCAL_OUTPUT, OTHER; empty until classified.</summary>
    public string Kind { get; set; } = "";
    /// <summary>FRONT, BACK, MULTI or UNKNOWN; empty until classified.</summary>
    public string View { get; set; } = "";
    public string Color { get; set; } = "";
    /// <summary>AUTO (decided by the kind), CLOUD or LOCAL.</summary>
    public string StorageDisposition { get; set; } = "AUTO";
    public bool Selected { get; set; } = true;
    public string Description { get; set; } = "";
    public string Error { get; set; } = "";
    /// <summary>The record id the file got in the product once uploaded; empty before.</summary>
    public string UploadedId { get; set; } = "";
    /// <summary>The copy already kept on this machine for the product, when there is one.</summary>
    public string ExistingPath { get; set; } = "";
    /// <summary>The name the file is saved under in the product.</summary>
    public string OutputName { get; set; } = "";

    [JsonIgnore] public string FileName => System.IO.Path.GetFileName(Path);
    [JsonIgnore] public bool IsChart => Kind == "SIZE_CHART";
}
