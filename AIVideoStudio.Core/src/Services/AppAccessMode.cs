namespace AIVideoStudio.Core.Services;

/// <summary>How this copy reaches the cloud: signed in directly, or through the desktop proxy that holds the sign-in.</summary>
public enum AppAccessMode
{
    Direct,
    DesktopProxy,
}
