namespace AIVideoStudio.Core.Services;

/// <summary>The price the user confirms for a new V4 analysis of a style.</summary>
public static class StyleAnalysisV4Quote
{
    public static int ConfirmedPrice(StyleLibraryStyle style) => style.AnalysisPriceCent;
}
