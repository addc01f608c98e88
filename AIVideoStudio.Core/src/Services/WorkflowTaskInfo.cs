using System.Text.Json.Nodes;

namespace AIVideoStudio.Core.Services;

/// <summary>A cloud task a workflow step ran: its id, whether it succeeded and what it said.</summary>
public sealed record WorkflowTaskInfo(string TaskId, bool Succeeded, string Message)
{
    /// <summary>Reads a saved task (task_id, message); null when none was saved.</summary>
    public static WorkflowTaskInfo? Create(JsonNode? task, bool succeeded) => task is JsonObject value
        ? new(value["task_id"]?.GetValue<string>() ?? "", succeeded, value["message"]?.GetValue<string>() ?? "")
        : null;
}
