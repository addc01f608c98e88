using System.Text.Json.Serialization;

namespace AIVideoStudio.App.ViewModels;

/// <summary>A material patch that sets the entry's hidden flag.</summary>
public sealed record PatchFlag<T>([property: JsonPropertyName("hidden")] T Flag);
