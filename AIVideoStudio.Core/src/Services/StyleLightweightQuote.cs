namespace AIVideoStudio.Core.Services;

/// <summary>The price the user confirms for a new lightweight analysis of a style.</summary>
public static class StyleLightweightQuote
{
    public static int ConfirmedPrice(StyleLibraryStyle style) =>
        style.LightweightAnalysisPriceCent ?? throw new InvalidOperationException("轻量分析服务尚未启用，请更新服务后再确认费用。");
}
