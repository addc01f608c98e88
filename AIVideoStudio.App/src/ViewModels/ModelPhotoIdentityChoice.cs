namespace AIVideoStudio.App.ViewModels;

/// <summary>An outfit image whose person a photo can keep, as the identity choice lists it.</summary>
public sealed record ModelPhotoIdentityChoice(string Label, string Path);
