namespace AIVideoStudio.Core.Services;

/// <summary>Stands between a failed restore of a saved dialog and the user: the failure is recorded, the saved state kept.</summary>
public static class DialogueRestoreGuard
{
    public static void ReportFailure(string message) => LogManager.LogWarning(message, nameof(DialogueRestoreGuard));
}
