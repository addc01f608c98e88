namespace AIVideoStudio.App;

/// <summary>The app's shared services, used as <c>Services.Logger</c>, <c>Services.Settings</c>, <c>Services.Configure(…)</c>.</summary>
public static partial class Services
{
}
