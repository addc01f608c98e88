using AppServices = AIVideoStudio.App.Services;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The price of the photo director's planning for a batch, from the signed-in account's billing: one
/// call for each photo it plans and one for each reference photo it reads (a second one when the person
/// is taken from each reference as well).
/// </summary>
public static class PhotoDirectorPricing
{
    private const string ProviderId = "aiimage-director";
    private const string ModelId = "photo-director";

    public static async Task<int> QuoteAsync(int units, int photosPerUnit, int references,
        ModelPhotoIdentitySource identitySource, CancellationToken cancellationToken)
    {
        var billing = AppServices.Billing ?? throw new InvalidOperationException("请先登录云端账号，再查询摄影导演费用。");
        var price = await billing.GetUnitPriceAsync(ProviderId, ModelId, cancellationToken, "");
        var referenceReads = identitySource == ModelPhotoIdentitySource.PerReference ? 2 * references : references;
        return price.CostFor(Math.Max(0, units) * Math.Max(1, photosPerUnit) + referenceReads);
    }
}
