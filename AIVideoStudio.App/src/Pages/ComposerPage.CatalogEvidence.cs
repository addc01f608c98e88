using AIVideoStudio.Core.Services;
using static AIVideoStudio.App.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    /// <summary>
    /// What the catalog knows of the garment a shoot wears: its attributes as one line, its size
    /// chart and its facts (category, colours, fit, length). Nothing without a catalog source or a
    /// signed-in account, or when the catalog cannot be read; the shoot then goes on from the images.
    /// </summary>
    private static async Task<(string? Text, ProductFitEvidence? Fit, BuyerShowProductFacts? Facts)> LoadCatalogEvidenceAsync(
        CatalogGenerationSource? source, CancellationToken cancellationToken)
    {
        if (source is null || string.IsNullOrWhiteSpace(Settings.CloudAccountToken)) return default;
        try
        {
            var client = new CloudGarmentClient(Services.HttpClient,
                CloudEndpointConfiguration.RequireConfiguredBaseUrl(Settings.CloudBaseUrl), Settings.CloudAccountToken);
            var text = await ProductAttributeEvidence.LoadAsync(client, source.GarmentId, source.ColorName, Logger.Write, cancellationToken);
            var attributes = await client.GetAttributesAsync(source.GarmentId, cancellationToken);
            return (text, ProductFitEvidence.FromAttributes(attributes), BuyerShowProductFacts.FromAttributes(attributes, source.ColorName));
        }
        catch (HttpRequestException error)
        {
            Logger.Write("商品事实读取失败，按图片继续：" + error.Message);
            return default;
        }
    }
}
