namespace AIVideoStudio.Core.Services;

/// <summary>The slices of one rendered detail page, top to bottom, in the folder they were drawn to.</summary>
public sealed record DetailProductionRenderResult(string Directory, IReadOnlyList<string> Slices);
