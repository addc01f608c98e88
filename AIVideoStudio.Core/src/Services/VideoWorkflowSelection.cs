using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// What the user confirmed in a workflow: the workflow and its revision, the selected plan, the
/// script and the voice, under the workflow schema's version. <see cref="Version"/> changes when
/// any of them does, so a result made for another configuration is recognised.
/// </summary>
public sealed class VideoWorkflowSelection
{
    public VideoWorkflowSelection(JsonElement workflow, string script, string? voiceId, JsonElement schema)
    {
        string Text(JsonElement value, string name) =>
            value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) ? field.ToString() : "";
        var canonical = string.Join("\n", Text(schema, "version"), Text(workflow, "workflowId"), Text(workflow, "revision"),
            Text(workflow, "selectedRecommendationId"), (script ?? "").Trim(), voiceId ?? "");
        Workflow = workflow.ValueKind == JsonValueKind.Undefined ? default : workflow.Clone();
        Version = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(canonical)))[..32].ToLowerInvariant();
    }

    public string Version { get; }

    /// <summary>The workflow as it was confirmed.</summary>
    public JsonElement Workflow { get; }
}
