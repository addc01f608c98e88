using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

public static class JobRecordFactory
{
    /// <summary>
    /// A new pending job titled <paramref name="title"/> with the settings' defaults. With
    /// <paramref name="createTransferPackage"/> its work folder, which gathers the inputs sent to
    /// the cloud, is made now; otherwise the caller picks the id and the folder comes later.
    /// </summary>
    public static JobRecord Create(AppSettings settings, string title, bool createTransferPackage = true)
    {
        var job = new JobRecord
        {
            Id = Guid.NewGuid().ToString("N"),
            Title = title,
            Status = JobStatus.Pending,
            RemovedVideoAccessoriesCustom = [.. settings.RemovedVideoAccessoriesCustom]
        };
        if (createTransferPackage)
            job.WorkDirectory = Directory.CreateDirectory(Path.Combine(AppPaths.JobsDirectory, JobStore.SanitizeFileName(job.Id))).FullName;
        return job;
    }
}
