using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Has the analysis model write the English brief of a shoot (one paid call). A brief is kept in
/// its project folder under its cache key, so the same inputs are never paid for twice, and the
/// key (with the number of failed attempts) is the billing idempotency key of the call that writes it.
/// </summary>
public static class ShootEnglishAuthor
{
    private const string CoverInstructions = """
        You are the creative director of a fashion cover shoot. From the style direction and the style reference image, evolve
        ONE complete new look: keep the silhouette family, proportions, palette, materials, layering and accessory relationships,
        but do not copy exact garments, prints, logos, text, faces or backgrounds. Answer one JSON object in English only:
        {"direction_name": short name of the direction, "look": every garment and accessory of the new look, head to toe,
         "scene": the cover's setting, "mood": one line, "capture_look": "camera_studio" | "camera_editorial" | "camera_film" |
         "phone_selfie" | "phone_influencer" | "phone_snapshot", "color_relationships": [...], "hair_makeup": hair and makeup,
         "poses": [one cover pose], "lighting": light, "framing": framing, "cover_title": 1-3 words, "cover_subtitle": a short line,
         "cover_caption": one sentence, "negative": what to avoid}
        """;

    /// <summary>
    /// The key of one brief: what it is for and the content of every picture it is written from,
    /// so a changed picture gives a new brief.
    /// </summary>
    public static string CacheKey(CreativeDirectionKind kind, string name, string directionText, string scope,
        string targetFacts, IReadOnlyList<string> targetPaths, IReadOnlyList<string> stylePaths, int count, bool headless)
    {
        var pictures = targetPaths.Concat(stylePaths).Select(path => File.Exists(path) ? FileFingerprint.Sha256(path) : path);
        var text = string.Join("\n", new[] { kind.ToString(), name, directionText, scope, targetFacts, count.ToString(), headless.ToString() }
            .Concat(pictures));
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)))[..32];
    }

    /// <summary>The brief of a style's cover: an evolved look and its poster copy.</summary>
    public static async Task<ShootEnglishContent> AuthorCoverAsync(HttpClient http, CloudBillingClient billing,
        string projectDirectory, string cacheKey, string styleName, string directionText, string styleReferencePath,
        Action<string> log, CancellationToken cancellationToken)
    {
        var cachePath = Path.Combine(projectDirectory, cacheKey + ".json");
        if (File.Exists(cachePath) && JsonSerializer.Deserialize<ShootEnglishContent>(
                await File.ReadAllTextAsync(cachePath, cancellationToken), CloudHttp.Json) is { } cached)
        {
            log("封面英文方案：沿用已写好的方案（不重复计费）。");
            return cached;
        }
        var options = await billing.GetAnalysisOptionsAsync(cancellationToken);
        var option = options.ResolveForUsage(false, null) ?? throw new InvalidOperationException("云端没有可用的分析模型。");
        Directory.CreateDirectory(projectDirectory);
        // A failed or cancelled attempt was voided and needs a new key; one cut off with the app
        // keeps its key, so retrying it takes up the authorization it still holds.
        var attemptPath = Path.Combine(projectDirectory, cacheKey + ".attempt");
        var attempt = File.Exists(attemptPath) ? int.Parse(await File.ReadAllTextAsync(attemptPath, cancellationToken)) : 0;
        ShootEnglishContent content;
        try
        {
            content = await ShootAnalysisCall.AskAsync(http, billing, option, $"shoot-author-{cacheKey}-{attempt}", CoverInstructions,
                new { style_name = styleName, direction = directionText }, [styleReferencePath],
                json => Read(json, styleName, "cover"), log, cancellationToken);
        }
        catch
        {
            await File.WriteAllTextAsync(attemptPath, (attempt + 1).ToString(), CancellationToken.None);
            throw;
        }
        await File.WriteAllTextAsync(cachePath, JsonSerializer.Serialize(content, CloudHttp.Json), cancellationToken);
        log($"封面英文方案：{content.DirectionName} / {content.CoverTitle}");
        return content;
    }

    /// <summary>
    /// The brief in an answer. The brief must be English: an answer that writes its look, scene or
    /// grooming in Chinese is refused with a <see cref="FormatException"/>.
    /// </summary>
    private static ShootEnglishContent Read(JsonObject json, string fallbackName, string source)
    {
        string Text(string key) => ShootAnalysisCall.Text(json, key);
        string? Optional(string key) => Text(key) is { Length: > 0 } value ? value : null;
        if (new[] { Text("look"), Text("scene"), Text("hair_makeup") }.Any(PhotoEnglish.ContainsChinese))
            throw new FormatException("author 返回了中文说明，不能作为英文拍摄方案。");
        var companions = ShootAnalysisCall.List(json, "text_companions");
        return new ShootEnglishContent(
            Optional("direction_name") ?? fallbackName, Text("target_facts"), Text("look"), Text("scene"), Text("mood"),
            CaptureLookPolicy.Parse(Text("capture_look"), null), ShootAnalysisCall.List(json, "color_relationships"),
            Text("hair_makeup"), ShootAnalysisCall.List(json, "poses"), json.ToJsonString(), source,
            ShootAnalysisCall.Number(json, "shot_count"), Optional("wearing_role") ?? "UNKNOWN", Text("base_layer"),
            companions.Count == 0 ? null : companions, Optional("identity_mode") ?? "derived", Optional("identity_description"),
            json["headless"] is JsonValue headless && headless.TryGetValue<bool>(out var value) && value,
            Optional("framing") ?? "auto", Optional("background_mode") ?? "reference", Text("background"), Text("lighting"),
            Optional("cover_title"), Optional("cover_subtitle"), Optional("cover_caption"),
            Text("fabric"), Text("fit"), Text("styling"), Text("negative"), Optional("grooming_gender"));
    }
}
