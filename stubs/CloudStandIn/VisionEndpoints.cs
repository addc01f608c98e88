// Stand-in for the vision language model behind the analysis routes (an OpenAI-style chat endpoint), and
// for the list of those routes that billing hands out. The answer is built from the request: an outfit author's
// plan for its products and shots, else the model, the images and their labels, and the request text. A test
// may queue failures (an HTTP status and message), or the model's own answers, that the next calls answer with.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CloudStandIn;

internal static class VisionEndpoints
{
    private sealed record Failure(int Status, string Message, int Times);
    private sealed record Answer(string Content);

    /// <summary>
    /// An outfit author's plan for the request's data: the target products worn (a frozen outfit's own pieces stand),
    /// a person when one is to be generated, and the asked number of shots.
    /// </summary>
    private static JsonObject OutfitPlan(JsonNode data, JsonArray products, int shots) => new()
    {
        ["summary"] = $"{products.Count} 件商品的整套搭配",
        ["pieces"] = new JsonArray([.. products.Where(p => p?["target"]?.GetValue<bool>() == true).Select(p => (JsonNode)new JsonObject
        {
            ["product_id"] = p!["id"]?.ToString(), ["role"] = "upper", ["color"] = "", ["wearing"] = "as shown",
        })]),
        ["hair_makeup"] = "natural hair, light makeup",
        ["person"] = data["GeneratedIdentity"]?.GetValue<bool>() == true ? "a model in her twenties" : "",
        ["context"] = new JsonObject { ["environment"] = "plain studio", ["lighting"] = "soft daylight", ["mood"] = "calm" },
        ["shots"] = new JsonArray([.. Enumerable.Range(1, shots).Select(i => (JsonNode)new JsonObject
        {
            ["id"] = "shot-" + i, ["framing"] = "", ["pose"] = "pose " + i, ["camera"] = "eye level", ["expression"] = "relaxed",
        })]),
    };

    public static void Map(WebApplication app)
    {
        var failures = new Queue<(int Status, string Message)>();
        var answers = new Queue<string>();

        // Two routes of this stand-in model, one for whole videos and one for cheap calls, and the relay in front.
        app.MapGet("/api/billing/analysis-options", (HttpRequest request) =>
        {
            var vision = $"{request.Scheme}://{request.Host}{request.PathBase}/api/vision/v1/";
            return Results.Json(new
            {
                options = new[]
                {
                    new { optionId = "vision-max", providerId = "stand-in", modelId = "vision-max", baseUrl = vision, hasApiKey = true, purposes = new[] { "whole-video" } },
                    new { optionId = "vision-lite", providerId = "stand-in", modelId = "vision-lite", baseUrl = vision, hasApiKey = true, purposes = new[] { "economy" } },
                },
                providerHasApiKey = new Dictionary<string, bool> { ["relay"] = true },
                relayBaseUrl = vision,
            });
        });

        app.MapPost("/api/vision/v1/stand-in/failures", (Failure failure) =>
        {
            lock (failures)
                for (var i = 0; i < failure.Times; i++) failures.Enqueue((failure.Status, failure.Message));
            return Results.NoContent();
        });

        app.MapPost("/api/vision/v1/stand-in/answers", (Answer answer) =>
        {
            lock (answers) answers.Enqueue(answer.Content);
            return Results.NoContent();
        });

        app.MapPost("/api/vision/v1/chat/completions", (JsonObject request) =>
        {
            lock (failures)
                if (failures.TryDequeue(out var failure))
                    return Results.Json(new { message = failure.Message }, statusCode: failure.Status);
            var model = request["model"]?.GetValue<string>() ?? "";
            var parts = request["messages"]?.AsArray().LastOrDefault()?["content"] as JsonArray ?? [];
            var texts = parts.Where(part => part?["type"]?.GetValue<string>() == "text")
                .Select(part => part!["text"]!.GetValue<string>()).ToList();
            var images = parts.Count(part => part?["type"]?.GetValue<string>() == "image_url");
            var wantsJson = request["response_format"]?["type"]?.GetValue<string>() == "json_object";
            var requestText = texts.FirstOrDefault() ?? "";
            JsonNode? requestJson = null;
            try { requestJson = JsonNode.Parse(requestText); }
            catch (JsonException) { }
            string? queued;
            lock (answers) answers.TryDequeue(out queued);
            var answer = queued ?? (wantsJson && requestJson?["Products"] is JsonArray products && requestJson["ShotCount"] is { } shots
                ? OutfitPlan(requestJson, products, (int)shots).ToJsonString()
                : wantsJson
                ? new JsonObject
                {
                    ["model"] = model,
                    ["images"] = images,
                    ["labels"] = new JsonArray(texts.Skip(1).Select(text => (JsonNode?)text).ToArray()),
                    ["request"] = requestJson ?? requestText,
                }.ToJsonString()
                : $"{model} 看到 {images} 张图（{string.Join("、", texts.Skip(1))}）：{requestText}");
            var promptTokens = request.ToJsonString().Length / 4;
            return Results.Json(new
            {
                model,
                choices = new[] { new { index = 0, finish_reason = "stop", message = new { role = "assistant", content = answer } } },
                usage = new { prompt_tokens = promptTokens, completion_tokens = answer.Length / 4, total_tokens = promptTokens + answer.Length / 4 },
            });
        });
    }
}
