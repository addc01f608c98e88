using System.Text.Json.Serialization;

namespace AIVideoStudio.App.ViewModels;

/// <summary>A material patch that sets the entry's favourite value.</summary>
public sealed record PatchValue<T>([property: JsonPropertyName("favorite")] T Value);
