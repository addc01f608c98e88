namespace AIVideoStudio.App.ViewModels;

public sealed partial class MainViewModel
{
    /// <summary>
    /// Looks up again the cloud tasks of every video job that has them, so results the cloud made
    /// while the app lost track of it still arrive; nothing is sent anew.
    /// </summary>
    public void ResumeVideoSessions()
    {
        foreach (var job in Jobs.Where(job => !job.IsImageTask && job.CanResumeRemote && !Services.Runner.IsRunning(job.Id)).ToList())
            Services.Runner.Enqueue(job.Record);
    }
}
