namespace AIVideoStudio.Core.Services;

/// <summary>Something a detail page still needs before it can be laid out, and what material would supply it.</summary>
public sealed record DetailProductionAutomaticMissingRequirement(string Key, string Label, string MaterialHint);
