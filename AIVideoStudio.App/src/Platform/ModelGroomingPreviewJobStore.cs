/*
 * Keeps model grooming preview jobs in a single JSON file, so they persist across calls and
 * restarts. Create assigns an id and stores a pending job. MarkSubmitted records the remote task
 * or usage id, and Complete or Fail finish the job. All three go through Update, which reloads the
 * whole file, edits one entry and rewrites the file under one lock. Reads reload the file on every
 * call and return copies, so no job state is cached in memory between calls.
 */
using AIVideoStudio.Core.Services;
using System.Text.Json;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// One job record as it is serialized into the state file. Every property has a public getter and
/// setter so System.Text.Json can round-trip it.
/// </summary>
public sealed class ModelGroomingPreviewJob
{
    public string JobId { get; set; } = "";
    public string ModelId { get; set; } = "";
    public string ModelName { get; set; } = "";
    public string? AssetId { get; set; }
    public string? StyleId { get; set; }
    public string StyleName { get; set; } = "";
    public string? Prompt { get; set; } = "";
    public string IdentityPath { get; set; } = "";
    public string BoardPath { get; set; } = "";
    public string Description { get; set; } = "";
    public string OutputPath { get; set; } = "";
    /// <summary>
    /// The store methods move a job from pending to submitted and then to done or failed. Only done
    /// and failed count as finished.
    /// </summary>
    public string State { get; set; } = "pending";
    public long CreatedAt { get; set; }
    public long UpdatedAt { get; set; }
    public long UsageId { get; set; }
    public string TaskId { get; set; } = "";
    public string? ResultPath { get; set; }
    public string? Error { get; set; }

    public bool IsFinished => State is "done" or "failed";
    /// <summary>
    /// True once either a task id or a positive usage id has been recorded. For example,
    /// MarkSubmitted with usageId 12 and an empty task id makes this true.
    /// </summary>
    public bool HasRemoteTask => !string.IsNullOrWhiteSpace(TaskId) || UsageId > 0;

    /// <summary>
    /// Copies the record property by property. Any property added to the record must also be added
    /// here, or the copies the store hands out will silently lose it.
    /// </summary>
    public ModelGroomingPreviewJob Clone() => new()
    {
        JobId = JobId,
        ModelId = ModelId,
        ModelName = ModelName,
        AssetId = AssetId,
        StyleId = StyleId,
        StyleName = StyleName,
        Prompt = Prompt,
        IdentityPath = IdentityPath,
        BoardPath = BoardPath,
        Description = Description,
        OutputPath = OutputPath,
        State = State,
        CreatedAt = CreatedAt,
        UpdatedAt = UpdatedAt,
        UsageId = UsageId,
        TaskId = TaskId,
        ResultPath = ResultPath,
        Error = Error
    };
}

public static class ModelGroomingPreviewJobStore
{
    /// <summary>
    /// Serializes each load-modify-save sequence within this process, so two concurrent Update
    /// calls cannot overwrite each other's changes to the file.
    /// </summary>
    private static readonly object Gate = new();

    private static string Root => Path.Combine(AppPaths.RootDirectory, "model-cache", "model-grooming-previews");
    private static string StateFile => Path.Combine(Root, "jobs.json");

    /// <summary>
    /// Only the model id is validated. Null model name, style name and description become empty
    /// strings, and the other arguments are stored as given. The job is saved to disk before its
    /// copy is returned.
    /// </summary>
    public static ModelGroomingPreviewJob Create(
        string modelId,
        string modelName,
        string? assetId,
        string? styleId,
        string styleName,
        string? prompt,
        string identityPath,
        string boardPath,
        string description,
        string outputPath)
    {
        if (string.IsNullOrWhiteSpace(modelId))
        {
            throw new ArgumentException("缺少模特 ID。", nameof(modelId));
        }

        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var job = new ModelGroomingPreviewJob
        {
            JobId = "model-grooming-preview-" + Guid.NewGuid().ToString("N") + "-shot1",
            ModelId = modelId,
            ModelName = modelName ?? "",
            AssetId = assetId,
            StyleId = styleId,
            StyleName = styleName ?? "",
            Prompt = prompt,
            IdentityPath = identityPath,
            BoardPath = boardPath,
            Description = description ?? "",
            OutputPath = outputPath,
            State = "pending",
            CreatedAt = now,
            UpdatedAt = now
        };

        lock (Gate)
        {
            var all = LoadForWrite();
            all[job.JobId] = job;
            SaveAll(all);
        }

        return job.Clone();
    }

