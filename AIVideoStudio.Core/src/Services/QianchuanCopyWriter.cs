/*
 * Builds the request for a vision model that writes Xiaohongshu and Douyin copy, and turns the
 * model's reply into a QianchuanCopy. Instructions sets the writing rules and the exact JSON shape
 * the reply must follow, and Data serialises the product facts as the payload. Parse cuts the JSON
 * out of the reply, parses it and passes each platform's object to Platform, which keeps the
 * usable titles and the body and throws when either is empty.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AIVideoStudio.Core.Services;

/// <summary>Asks a vision model for Xiaohongshu and Douyin copy from a product's facts and photos, and reads its answer.</summary>
public static class QianchuanCopyWriter
{
    public const string UrlField = "image_url";

    public const string Instructions = """
你是服装电商的内容运营。根据商品资料和商品图，为同一款商品分别写小红书笔记和抖音短视频的标题与正文。
规则：
1. 只写资料和图里能确认的卖点（面料、版型、颜色、细节、场合）；资料里没有的价格、销量、功效、材质成分一律不写。
2. 小红书：5 个标题，每个不超过 20 字，口语化、有具体场景或痛点；正文 150-300 字，分段，可带 3-5 个话题标签。
3. 抖音：5 个标题，每个不超过 20 字，前 3 个字就要抓人；正文 60-120 字，适合口播，结尾一句引导下单或看详情。
4. 不用"绝绝子""yyds""最""第一"等夸大或违禁用语。
只输出严格 JSON，不要 markdown：
{"xiaohongshu":{"titles":["…"],"body":"…"},"douyin":{"titles":["…"],"body":"…"}}
""";

    /// <summary>The facts as the user message's JSON payload.</summary>
    public static string Data(QianchuanCopyFacts facts) =>
        "商品资料：" + JsonSerializer.Serialize(new
        {
            name = facts.Name,
            category = facts.Category,
            shop = facts.Shop,
            tags = facts.Tags,
            selling_points = facts.SellingPoints,
            price = facts.Price,
            currency = facts.Currency,
        }, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

    /// <summary>Reads the model's JSON (a code fence around it is tolerated); throws when either platform lacks titles or a body.</summary>
    public static QianchuanCopy Parse(string raw)
    {
        var text = raw.Trim();
        // Cutting from the first '{' to the last '}' drops a markdown fence or any prose around
        // the JSON, so a reply like ```json {...}``` leaves only {...}.
        var start = text.IndexOf('{');
        var end = text.LastIndexOf('}');
        if (start < 0 || end <= start) throw new InvalidDataException("模型没有返回文案 JSON。");
        JsonObject root;
        try
        {
            // A reply that parses as an array or a plain value is rejected here; that
            // InvalidDataException is not a JsonException, so it passes the catch below unchanged.
            root = JsonNode.Parse(text[start..(end + 1)]) as JsonObject ?? throw new InvalidDataException("模型返回的文案不是 JSON 对象。");
        }
        catch (JsonException ex)
        {
            throw new InvalidDataException("模型返回的文案 JSON 无法解析：" + ex.Message, ex);
        }
        return new QianchuanCopy(Platform(root, "xiaohongshu", "小红书"), Platform(root, "douyin", "抖音"));
    }

    private static QianchuanCopyPlatform Platform(JsonObject root, string key, string label)
    {
        var node = root[key] as JsonObject;
        // Non-string or blank titles are dropped instead of failing the parse, so ["", 3, " A "]
        // yields just "A"; a missing platform object gives no titles and fails the check below.
        var titles = (node?["titles"] as JsonArray ?? [])
            .Select(item => item is JsonValue value && value.TryGetValue<string>(out var title) ? title.Trim() : "")
            .Where(title => title.Length > 0)
            .ToList();
        var body = node?["body"] is JsonValue bodyValue && bodyValue.TryGetValue<string>(out var bodyText) ? bodyText.Trim() : "";
        if (titles.Count == 0 || body.Length == 0) throw new InvalidDataException($"模型没有写出{label}的标题和正文。");
        return new QianchuanCopyPlatform(titles, body);
    }
}
