namespace AIVideoStudio.App.ViewModels;

/// <summary>One outfit image of a video as its tile shows it: its place in the order, its name and file, and whether it is the one previewed.</summary>
public sealed record VideoSourceTile(int Index, string Name, string Path, bool IsSelected);