    public static ModelGroomingPreviewJob? FindPending(string modelId)
    {
        if (string.IsNullOrWhiteSpace(modelId))
        {
            return null;
        }

        lock (Gate)
        {
            // Returns the newest unfinished job for the model by CreatedAt. CreatedAt has
            // one-second resolution, so jobs created in the same second keep the order they were
            // read from the file.
            return Load().Values
                .Where(job => job.ModelId == modelId && !job.IsFinished)
                .OrderByDescending(job => job.CreatedAt)
                .FirstOrDefault()?
                .Clone();
        }
    }

    public static IReadOnlyList<ModelGroomingPreviewJob> ListPending()
    {
        lock (Gate)
        {
            return Load().Values
                .Where(job => !job.IsFinished)
                .OrderByDescending(job => job.CreatedAt)
                .Select(job => job.Clone())
                .ToArray();
        }
    }

    public static ModelGroomingPreviewJob? Get(string jobId)
    {
        if (string.IsNullOrWhiteSpace(jobId))
        {
            return null;
        }

        lock (Gate)
        {
            return Load().TryGetValue(jobId, out var job) ? job.Clone() : null;
        }
    }

    /// <summary>
    /// Blank or unknown ids are ignored without any error. The callback runs inside the lock
    /// against the freshly loaded record. UpdatedAt is stamped after the callback runs, replacing
    /// any value it set.
    /// </summary>
    public static void Update(string jobId, Action<ModelGroomingPreviewJob> update)
    {
        if (string.IsNullOrWhiteSpace(jobId))
        {
            return;
        }

        lock (Gate)
        {
            var all = LoadForWrite();
            if (!all.TryGetValue(jobId, out var job))
            {
                return;
            }

            update(job);
            job.UpdatedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            SaveAll(all);
        }
    }

    public static void MarkSubmitted(string jobId, string taskId, long usageId)
    {
        // A usage id of 0 or a blank task id keeps the value already stored. The state only
        // advances from pending or submitted, so a job that is done or failed keeps its state, but
        // its ids are still overwritten and Error is cleared. For example, task id " t1 " on a
        // submitted job stores "t1" and leaves the job submitted.
        Update(jobId, job =>
        {
            if (usageId > 0)
            {
                job.UsageId = usageId;
            }
            if (!string.IsNullOrWhiteSpace(taskId))
            {
                job.TaskId = taskId.Trim();
            }
            if (job.State is "pending" or "submitted")
            {
                job.State = "submitted";
            }
            job.Error = null;
        });
    }

    public static void Complete(string jobId, string resultPath)
    {
        Update(jobId, job =>
        {
            job.ResultPath = resultPath;
            job.State = "done";
            job.Error = null;
        });
    }

    public static void Fail(string jobId, string error)
    {
        Update(jobId, job =>
        {
            job.State = "failed";
            job.Error = error;
        });
    }

    private static Dictionary<string, ModelGroomingPreviewJob> Load()
    {
        try
        {
            if (!File.Exists(StateFile))
            {
                return new Dictionary<string, ModelGroomingPreviewJob>(StringComparer.Ordinal);
            }
            var loaded = JsonSerializer.Deserialize<Dictionary<string, ModelGroomingPreviewJob>>(File.ReadAllText(StateFile));
            return loaded ?? new Dictionary<string, ModelGroomingPreviewJob>(StringComparer.Ordinal);
        }
        catch
        {
            // Any read or parse failure is treated as an empty store for reads; writes load
            // through LoadForWrite, which lets the failure surface instead.
            return new Dictionary<string, ModelGroomingPreviewJob>(StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// Unlike Load, read or parse errors throw here. Create and Update then abort instead of saving
    /// an empty dictionary over every stored job.
    /// </summary>
    private static Dictionary<string, ModelGroomingPreviewJob> LoadForWrite()
    {
        if (!File.Exists(StateFile))
        {
            return new Dictionary<string, ModelGroomingPreviewJob>(StringComparer.Ordinal);
        }
        var loaded = JsonSerializer.Deserialize<Dictionary<string, ModelGroomingPreviewJob>>(File.ReadAllText(StateFile));
        return loaded ?? new Dictionary<string, ModelGroomingPreviewJob>(StringComparer.Ordinal);
    }

    private static void SaveAll(Dictionary<string, ModelGroomingPreviewJob> all)
    {
        Directory.CreateDirectory(Root);
        var tmp = StateFile + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(all, new JsonSerializerOptions
        {
            WriteIndented = true
        }));
        // The data is first written to a temporary file, which then replaces jobs.json with
        // overwrite. A failure partway through the write therefore leaves the previous file
        // readable.
        File.Move(tmp, StateFile, true);
    }
}
