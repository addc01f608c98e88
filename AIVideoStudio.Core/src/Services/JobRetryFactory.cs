using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>Whether running a job again could pay twice for a task the cloud may already have.</summary>
public static partial class JobRetryFactory
{
    public static bool HasUnconfirmedVideoSubmission(JobRecord job) => job.VideoSubmissionUnconfirmed;

    public static bool HasUnconfirmedImageSubmission(JobRecord job) => job.ImageSubmissionUnconfirmed;
}
