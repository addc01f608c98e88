namespace AIVideoStudio.Core.Services;

public static partial class PrivateDetailTemplateStore
{
    /// <summary>Rewrites a listed template's template.json (its name and brand as edited).</summary>
    public static void Save(DetailProductionTemplate template) =>
        DetailProductionJson.Write(Path.Combine(DirectoryOf(template), "template.json"), template with { TemplateDirectory = null });

    /// <summary>Deletes a listed template with its pack images.</summary>
    public static void Delete(DetailProductionTemplate template) => Directory.Delete(DirectoryOf(template), true);

    private static string DirectoryOf(DetailProductionTemplate template) =>
        template.TemplateDirectory ?? throw new InvalidOperationException("不是已保存的私有模板：" + template.Id);
}
