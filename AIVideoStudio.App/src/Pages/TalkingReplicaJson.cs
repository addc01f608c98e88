using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Nodes;

namespace AIVideoStudio.App.Pages;

/// <summary>Reads saved talking-speech rows, whose fields may be missing or of another kind.</summary>
internal static class TalkingReplicaJson
{
    public static string? JsonString(this JsonObject row, string name) =>
        row[name] is JsonValue value && value.TryGetValue<string>(out var text) ? text : null;

    public static JsonObject? JsonObject(this JsonObject row, string name) => row[name] as JsonObject;

    public static bool TryGetJsonObject(this JsonObject row, string name, [NotNullWhen(true)] out JsonObject? value) =>
        (value = row[name] as JsonObject) is not null;

    /// <summary>The field as text, "" when it is missing, so rows without it order first.</summary>
    public static string JsonIgnoreIfNull(this JsonObject row, string name) => row.JsonString(name) ?? "";
}
