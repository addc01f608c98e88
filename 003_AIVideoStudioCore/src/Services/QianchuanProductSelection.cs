namespace AIVideoStudio.Core.Services;

/// <summary>Which imported Qianchuan products start marked as the lot's main items.</summary>
public static class QianchuanProductSelection
{
    private static readonly string[] NotAProduct = ["补差", "差价", "运费", "邮费", "赠品", "福袋", "试用", "小样", "配件", "链接"];

    /// <summary>A listing whose title or name marks it as a filler (price difference, shipping, gift, sample, parts) is not.</summary>
    public static bool IsDefaultPrimary(string? title, string? name) =>
        !string.IsNullOrWhiteSpace(title)
        && !NotAProduct.Any(word => title.Contains(word, StringComparison.Ordinal) || (name ?? "").Contains(word, StringComparison.Ordinal));
}
