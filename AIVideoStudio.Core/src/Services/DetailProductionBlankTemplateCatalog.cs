namespace AIVideoStudio.Core.Services;

/// <summary>The blank (pure white) detail template, which needs no product material and no analysis.</summary>
public static class DetailProductionBlankTemplateCatalog
{
    public const string Id = "blank-detail-v1";

    public static DetailProductionTemplate LoadBundled(string directory) =>
        new(Id, "空白详情（纯白）", Id, 0, 0, [], false, false) { TemplateDirectory = directory };
}
