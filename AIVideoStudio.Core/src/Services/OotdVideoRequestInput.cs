namespace AIVideoStudio.Core.Services;

/// <summary>One OOTD video submission: the relay line to prefer, a prompt that replaces the composed one, length, seed and references.</summary>
public sealed record OotdVideoRequestInput(string? PreferredLineId, string? OverridePrompt, int Seconds, int? Seed, OotdVideoReferenceMedia Media);
