namespace AIVideoStudio.Core.Services;

/// <summary>A fact's text with where it was found; Confirmed marks a value the user entered or checked.</summary>
public sealed record DetailProductionValue(string Value, IReadOnlyList<DetailProductionEvidence> Evidence, bool Confirmed);
