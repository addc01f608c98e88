namespace AIVideoStudio.Core.Services;

/// <summary>The product video flows the video workflow service knows.</summary>
public static class ProductFlowKind
{
    /// <summary>A talking video whose speech is replaced.</summary>
    public const string Speech = "speech";
}
