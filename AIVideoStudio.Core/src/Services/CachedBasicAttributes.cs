using System.Text.Json;
using System.Text.Json.Serialization;

namespace AIVideoStudio.Core.Services;

/// <summary>The basic attributes kept with a cached product view, in the shape the attributes endpoint answers.</summary>
public sealed record CachedBasicAttributes(
    [property: JsonPropertyName("attributes")] JsonElement Attributes,
    [property: JsonPropertyName("report")] JsonElement? Report);
