namespace AIVideoStudio.Core.Services;

/// <summary>One product of a shoot: its name, its images and whether it is shot as a look board.</summary>
public sealed record ProductShootUnit(string Name, IReadOnlyList<string> Paths, bool LookBoard);
