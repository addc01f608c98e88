namespace AIVideoStudio.Core.Services;

/// <summary>A composed main image and the format it was made for.</summary>
public sealed record MainImageFile(string Filename, string Path, int Width, int Height, string SizeKey);
