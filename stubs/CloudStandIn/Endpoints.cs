// Stand-in: maps every domain's endpoints of the cloud backend.
namespace CloudStandIn;

internal static class Endpoints
{
    public static void Map(WebApplication app)
    {
        UpdateEndpoints.Map(app);
        AccountEndpoints.Map(app);
        BillingEndpoints.Map(app);
        ManagementEndpoints.Map(app);
        GarmentEndpoints.Map(app);
        CatalogEndpoints.Map(app);
        ModelEndpoints.Map(app);
        VisionEndpoints.Map(app);
        StyleEndpoints.Map(app);
        DetailEndpoints.Map(app);
        PrintEndpoints.Map(app);
        StyleMatchEndpoints.Map(app);
        BuyerShowEndpoints.Map(app);
        QianchuanEndpoints.Map(app);
        DouyinEndpoints.Map(app);
        GenerationEndpoints.Map(app);
        VideoEndpoints.Map(app);
        VideoEndpoints.MapComposerPage(app);
        VideoEndpoints.MapSpeechQuote(app);
        OutfitEndpoints.Map(app);
        ProductVideoEndpoints.Map(app);
        OotdVideoEndpoints.Map(app);
        ActionLibraryEndpoints.Map(app);
    }
}
