namespace AIVideoStudio.Core.Services;

/// <summary>How one reference photo was shot.</summary>
public sealed record StyleOverviewRecipe(string PhotoId, string Scene, string Camera, string Light, string Color, string Pose, string Shot);
