namespace AIVideoStudio.Core.Services;

/// <summary>The input files of a job under one label (for example the product photos), as the history shows them.</summary>
public sealed record JobMaterialGroup(string Label, IReadOnlyList<JobMaterialTile> Tiles);

public sealed record JobMaterialTile(string Path, bool IsVideo);
