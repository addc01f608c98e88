// Stand-in for pricing a talking video again with the speech made for it: priced by the video's length,
// as its speech was when it was made, so an unchanged video keeps its quote.
using System.Text.Json;

namespace CloudStandIn;

internal static partial class VideoEndpoints
{
    public static void MapSpeechQuote(WebApplication app) =>
        app.MapPost(Root + "/speech/quotes", (JsonElement body) => Text(body, "text").Length == 0 ? Error(400, "文案为空。") : Results.Json(new
        {
            quote = Quote(Number(body, "durationSeconds")),
            resolvedModelName = Text(body, "executionBackend") is { Length: > 0 } backend ? backend : "cloud-default",
            targetLanguage = "zh-CN",
            outputType = "video",
        }));
}
