namespace AIVideoStudio.App.Pages;

// The base URLs a submission captures when it starts, so that a switch meanwhile can be told.
public sealed partial class ComposerPage
{
    private static string KlingBaseUrl() => ResolveCloudBaseUrl();
}
