using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The whole-video analysis of a long video: its segments, who is in it and what each supplied
/// image is for. Images are referred to by their @Image number, counted in the order they were
/// sent (identity, subject images, pool images, background).
/// </summary>
public sealed class LongVideoIntentPlan
{
    /// <summary>One generation call makes at most this many seconds.</summary>
    private const double MaxGenerateSeconds = 15;

    public string Summary { get; init; } = "";
    public double DurationSeconds { get; init; }
    /// <summary>The identity description as the analysis wrote it; "" when it gave none.</summary>
    public string IdentityJson { get; init; } = "";
    /// <summary>0 when no image shows the on-screen person.</summary>
    public int IdentityImageNumber { get; init; }
    public IReadOnlyList<LongVideoIntentSegment> Segments { get; init; } = [];
    public IReadOnlyList<LongVideoIntentSubject> Subjects { get; init; } = [];
    /// <summary>Per image number: identity, complete_look, product_front, product_back, product_detail, independent_product or unused.</summary>
    public IReadOnlyDictionary<int, string> ImageRoles { get; init; } = new Dictionary<int, string>();
    /// <summary>Per image number: the body position the image dresses (full_body, top, bottom, …).</summary>
    public IReadOnlyDictionary<int, string> ImagePositions { get; init; } = new Dictionary<int, string>();
    /// <summary>Per look: its complete-look images.</summary>
    public IReadOnlyDictionary<string, IReadOnlyList<int>> LookImages { get; init; } = new Dictionary<string, IReadOnlyList<int>>();
    /// <summary>Per look: its single-product images.</summary>
    public IReadOnlyDictionary<string, IReadOnlyList<int>> LookProductImages { get; init; } = new Dictionary<string, IReadOnlyList<int>>();

    /// <summary>
    /// Reads the analysis's JSON answer, also when a model wrapped it in prose or a code fence.
    /// Segments are put in time order and numbered from 1; one with no usable range is dropped.
    /// </summary>
    public static LongVideoIntentPlan Parse(string rawJson)
    {
        var start = rawJson.IndexOf('{');
        var end = rawJson.LastIndexOf('}');
        if (start < 0 || end <= start) throw new InvalidOperationException("分析结果不是 JSON。");
        using var document = JsonDocument.Parse(rawJson[start..(end + 1)]);
        var root = document.RootElement;

        var segments = Array(root, "segments")
            .Select(item => (Start: Number(item, "start"), End: Number(item, "end"), Item: item))
            .Where(item => item.End > item.Start)
            .OrderBy(item => item.Start)
            .Select((item, index) => new LongVideoIntentSegment
            {
                Index = index + 1,
                Start = item.Start,
                End = item.End,
                Look = Text(item.Item, "look"),
                Type = Text(item.Item, "type") is { Length: > 0 } type ? type : "look",
                GenerateSeconds = Number(item.Item, "generateSeconds") is > 0 and var seconds
                    ? Math.Min(seconds, MaxGenerateSeconds)
                    : Math.Min(item.End - item.Start, MaxGenerateSeconds),
                Reason = Text(item.Item, "reason"),
                GenerationPrompt = Text(item.Item, "prompt"),
            })
            .ToList();
        if (segments.Count == 0) throw new InvalidOperationException("分析结果没有可用的分段。");

        var roles = new Dictionary<int, string>();
        var positions = new Dictionary<int, string>();
        var looks = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);
        var products = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);
        foreach (var image in Array(root, "images"))
        {
            var number = (int)Number(image, "image");
            if (number <= 0) continue;
            var role = Text(image, "role");
            roles[number] = role;
            if (Text(image, "position") is { Length: > 0 } position) positions[number] = position;
            var look = Text(image, "look");
            if (look.Length == 0) continue;
            var target = role == "complete_look" ? looks : role.StartsWith("product_", StringComparison.Ordinal) ? products : null;
            if (target is null) continue;
            if (!target.TryGetValue(look, out var list)) target[look] = list = [];
            if (!list.Contains(number)) list.Add(number);
        }

        var identity = root.TryGetProperty("identity", out var identityValue) && identityValue.ValueKind == JsonValueKind.Object
            ? identityValue : default;
        return new LongVideoIntentPlan
        {
            Summary = Text(root, "summary"),
            DurationSeconds = Number(root, "durationSeconds") is > 0 and var duration ? duration : segments.Max(item => item.End),
            IdentityJson = identity.ValueKind == JsonValueKind.Object ? identity.GetRawText() : "",
            IdentityImageNumber = identity.ValueKind == JsonValueKind.Object ? (int)Number(identity, "image") : 0,
            Segments = segments,
            Subjects = Array(root, "subjects").Select((item, index) => new LongVideoIntentSubject
            {
                Slot = Number(item, "slot") is > 0 and var slot ? (int)slot : index + 1,
                Label = Text(item, "label"),
                Description = Text(item, "description"),
                ImageNumbers = Numbers(item, "images"),
                SegmentIndexes = Numbers(item, "segments"),
            }).ToList(),
            ImageRoles = roles,
            ImagePositions = positions,
            LookImages = looks.ToDictionary(pair => pair.Key, pair => (IReadOnlyList<int>)pair.Value, StringComparer.OrdinalIgnoreCase),
            LookProductImages = products.ToDictionary(pair => pair.Key, pair => (IReadOnlyList<int>)pair.Value, StringComparer.OrdinalIgnoreCase),
        };
    }

    private static IEnumerable<JsonElement> Array(JsonElement value, string name) =>
        value.TryGetProperty(name, out var list) && list.ValueKind == JsonValueKind.Array
            ? list.EnumerateArray().Where(item => item.ValueKind == JsonValueKind.Object).ToList()
            : [];

    private static string Text(JsonElement value, string name) =>
        value.TryGetProperty(name, out var text) && text.ValueKind == JsonValueKind.String ? text.GetString()!.Trim() : "";

    private static double Number(JsonElement value, string name) =>
        value.TryGetProperty(name, out var number) && number.ValueKind == JsonValueKind.Number ? number.GetDouble() : 0;

    private static IReadOnlyList<int> Numbers(JsonElement value, string name) =>
        value.TryGetProperty(name, out var list) && list.ValueKind == JsonValueKind.Array
            ? list.EnumerateArray().Where(item => item.ValueKind == JsonValueKind.Number && item.TryGetInt32(out _))
                .Select(item => item.GetInt32()).Where(number => number > 0).Distinct().ToList()
            : [];
}
