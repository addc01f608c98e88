namespace AIVideoStudio.Core.Services;

/// <summary>The user's rewrite of the chosen script, for a video of <paramref name="DurationSeconds"/>.</summary>
public sealed record ProductVideoScriptEdit(string Title, string Angle, string Summary, string Scene,
    IReadOnlyList<ProductVideoShot> Shots, int DurationSeconds);
