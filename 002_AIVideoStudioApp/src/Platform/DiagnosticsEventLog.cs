namespace AIVideoStudio.App.Platform;

/// <summary>A control's diagnostic event log; the long-video workspace declares one and writes nothing to it yet.</summary>
public sealed class DiagnosticsEventLog
{
}
