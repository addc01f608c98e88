namespace AIVideoStudio.Core.Services;

/// <summary>What a photo job shoots: the product alone, on a model, or both; each picks its photo line set.</summary>
public enum PhotoCaptureMode
{
    Auto,
    Normal,
    Standard,
    Catalog,
    Model,
    ModelWorn,
    Both,
}
