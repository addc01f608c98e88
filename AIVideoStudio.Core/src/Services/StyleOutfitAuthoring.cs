using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace AIVideoStudio.Core.Services;

/// <summary>What every outfit author call shares: the JSON form of its data and the reading of its answers.</summary>
public static class StyleOutfitAuthoring
{
    /// <summary>Camel-case JSON that keeps Chinese text readable and writes enums by name (numbers are still read).</summary>
    public static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>
    /// The JSON object of an answer: a leading code fence is dropped and the text between the first
    /// opening and the last closing brace is read. Null when there is no readable object.
    /// </summary>
    public static JsonObject? ParseObject(string? raw)
    {
        var text = (raw ?? "").Trim();
        if (text.StartsWith("```", StringComparison.Ordinal))
        {
            var newline = text.IndexOf('\n');
            text = newline < 0 ? "" : text[(newline + 1)..];
            var end = text.LastIndexOf("```", StringComparison.Ordinal);
            if (end >= 0) text = text[..end];
        }
        var start = text.IndexOf('{');
        var finish = text.LastIndexOf('}');
        if (start < 0 || finish <= start) return null;
        try { return JsonNode.Parse(text[start..(finish + 1)]) as JsonObject; }
        catch (JsonException) { return null; }
    }

    /// <summary>A trimmed string field; "" when missing or not text.</summary>
    public static string Text(JsonNode? node, string key) =>
        node is JsonObject value && value[key] is JsonValue field && field.TryGetValue<string>(out var text) ? text.Trim() : "";
}
