namespace AIVideoStudio.App.ViewModels;

/// <summary>What a library image is used as.</summary>
public enum LibraryImageType
{
    Head,
}
