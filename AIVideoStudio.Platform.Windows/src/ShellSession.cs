using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Platform.Windows;

public static class ShellSession
{
    /// <summary>Drops the expired sign-in: the shell signs out on the session notice (or when it next loads).</summary>
    public static void ClearCredential() => CloudSessionNotice.Raise();
}
