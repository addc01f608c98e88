using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

public static partial class JobRetryFactory
{
    /// <summary>A shot was authorized (charged) but its task number never came back.</summary>
    public static bool HasUnconfirmedImageAuthorization(JobRecord job) =>
        job.ClientShoot?.Shots.Any(shot => !string.IsNullOrWhiteSpace(shot.UsageId) && string.IsNullOrWhiteSpace(shot.TaskId)) == true;
}
