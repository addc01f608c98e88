namespace AIVideoStudio.Core.Services;

/// <summary>The detail templates that come with the app.</summary>
public static class DetailProductionTemplateCatalog
{
    public static DetailProductionTemplate Yep { get; } =
        new("yep-original-v1", "YEP 详情模板", "yep-original-v1", 4, 8, ["hero", "model", "detail"], true, true);

    /// <summary>Shows a "recommended outfits" block made of exactly two full-length looks.</summary>
    public static DetailProductionTemplate Hu { get; } =
        new("hu-original-v1", "HU 原创详情", "hu-original-v1", 2, 8, ["hero", "detail"], true, false);

    /// <summary>The Hu template with its bundled files in <paramref name="directory"/>.</summary>
    public static DetailProductionTemplate LoadBundledHu(string directory) => Hu with { TemplateDirectory = directory };

    /// <summary>Templates whose pages are filled from model analysis of the product folder.</summary>
    public static bool IsAnalysisTemplate(string? templateId) => templateId == Yep.Id || templateId == Hu.Id;

    internal static DetailProductionTemplate? ForLayout(string? layoutId) =>
        layoutId == Yep.LayoutId ? Yep : layoutId == Hu.LayoutId ? Hu : null;
}
