// Stand-in for the video workflow steps the composer's workflow dialogs send beyond creating,
// choosing and recovering: analysing a draft again (its recommendations are made when next polled)
// and cancelling it. An analysis is taken from the balance at its quoted price.

namespace CloudStandIn;

internal static partial class VideoEndpoints
{
    public static void MapComposerPage(WebApplication app)
    {
        app.MapPost(Root + "/{id}/analyze", (HttpRequest request, string id) =>
        {
            IResult? refused = null;
            var changed = Change(id, workflow =>
            {
                if (workflow["state"]?.GetValue<string>() is "cancelled") return "任务已取消。";
                if ((refused = BillingEndpoints.Charge(request, AnalysisCent)) is not null) return "";
                workflow["state"] = "analyzing";
                workflow.Remove("selectedRecommendationId");
                return null;
            });
            return refused ?? changed;
        });
        app.MapPost(Root + "/{id}/cancel", (string id) => Change(id, workflow =>
        {
            workflow["state"] = "cancelled";
            return null;
        }));
    }
}
