namespace AIVideoStudio.Core.Services;

/// <summary>Where imported files are staged by default.</summary>
public static class StagingMode
{
    /// <summary>With the product being edited, as its work in progress.</summary>
    public const string Garment = "GARMENT";
    public const string Cloud = "CLOUD";
    public const string Local = "LOCAL";
}
