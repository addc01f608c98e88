using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>What can be done with a styling batch in the state its snapshot shows.</summary>
public sealed record StylingBatchWorkbench(string Phase, bool ShouldPoll, bool CanStop, bool CanRetry)
{
    private static readonly string[] Moving = ["QUEUED", "READY", "SUBMITTING", "SUBMITTED", "RUNNING", "PENDING", "PROCESSING", "GENERATING"];

    public static StylingBatchWorkbench From(JsonElement snapshot)
    {
        var states = StylingBatchReview.Items(snapshot).Select(item =>
            item.TryGetProperty("state", out var state) ? state.ToString() : "").ToArray();
        var phase = PhaseOf(snapshot);
        var terminal = phase is "COMPLETED" or "SUCCEEDED" or "STOPPED" or "FAILED";
        // Items still on their way keep the workbench polling; so does a phase that has not settled.
        var poll = states.Any(Moving.Contains) || phase is "SAMPLING" or "RELEASED" or "RUNNING" or "STOPPING";
        return new StylingBatchWorkbench(phase, poll,
            !terminal && states.Any(state => state is "READY" or "HELD" or "QUEUED"),
            !poll && states.Any(state => state is "FAILED" or "UNKNOWN"));
    }

    /// <summary>The batch's phase (its phase field, else its status).</summary>
    public static string PhaseOf(JsonElement snapshot) =>
        snapshot.ValueKind != JsonValueKind.Object ? ""
        : snapshot.TryGetProperty("phase", out var phase) && phase.ValueKind == JsonValueKind.String ? phase.GetString()!
        : snapshot.TryGetProperty("status", out var status) && status.ValueKind == JsonValueKind.String ? status.GetString()! : "";
}
