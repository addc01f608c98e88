using System.Diagnostics;
using System.Net.Http.Headers;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using Windows.Storage.Streams;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using DrawingColor = System.Drawing.Color;
using DrawingRect = System.Drawing.Rectangle;
using DrawingSize = System.Drawing.Size;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage
{
    private void UpdateActions()
    {
        if (AddFoldersButton == null) return;
        SyncSelectAll();
        if (CompactButton != null)
            CompactButton.Content = _compactList ? "详细显示" : "紧凑显示";
        // Adding folders and starting paid runs require the signed-in account to still match the
        // scope the page was filled under; clearing stays allowed so the user can reset after an
        // account switch.
        bool accountOk = CurrentAccountScope() == _accountScope;
        AddFoldersButton.IsEnabled = !_busy && accountOk;
        ClearButton.IsEnabled = !_busy;
        ApplyTemplateButton.IsEnabled = !_busy && _products.Any(p => p.Selected?.IsChecked == true);
        var selectedProducts = _products.Where(p => p.Selected?.IsChecked == true).ToArray();
        var eligibleProducts = selectedProducts.Where(p => IsDetailTemplateId(p.TemplateId)).ToArray();
        bool quotingEligible = _quotePreparing && eligibleProducts.Length > 0;
        // Running needs every eligible product to have complete input, facts and no missing
        // requirements; one unresolved product keeps the run button disabled.
        bool allQuoted = eligibleProducts.Length > 0 && eligibleProducts.All(product => product.Input is { IsComplete: true } && product.Facts != null &&
            product.MissingRequirements.Count == 0);
        // Batch identify has work only when some eligible product has complete input and either
        // lacks usable facts or still misses requirements.
        bool hasReadyInput = eligibleProducts.Any(product => product.Input is { IsComplete: true } &&
            (!HasUsableManualFacts(product) || product.MissingRequirements.Count > 0));
        // A product counts as settled once it has either a preparation or a quote error, so batch
        // identify waits until every eligible product has finished or failed.
        bool allRecognitionSettled = eligibleProducts.All(product => product.Preparation != null || product.QuoteError != null);
        bool hasBlankSelected = selectedProducts.Any(product => product.TemplateId == "blank-detail-v1");
        // With no products yet, the batch picker's template decides whether the page offers a free
        // blank export.
        bool hasBlankByDefault = _products.Count == 0 && (BatchTemplatePicker.SelectedItem as ComboBoxItem)?.Tag as string ==
            "blank-detail-v1";
        int eligibleCount = eligibleProducts.Length;
        // A selection made up only of blank-template products needs no analysis and no fee, so it
        // is treated like the empty-page blank default.
        bool onlyBlank = eligibleCount == 0 && hasBlankSelected;
        // The flat fee is 100 cents per eligible detail product, so 3 selected detail-template
        // products show ¥3.00 on the run button, independent of the cloud quote.
        int flatFeeCent = eligibleCount * 100;
        // Products with usable manual facts are left out of the quoted total; only those priced by
        // cloud analysis add their quote.
        int quotedTotalCent = eligibleProducts
            .Where(product => !HasUsableManualFacts(product))
            .Sum(product => product.Preparation?.Quote.TotalCent ?? 0);
        FeeCapText.Text = hasBlankByDefault || onlyBlank
            ? "空白详情 · 免费"
            : "详情页 ¥1.00/款 · 主图免费";
        int incompleteCount = eligibleProducts.Count(product => product.MissingRequirements.Count > 0);
        int reviewCount = eligibleProducts.Count(product =>
            product.Facts == null || !HasUsableManualFacts(product));
        // The checks are ordered: blank first, then nothing selected, quoting in progress, fully
        // quoted, and finally settled-but-incomplete, which shows the larger of the review and
        // incomplete counts.
        string priceNote = (hasBlankByDefault || onlyBlank) ? "分析报价：无需分析" :
            eligibleCount == 0 ? "分析报价：选择商品后获取" :
            quotingEligible ? "分析报价：获取中…" :
            allQuoted ? $"分析报价：¥{quotedTotalCent / 100.0m:F2}（{eligibleCount} 款，云端实时）" :
            allRecognitionSettled ? $"先识别/补齐资料（{Math.Max(reviewCount, incompleteCount)} 款）" : "分析报价：待获取或需重试";
        PriceNoteText.Text = priceNote + (incompleteCount > 0 ? $" · {incompleteCount} 款资料待补充" : string.Empty);
        RunButton.Content = hasBlankByDefault || onlyBlank ? "导出空白详情 · 免费" :
            eligibleCount == 0 ? "批量生成详情 + 主图" :
            $"批量生成详情 + 主图 · {eligibleCount} 款 ¥{flatFeeCent / 100.0m:F2}";
        // A paid run needs every eligible product quoted; a blank-only run is allowed without any
        // quote.
        RunButton.IsEnabled = !_busy && accountOk && (hasBlankByDefault || onlyBlank || (eligibleCount > 0 && allQuoted));
        IdentifyBatchButton.Content = eligibleCount == 0 ? "识别选中资料" :
            eligibleProducts.Any(product => HasUsableManualFacts(product)) && hasReadyInput ? $"重新识别选中资料 · {eligibleCount} 款" :
            $"识别选中资料 · {eligibleCount} 款";
        IdentifyBatchButton.IsEnabled = !_busy && accountOk && !quotingEligible && allRecognitionSettled && hasReadyInput;
        int overLimitBatchCount = eligibleProducts.Count(product => product.Facts != null && HasOverLimitRoles(product.Facts, TemplateFor(product.TemplateId)));
        TrimBatchButton.Content = overLimitBatchCount > 0 ? $"批量处理超限 · {overLimitBatchCount} 款" : "批量处理超限";
        TrimBatchButton.IsEnabled = !_busy && accountOk && overLimitBatchCount > 0;
        BatchTemplatePicker.IsEnabled = !_busy;
        ResumeButton.IsEnabled = !_busy && accountOk;
        if (BrandSettingsButton != null) BrandSettingsButton.IsEnabled = !_busy && !_quotePreparing;
        if (MainImageSettingsButton != null) MainImageSettingsButton.IsEnabled = !_busy && !_quotePreparing;
        foreach (var product in _products)
        {
            if (product.Selected != null) product.Selected.IsEnabled = !_busy;
            if (product.TemplatePicker != null) product.TemplatePicker.IsEnabled = !_busy;
            bool blankDetail = product.TemplateId == "blank-detail-v1";
            var template = blankDetail ? null : TemplateFor(product.TemplateId);
            bool supportsMain = template?.SupportsMainImages == true;
            bool inputReady = product.Input is { IsComplete: true };
            bool hasUsableFacts = !blankDetail && inputReady && HasUsableManualFacts(product);
            int missing = product.MissingRequirements.Count;
            // Blank-template products can always be produced; others need usable facts from
            // complete input and zero missing requirements.
            bool canProduceDetail = blankDetail || (hasUsableFacts && missing == 0);
            bool reviewFacts = !blankDetail && inputReady && !hasUsableFacts;
            if (product.GenerateButton != null)
            {
                product.GenerateButton.Visibility = canProduceDetail ? Visibility.Visible : Visibility.Collapsed;
                product.GenerateButton.IsEnabled = canProduceDetail && !_busy && !_quotePreparing && accountOk;
            }
            if (product.DetailOnlyButton != null)
            {
                product.DetailOnlyButton.Visibility = canProduceDetail ? Visibility.Visible : Visibility.Collapsed;
                product.DetailOnlyButton.IsEnabled = canProduceDetail && !_busy && !_quotePreparing && accountOk;
            }
            if (product.ManualButton != null)
            {
                // Manual entry is offered only while no facts exist; once facts are present the
                // edit button takes over.
                bool manual = product.Facts == null && inputReady && !blankDetail;
                product.ManualButton.Visibility = manual ? Visibility.Visible : Visibility.Collapsed;
                product.ManualButton.IsEnabled = manual && !_busy && !_quotePreparing && accountOk;
            }
            if (product.IdentifyButton != null)
            {
                bool showIdentify = reviewFacts;
                product.IdentifyButton.Visibility = showIdentify ? Visibility.Visible : Visibility.Collapsed;
                product.IdentifyButton.Content = product.LastRunFailed ? "重试识别" : "识别资料";
                product.IdentifyButton.IsEnabled = showIdentify && !_busy && !_quotePreparing && accountOk;
            }
            if (product.SupplementButton != null)
                product.SupplementButton.IsEnabled = !_busy && !_quotePreparing && accountOk && !blankDetail && missing > 0;
            if (product.EditFactsButton != null)
            {
                // Detail roles are capped at 4; the look cap comes from the template, with 4 used
                // when no template applies.
                bool roleCountOver = product.Facts != null && (
                    product.Facts.ImageRoles.Count(role => IsDetailRole(role.Role)) > 4 ||
                    product.Facts.ImageRoles.Count(role => role.Role == "look") > (template == null ? 4 : DetailProductionAutomaticRecipeBuilder.TemplateLookLimit(template)));
                product.EditFactsButton.Visibility = hasUsableFacts ? Visibility.Visible : Visibility.Collapsed;
                product.EditFactsButton.Content = roleCountOver ? "处理超限" : missing > 0 ? "手动补齐" : "修改资料";
                ToolTipService.SetToolTip(product.EditFactsButton, new ToolTip
                {
                    Content = roleCountOver
                        ? "发现细节/搭配超过 " + (template?.Name ?? product.TemplateId) + " 上限：可以自动整理，或手动选择要改的图片。"
                        : "核对并修改商品名称、成分、尺码表或图片角色；保存后重新报价并重试。"
                });
                product.EditFactsButton.IsEnabled = hasUsableFacts && !_busy && !_quotePreparing && accountOk;
            }
            if (product.MainButton != null)
            {
                product.MainButton.Visibility = hasUsableFacts && supportsMain ? Visibility.Visible : Visibility.Collapsed;
                product.MainButton.IsEnabled = hasUsableFacts && supportsMain && !_busy && !_quotePreparing && accountOk;
            }
            if (product.MainOrderButton != null)
                product.MainOrderButton.IsEnabled = hasUsableFacts && supportsMain && !_busy && !_quotePreparing && accountOk;
            if (product.AutoListingButton != null)
                product.AutoListingButton.IsEnabled = hasUsableFacts && !_busy && !_quotePreparing && accountOk &&
                    (product.LastOutput != null || product.MainImages.Count > 0);
            if (product.PreviewButton != null)
            {
                bool hasPreviewableOutput = product.LastOutput != null || product.MainImages.Count > 0;
                product.PreviewButton.Visibility = hasPreviewableOutput ? Visibility.Visible : Visibility.Collapsed;
                product.PreviewButton.IsEnabled = !_busy && (product.LastOutput != null || product.MainImages.Count > 0);
            }
            if (product.OpenFolderButton != null)
                product.OpenFolderButton.IsEnabled = !_busy && !string.IsNullOrWhiteSpace(product.OutputDirectory);
            if (product.OpenZipButton != null)
                product.OpenZipButton.IsEnabled = !_busy && !string.IsNullOrWhiteSpace(product.ArchivePath);
            if (product.RescanButton != null)
            {
                // Rescan shows for folders whose input is incomplete or whose scan recorded an
                // error.
                bool problemFolder = !inputReady || product.ScanError != null;
                product.RescanButton.Visibility = problemFolder ? Visibility.Visible : Visibility.Collapsed;
                product.RescanButton.IsEnabled = !_busy && !_quotePreparing && accountOk;
            }
        }
    }

    /// <summary>
    /// The analysis service is built once and cached; later calls reuse it even if settings change,
    /// though the settings provider is read on each use.
    /// </summary>
    private DetailProductionAnalysisService AnalysisService()
    {
        if (_analysis != null) return _analysis;
        // A configured but unavailable fixture throws instead of falling through to the online
        // model and billing.
        if (AutomaticFixtureConfiguredButUnavailable())
            throw new InvalidOperationException("隔离模拟模型fixture未通过数据根校验；没有回退到在线模型或计费服务。");
        Func<AppSettings> analysisSettingsProvider = AnalysisSettingsForService;
        var fixture = AutomaticFixture;
        _analysis = new DetailProductionAnalysisService(
            analysisSettingsProvider,
            Path.Combine(AppPaths.RootDirectory, "detail-production", "analysis"),
            snapshot => fixture?.CreateBillingSession(snapshot) ?? new CloudDetailProductionBillingSession(
                Services.HttpClient, () => snapshot, Services.Logger.Write),
            fixture?.ModelCaller ?? new VisionDetailProductionModelCaller(Services.HttpClient, Services.Logger.Write),
            Services.Logger.Write,
            Path.Combine(AppContext.BaseDirectory, "Assets", "DetailProductionSkills", "product-detail-fill", "SKILL.md"),
            Path.Combine(AppContext.BaseDirectory, "Assets", "DetailProductionTemplates", "yep-original-v1"),
            FindTemplate);
        return _analysis;
    }

    private AppSettings AnalysisSettingsForService() => AutomaticFixture?.CreateIsolatedSettings() ?? Services.Settings;
    private string AnalysisAccountScopeOrEmpty()
    {
        // Any failure while reading the scope yields an empty string rather than propagating.
        try { return AnalysisAccountScope(); } catch { return string.Empty; }
    }

    private string AnalysisAccountScope() => DetailProductionAnalysisService.GetAccountScope(AnalysisSettingsForService());
    private string CurrentAccountScope()
    {
        string current = DetailProductionAnalysisService.GetAccountScope(Services.Settings);
        // An empty scope maps to "local" so signed-out use still compares equal to a page filled
        // while signed out.
        return string.IsNullOrEmpty(current) ? "local" : current;
    }

    private bool CanUseCurrentAccount()
    {
        if (CurrentAccountScope() == _accountScope) return true;
        PageStatus.Text = "账号已切换，请清空本页并重新添加商品文件夹。";
        return false;
    }

    private static string FormatWaitingStatus(ProductState state, string prefix)
        => state.MissingRequirements.Count == 0
            ? prefix
            : $"{prefix}（{state.MissingRequirements.Count} 项待补齐，请按下方清单处理）";

    private static string ProductOutputRoot()
    {
        // The override output root applies only when the data-root variable is set, fully
        // qualified and resolves to the app's own root, compared case-insensitively; otherwise the
        // normal output directory is used.
        string? configured = Environment.GetEnvironmentVariable("AIVIDEO_DETAIL_PRODUCTION_AUTOMATIC_OUTPUT");
        if (string.IsNullOrWhiteSpace(configured)) return Services.ResolveOutputDirectory();
        string? configuredRoot = Environment.GetEnvironmentVariable("AIVIDEO_DATA_ROOT");
        if (string.IsNullOrWhiteSpace(configuredRoot) || !Path.IsPathFullyQualified(configuredRoot) ||
            !string.Equals(Path.GetFullPath(configuredRoot), Path.GetFullPath(AppPaths.RootDirectory), StringComparison.OrdinalIgnoreCase))
            return Services.ResolveOutputDirectory();
        return Path.GetFullPath(configured);
    }

    private static string OutputDirectoryFor(string folder)
    {
        // The suffix is the first 10 hex characters of SHA-256 over the upper-cased full path, so
        // two folders with the same name get separate output directories and case differences in
        // the path map to the same one.
        string hash = Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(
            Path.GetFullPath(folder).ToUpperInvariant()))).ToLowerInvariant()[..10];
        return Path.Combine(ProductOutputRoot(), "详情制作", SafeComponent(new DirectoryInfo(folder).Name) + "-" + hash);
    }

    private static string SafeComponent(string value)
    {
        // Invalid file-name and control characters become underscores, and an empty or whitespace
        // name becomes the default product name.
        string name = new((string.IsNullOrWhiteSpace(value) ? "商品" : value)
            .Select(ch => Path.GetInvalidFileNameChars().Contains(ch) || char.IsControl(ch) ? '_' : ch).ToArray());
        // Leading and trailing spaces and dots are trimmed, then the name is cut to 80 characters.
        name = name.Trim(' ', '.');
        return name.Length <= 80 ? name : name[..80];
    }

    // A second copy of OpenOutputAsync (DetailProductionPage.xaml.shell.cs), which opens a folder or file through the launcher and is built.
