namespace AIVideoStudio.Core.Models;

/// <summary>
/// Body proportions read from a reference photo: the head's share of the frame height and how many head
/// heights the figure spans from the top of the head to the bottom of the frame.
/// </summary>
public sealed record ShootBodyMetrics(double HeadHeightRatio, double HeadsTall);
