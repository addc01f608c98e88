namespace AIVideoStudio.App.Pages;

/// <summary>Whether a cloud client has a signed-in account to act for.</summary>
public enum CloudAuthStatus
{
    SignedOut,
    SignedIn,
}
