namespace AIVideoStudio.Core.Services;

/// <summary>A failure as one short status line: line breaks flattened, cut to 32 characters.</summary>
public static class BusyErrorText
{
    public static string Format(Exception exception)
    {
        var reason = exception.Message.Replace("\r", " ").Replace("\n", " ");
        return reason.Length > 32 ? reason[..32] + "…" : reason;
    }
}
