namespace AIVideoStudio.Core.Services;

/// <summary>Options set once for many styles of a supplier import.</summary>
public sealed class SupplierImportBatchSettings
{
    public SupplierImportBatchScope Scope { get; set; }
    /// <summary>The supplier named on the products; empty to take it from the file names.</summary>
    public string Supplier { get; set; } = "";
    /// <summary>How the facts read from the supplier's files fill the product's own.</summary>
    public SkillFill FileSkill { get; set; }
    public bool EnableVisionFill { get; set; } = true;
    public SupplierImportBatchStaging Staging { get; set; }
    /// <summary>Save files under generated names (style number, view, season, category).</summary>
    public bool ApplyFilenames { get; set; }

    /// <summary>What the plan's batch options would do for the chosen scope and staging; null before any are set.</summary>
    public static string? Preview(SupplierImportPlan plan, SupplierImportBatchScope scope, string? styleNo, SupplierImportBatchStaging staging)
    {
        if (plan.BatchSettings is not { } settings) return null;
        var target = scope == SupplierImportBatchScope.SameGroup
            ? $"作用于同车间 {plan.Styles.Count(style => !style.Completed)} 款"
            : string.IsNullOrEmpty(styleNo) ? "未选择款号" : $"作用于款号 {styleNo}";
        var destination = staging switch
        {
            SupplierImportBatchStaging.Cloud => "图片统一上传云端",
            SupplierImportBatchStaging.Local => "图片统一保留本机",
            _ => "图片去向跟随默认",
        };
        var supplier = settings.Supplier.Length > 0 ? $"供应商「{settings.Supplier}」" : "供应商按文件名";
        return $"{target} · {destination} · {supplier}" + (settings.EnableVisionFill ? "" : " · 本次关闭图片识别")
            + (settings.ApplyFilenames ? " · 按规则生成文件名" : "");
    }
}
