namespace AIVideoStudio.Core.Models;

/// <summary>
/// Where a job stands. Every state below <see cref="Completed"/> is still in progress; callers
/// compare with &lt; and &lt;=, so the order matters. Some pages name a state differently, and
/// those names stand for the same value.
/// </summary>
public enum JobStatus
{
    Pending,
    Queued,
    Preparing,
    Planning,
    Analyzing,
    Uploading,
    Submitting,
    Running,
    Generating,
    GeneratingImages,
    Checking,
    WaitingForApproval,
    Blocked,
    Completed,
    Succeeded = Completed,
    Failed,
    Cancelled,
    Canceled = Cancelled,
    Cancelling,
    Stopping,
    Paused
}
