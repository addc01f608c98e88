namespace AIVideoStudio.Core.Services;

/// <summary>One product of a shoot: its name, its images, the catalog product it comes from, and whether it is shot as a look board.</summary>
public sealed record ProductShootUnit(string Name, IReadOnlyList<string> Paths, CatalogGenerationSource? CatalogSource = null, bool LookBoard = false);
