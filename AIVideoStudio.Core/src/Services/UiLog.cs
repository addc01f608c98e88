namespace AIVideoStudio.Core.Services;

/// <summary>Logging from UI handlers, which must never fail because the log did.</summary>
public static class UiLog
{
    public static void TryWrite(string message, Exception error) => LogManager.Log.Write(message + ": " + error);
}
