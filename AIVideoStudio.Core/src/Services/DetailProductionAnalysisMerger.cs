namespace AIVideoStudio.Core.Services;

/// <summary>Fills in what analysis left out from what the folder itself says.</summary>
public static class DetailProductionAnalysisMerger
{
    /// <summary>Facts without a product name take the folder's name, marked as coming from the folder.</summary>
    public static DetailProductionFacts WithFolderNameFallback(DetailProductionFacts facts, DetailProductionFolderInput input)
    {
        var name = Path.GetFileName(input.Folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)).Trim();
        if (facts.Field("product_name").Trim().Length > 0 || name.Length == 0) return facts;
        var fields = new Dictionary<string, DetailProductionValue>(facts.Fields, StringComparer.Ordinal)
        {
            ["product_name"] = new(name, [new DetailProductionEvidence("FOLDER", "商品文件夹名称")], false),
        };
        return facts with { Fields = fields, Missing = facts.Missing.Where(item => item != "product_name").ToArray() };
    }
}
