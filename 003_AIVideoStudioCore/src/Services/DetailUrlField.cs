namespace AIVideoStudio.Core.Services;

/// <summary>The product attribute that holds a garment's detail-page link.</summary>
public static class DetailUrlField
{
    public const string DisplayName = "详情链接";
}
