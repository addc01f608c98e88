// Stand-in for the video workflow steps the composer's workflow dialogs send beyond creating,
// choosing and recovering: analysing a draft again (its recommendations are made when next polled)
// and cancelling it.

namespace CloudStandIn;

internal static partial class VideoEndpoints
{
    public static void MapComposerPage(WebApplication app)
    {
        app.MapPost(Root + "/{id}/analyze", (string id) => Change(id, workflow =>
        {
            if (workflow["state"]?.GetValue<string>() is "cancelled") return "任务已取消。";
            workflow["state"] = "analyzing";
            workflow.Remove("selectedRecommendationId");
            return null;
        }));
        app.MapPost(Root + "/{id}/cancel", (string id) => Change(id, workflow =>
        {
            workflow["state"] = "cancelled";
            return null;
        }));
    }
}
