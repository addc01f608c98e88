using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App;

public static partial class Services
{
    private static JobStore? _jobStore;
    private static JobRunner? _runner;
    private static readonly object JobsGate = new();

    /// <summary>The jobs of the data folder; loaded on first use, after any data-folder move.</summary>
    public static JobStore JobStore
    {
        get
        {
            lock (JobsGate) return _jobStore ??= new JobStore(AppPaths.RootDirectory);
        }
    }

    /// <summary>
    /// The queue that runs jobs through the cloud. The main view model hands it the jobs it
    /// queues and calls <see cref="JobRunner.ResumeInterrupted"/> at start.
    /// </summary>
    public static JobRunner Runner
    {
        get
        {
            lock (JobsGate) return _runner ??= new JobRunner(JobStore, HttpClient, () => Settings, ResolveOutputDirectory);
        }
    }

    /// <summary>Every job this machine knows, newest first.</summary>
    public static IReadOnlyList<JobRecord> JobList => Runner.Jobs;
}