#if false
    private static Task OpenOutputShellAsync(string path)
        => Task.Run(() => Process.Start(new ProcessStartInfo(path) { UseShellExecute = true })?.Dispose());
#endif

    private static readonly string[] AutoListingOriginalRoles =
    [
        "hero", "model", "look", "fabric", "hood", "zipper", "edge", "other"
    ];
    private static readonly (string Name, string Label)[] FactsTextFields =
    [
        ("product_name", "商品名称"), ("category", "品类名称（自动上架）"), ("product_code", "款号"), ("composition", "面料成分"), ("filling_composition", "填充物成分"),
        ("selling_points", "卖点"), ("detail_features", "商品特点"), ("size_unit", "尺码单位（如 cm）")
    ];
    private static readonly (string Role, string Label)[] ImageRoleOptions =
    [
        ("hero", "主图"), ("color", "颜色"), ("look", "搭配"), ("detail", "细节"), ("model", "模特"), ("fabric", "面料"),
        ("hood", "帽型"), ("zipper", "拉链"), ("edge", "边缘"), ("size_chart", "尺码参考"), ("hangtag", "吊牌/洗唛"), ("other", "其他资料")
    ];
    private static readonly HashSet<string> MainImageExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".jpg", ".jpeg", ".png", ".webp", ".bmp"
    };
    private static readonly string[] DefaultSectionOrder =
    [
        "hero", "details", "looks", "info", "size", "model_info", "gallery"
    ];
}
