namespace AIVideoStudio.Core.Services;

/// <summary>A preset of an artwork bank: the AI profile that suits the photos it holds.</summary>
public sealed record PrintArtworkPreset(string Id, string Name, string ProfileId, IReadOnlyList<string> FileIds);
