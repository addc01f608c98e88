// Stand-in for the cloud's detail-production services: the vision model that fills a product's
// facts, answering only against a held analysis charge with facts built from the request (the
// folder name, the documents' lines and the image file names); the account's detail brand settings
// with their logo; the detail template packs assigned to the account, of which it holds none; and the
// price of a detail page's layout (task kind detail-layout, held and settled through the billing
// ledger): 100 cents, what the page's fee dialog confirms.
using System.Text.Json;
using static CloudStandIn.AccountEndpoints;
using static CloudStandIn.BillingEndpoints;

namespace CloudStandIn;

internal static class DetailEndpoints
{
    /// <summary>The price of one call of <paramref name="taskKind"/>: a detail page's layout, else the per-call price.</summary>
    internal static int CallCent(string? taskKind) => taskKind == "detail-layout" ? 100 : PerCallCent;

    private sealed record AnalysisBody(long UsageId, string FolderName, List<ImageBody>? Images, List<DocumentBody>? Documents);
    private sealed record ImageBody(string ImageId, string FileName);
    private sealed record DocumentBody(string FileId, string Name, string Text);
    private sealed record BrandBody(double LogoX, double LogoY, int LogoHeight, string? FooterText, string MainBackground,
        string? LogoBase64, string? LogoContentType, bool RemoveLogo);
    private sealed record Brand(BrandBody Settings, byte[]? Logo, string? ContentType, long UpdatedAt);

    public static void Map(WebApplication app)
    {
        var book = AccountBook.Of(app);
        var ledger = Ledger.Of(app);
        var brands = new Dictionary<AccountBook.Identity, Brand>();
        app.MapPost("/api/detail/analyze", (HttpRequest request, AnalysisBody body) => book.Locked(() =>
        {
            if (book.Principal(request) is not { } who) return Fail(401, "请先登录。");
            if (!ledger.Usages.Any(usage => usage.Id == body.UsageId && usage.Who.Account == who.Account && usage.Status == "running"))
                return Fail(402, "分析费用尚未预扣。");
            return Results.Json(new { content = JsonSerializer.Serialize(Facts(body), JsonSerializerOptions.Web) });
        }));
        app.MapGet("/api/detail/brand-settings", (HttpRequest request) => book.Locked(() =>
            book.Principal(request) is not { } who ? Fail(401, "请先登录。")
            : brands.TryGetValue(who.Identity, out var brand) ? Results.Json(Info(brand)) : Results.NoContent()));
        app.MapGet("/api/detail/brand-settings/logo", (HttpRequest request) => book.Locked(() =>
            book.Principal(request) is not { } who ? Fail(401, "请先登录。")
            : brands.TryGetValue(who.Identity, out var brand) && brand.Logo is { } logo ? Results.File(logo, brand.ContentType) : Fail(404, "没有 Logo。")));
        app.MapPut("/api/detail/brand-settings", (HttpRequest request, BrandBody body) => book.Locked(() =>
        {
            if (book.Principal(request) is not { } who) return Fail(401, "请先登录。");
            brands.TryGetValue(who.Identity, out var earlier);
            var logo = body.LogoBase64 is { } encoded ? Convert.FromBase64String(encoded) : body.RemoveLogo ? null : earlier?.Logo;
            var brand = new Brand(body with { LogoBase64 = null }, logo, body.LogoBase64 is null ? earlier?.ContentType : body.LogoContentType,
                DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            brands[who.Identity] = brand;
            return Results.Json(Info(brand));
        }));
        app.MapGet("/api/detail/template-packs", (HttpRequest request) => book.Locked(() =>
            book.Principal(request) is null ? Fail(401, "请先登录。") : Results.Json(Array.Empty<object>())));
    }

    private static object Info(Brand brand) => new
    {
        brand.Settings.LogoX, brand.Settings.LogoY, brand.Settings.LogoHeight, brand.Settings.FooterText, brand.Settings.MainBackground, brand.UpdatedAt,
        logo = brand.Logo is null ? null : new { sha256 = Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(brand.Logo)), contentType = brand.ContentType },
    };

    /// <summary>
    /// Facts as the model would give them, read off the request: the folder names the product, a
    /// line "尺码,…" starts the size table, "成分：…" and "品类：…" lines fill those fields, the other
    /// document lines are selling points, and file names say what each image shows.
    /// </summary>
    private static object Facts(AnalysisBody body)
    {
        static object Value(string text, string source) => new { value = text, evidence = new[] { new { source, text } } };
        var fields = new Dictionary<string, object> { ["product_name"] = Value(body.FolderName, "FOLDER") };
        var points = new List<string>();
        var sizeTable = new List<object>();
        foreach (var document in body.Documents ?? [])
        {
            string[]? header = null;
            foreach (var line in document.Text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var cells = line.Split(line.Contains('\t') ? '\t' : ',', StringSplitOptions.TrimEntries);
                if (cells.Length > 1 && cells[0] is "尺码" or "size") { header = cells; continue; }
                if (header is not null && cells.Length == header.Length)
                {
                    sizeTable.Add(new
                    {
                        size = Value(cells[0], document.FileId),
                        measurements = header.Skip(1).Zip(cells.Skip(1)).ToDictionary(pair => pair.First, pair => Value(pair.Second, document.FileId)),
                    });
                    continue;
                }
                header = null;
                var labelled = line.Split(['：', ':'], 2, StringSplitOptions.TrimEntries);
                if (labelled.Length == 2 && labelled[0] is "成分" or "面料成分") fields["composition"] = Value(labelled[1], document.FileId);
                else if (labelled.Length == 2 && labelled[0] == "品类") fields["category_candidate"] = Value(labelled[1], document.FileId);
                else if (points.Count < 5) points.Add(line.TrimStart('-', '·', '*', ' '));
            }
        }
        if (points.Count > 0) fields["selling_points"] = Value(string.Join("\n", points), body.Documents![0].FileId);
        var heroGiven = false;
        var roles = (body.Images ?? []).Select((image, index) =>
        {
            var name = image.FileName.ToLowerInvariant();
            var role = name.Contains("model") || name.Contains("模特") ? "model"
                : name.Contains("detail") || name.Contains("细节") ? "detail"
                : name.Contains("look") || name.Contains("搭配") ? "look"
                : name.Contains("size") || name.Contains("尺码") ? "size_chart"
                : !heroGiven ? "hero" : "other";
            heroGiven |= role == "hero";
            return new { imageId = image.ImageId, role, order = index + 1, colorName = (string?)null, evidence = "文件名：" + image.FileName };
        }).ToArray();
        return new { fields, sizeTable, colors = Array.Empty<object>(), imageRoles = roles, missing = Array.Empty<string>(), conflicts = Array.Empty<object>() };
    }
}
