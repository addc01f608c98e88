using AppServices = AIVideoStudio.App.Services;

namespace AIVideoStudio.App.Pages;

// The base URLs a submission captures when it starts, so that a switch meanwhile can be told.
public sealed partial class ComposerPage
{
    private static string KlingBaseUrl() => ResolveCloudBaseUrl();

    private static string BillingBaseUrl() =>
        AppServices.Settings.CloudBillingBaseUrl is { Length: > 0 } billing ? billing : ResolveCloudBaseUrl();
}
