namespace AIVideoStudio.App.ViewModels;

/// <summary>One reference photo of a LIVE video; each gives one clip.</summary>
public sealed record LiveVideoReference(string Path);
