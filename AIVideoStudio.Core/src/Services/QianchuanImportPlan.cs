namespace AIVideoStudio.Core.Services;

/// <summary>Turns picked Qianchuan products into a supplier import: each product's images downloaded into a folder of its own.</summary>
public static class QianchuanImportPlan
{
    /// <summary>One style per product that has at least one image, named and categorised as in the shop; the shop is the supplier.</summary>
    public static async Task<SupplierImportPlan> BuildAsync(HttpClient http, string folder, string shopName,
        IReadOnlyList<QianchuanProduct> products, Action<string>? log, CancellationToken ct)
    {
        var files = new List<string>();
        var byFolder = new Dictionary<string, QianchuanProduct>(StringComparer.OrdinalIgnoreCase);
        for (var index = 0; index < products.Count; index++)
        {
            var product = products[index];
            var name = SafeFolder(product.StyleNo.Length > 0 ? product.StyleNo : product.Id);
            if (!byFolder.TryAdd(name, product)) name = SafeFolder(name + "-" + product.Id);
            byFolder[name] = product;
            var urls = product.ImageUrls();
            for (var image = 0; image < urls.Count; image++)
            {
                log?.Invoke($"正在下载「{product.Name}」的图片 {image + 1}/{urls.Count}（第 {index + 1}/{products.Count} 款）…");
                if (await QianchuanImages.DownloadAsync(http, Path.Combine(folder, name), urls[image], image + 1, ct) is { } saved)
                    files.Add(saved.Path);
            }
        }
        var plan = SupplierImportPlan.FromFiles(files, (Action<string>?)null, ct);
        plan.Supplier = shopName;
        foreach (var style in plan.Styles)
            if (byFolder.TryGetValue(style.StyleNo, out var product))
            {
                style.Name = product.Name;
                style.Category = product.CategoryName ?? "";
            }
        return plan;
    }

    private static string SafeFolder(string value)
    {
        var text = new string(value.Select(c => char.IsLetterOrDigit(c) || c is '-' or '_' ? c : '-').ToArray()).Trim('-');
        return text.Length == 0 ? "product" : text[..Math.Min(text.Length, 60)];
    }
}
