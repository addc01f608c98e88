/*
 * Drives JobRunner end to end against a CloudStandIn server. The runner submits cloud tasks for
 * enqueued or resumed jobs, polls them every 20 ms, downloads the outputs under the output folder
 * and saves each state change in a JobStore rooted in a per-test temporary folder. Helpers sign up
 * one account, set its balance through a test endpoint, build image jobs and wait on JobUpdated
 * for a chosen state. The cases cover success, per-shot charging with a short balance, live-video
 * clips, a failed task, resuming after a restart without a second submission, and cancellation
 * reaching the cloud task.
 */
using System.Net.Http.Json;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Jobs;

public class JobRunnerTests
{
    /// <summary>
    /// Shared by the balance helpers only; each runner built by Runner gets its own HttpClient.
    /// </summary>
    private static readonly HttpClient Http = new();
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own GUID folder for job files and
    /// outputs.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "aivideo-jobs-tests", Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Each call builds fresh settings from the given base URL and token. Passing a store lets a
    /// second runner read the jobs a first one saved; without one, a new JobStore is opened on
    /// _root.
    /// </summary>
    private JobRunner Runner(CloudStandIn.StandIn standIn, string token, JobStore? store = null) =>
        new(store ?? new JobStore(_root), new HttpClient(), () => new AppSettings { CloudBaseUrl = standIn.BaseUrl, CloudAccountToken = token },
            () => Path.Combine(_root, "output")) { PollInterval = TimeSpan.FromMilliseconds(20) };

    /// <summary>Signs up shop@example.com, whose balance the test's own call sets; returns its token.</summary>
    private static async Task<string> SignInAsync(CloudStandIn.StandIn standIn, int balanceCent = 1000)
    {
        var signIn = await Account.AccountTests.RegisterAsync(standIn, "shop@example.com");
        // The balance is set after sign-up, so it replaces whatever a new account starts with.
        await SetBalanceAsync(standIn, balanceCent);
        return signIn.Token;
    }

    private static async Task SetBalanceAsync(CloudStandIn.StandIn standIn, int balanceCent) =>
        (await Http.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "shop@example.com", balanceCent })).EnsureSuccessStatusCode();

    private static async Task<int> BalanceAsync(CloudStandIn.StandIn standIn, string token) =>
        (await new CloudAccountClient(Http).MeAsync(standIn.BaseUrl, token)).Account.BalanceCent;

    /// <summary>
    /// Defaults give one 1:1 shot at 1K. Each call gets a new Id, so updates for different jobs
    /// never match one another.
    /// </summary>
    private static JobRecord ImageJob(int count = 1, string aspect = "1:1") => new()
    {
        Id = Guid.NewGuid().ToString("N"),
        Title = "白T恤",
        TaskKind = JobTaskKind.Image,
        ImageGenerationCount = count,
        AspectRatioOverride = aspect,
        ImageResolution = "1K"
    };

    /// <summary>The job once <paramref name="reached"/> holds for it, as the runner reports it.</summary>
    private static async Task<JobRecord> UntilAsync(JobRunner runner, string id, Func<JobRecord, bool> reached, Action start)
    {
        // RunContinuationsAsynchronously keeps the awaiting test code from running inside the
        // runner's JobUpdated call.
        var seen = new TaskCompletionSource<JobRecord>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The handler is attached before start runs, so an update raised straight from Enqueue is
        // not missed; it stays attached for the runner's life.
        runner.JobUpdated += job =>
        {
            if (job.Id == id && reached(job)) seen.TrySetResult(job);
        };
        start();
        // A job that never reaches the state ends in a TimeoutException after 60 seconds instead
        // of hanging the test.
        return await seen.Task.WaitAsync(TimeSpan.FromSeconds(60));
    }

    private static (int Width, int Height) PngSize(string path)
    {
        // A PNG starts with an 8-byte signature and then the IHDR chunk's length and type, so
        // width and height are the big-endian 32-bit integers at bytes 16 and 20.
        var header = File.ReadAllBytes(path)[16..24];
        return ((header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3], (header[4] << 24) | (header[5] << 16) | (header[6] << 8) | header[7]);
    }

    [Fact]
    public async Task AQueuedJobRunsToDoneWithItsOutputsDownloaded()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var token = await SignInAsync(standIn);
        using var runner = Runner(standIn, token);
        var job = ImageJob(count: 2, aspect: "3:4");

        // Failed also satisfies Status >= Completed, as the next test shows, so this wait ends on
        // success or failure.
        var done = await UntilAsync(runner, job.Id, j => j.Status >= JobStatus.Completed, () => runner.Enqueue(job));

        Assert.Equal(JobStatus.Completed, done.Status);
        Assert.Equal(2, done.ImageOutputPaths.Count);
        // A 3:4 shot at 1K comes back as 768×1024, read from each file's PNG header.
        Assert.All(done.ImageOutputPaths, path => Assert.Equal((768, 1024), PngSize(path)));
        Assert.StartsWith(Path.Combine(_root, "output"), done.ImageOutputDirectory);
        // Reading the store back from disk shows the final status was saved, not only raised.
        Assert.Equal(JobStatus.Completed, JobStore.Read(_root).Single(saved => saved.Id == job.Id).Status);
        // A main account's job is kept under its own key, which the history compares with the signed-in identity's.
        Assert.True(CloudOwnerKey.Same(standIn.BaseUrl + "|account:" + CloudTokenClaims.Read(token)!.Subject, done.CloudOwnerKey));
    }

    [Fact]
    public async Task EachShotAndItsFinishPassArePaidAndAShortBalanceFailsTheJob()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        // Starting at 0 makes the first run fail. The balance after the top-up, 100 down to 70,
        // shows that the refused run took nothing.
        var token = await SignInAsync(standIn, 0);
        using var runner = Runner(standIn, token);
        var job = ImageJob(count: 2);
        job.PhotoFinish = new PhotoFinishSettings { Enabled = true };

        var refused = await UntilAsync(runner, job.Id, j => j.Status >= JobStatus.Completed, () => runner.Enqueue(job));
        Assert.Equal((JobStatus.Failed, "余额不足，请先充值。"), (refused.Status, refused.ErrorMessage));
        await SetBalanceAsync(standIn, 100);
        // The same record, now Failed, is enqueued again after the top-up and runs to completion.
        var done = await UntilAsync(runner, job.Id, j => j.Status >= JobStatus.Completed, () => runner.Enqueue(job));

        Assert.Equal(JobStatus.Completed, done.Status);
        // The finish pass writes a second file beside each shot, named after it with the -后期
        // suffix.
        Assert.All(done.ImageOutputPaths, path => Assert.True(File.Exists(Path.ChangeExtension(path, null) + "-后期.png")));
        // Two photos at the unit price (10) and the finish pass (5) each, as the batch quotes say.
        Assert.Equal(70, await BalanceAsync(standIn, token));
    }

    [Fact]
    public async Task ALiveJobMakesOneVideoPerReferenceIntoItsClips()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var token = await SignInAsync(standIn);
        using var runner = Runner(standIn, token);
        var pictures = Enumerable.Range(0, 3).Select(index => Path.Combine(_root, $"picture-{index}.png")).ToList();
        Directory.CreateDirectory(_root);
        // Only a PNG signature prefix is written; these files need no real image content here.
        pictures.ForEach(path => File.WriteAllBytes(path, [0x89, (byte)'P', (byte)'N', (byte)'G']));
        var job = new JobRecord
        {
            Id = Guid.NewGuid().ToString("N"),
            Title = "LIVE",
            TaskKind = JobTaskKind.LiveVideo,
            LiveVideo = new LiveVideoSpec { ReferencePaths = pictures[..2], ProductPaths = [pictures[2]] }
        };

        var done = await UntilAsync(runner, job.Id, j => j.Status >= JobStatus.Completed, () => runner.Enqueue(job));

        Assert.Equal(JobStatus.Completed, done.Status);
        Assert.Equal(2, done.LiveVideo!.Items.Count);
        Assert.Equal(2, done.LiveVideo.Items.Select(item => item.CloudJobId).Distinct().Count());
        Assert.All(done.LiveVideo.Items, item => Assert.True(File.Exists(item.OutputPath)));
        Assert.Equal(2, done.LiveVideo.Items.Select(item => item.OutputPath).Distinct().Count());
        // A live job keeps its results in each item's OutputPath and leaves OutputVideoPath unset.
        Assert.Null(done.OutputVideoPath);
        // The page quotes 500 a clip.
        Assert.Equal(0, await BalanceAsync(standIn, token));
    }

    [Fact]
    public async Task AFailedTaskMarksTheJobFailedWithItsReason()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        using var runner = Runner(standIn, await SignInAsync(standIn));
        // An aspect ratio the cloud does not accept fails the task, and the error message names
        // the value.
        var job = ImageJob(aspect: "wide");

        var failed = await UntilAsync(runner, job.Id, j => j.Status >= JobStatus.Completed, () => runner.Enqueue(job));

        Assert.Equal(JobStatus.Failed, failed.Status);
        Assert.Contains("wide", failed.ErrorMessage);
        Assert.Empty(failed.ImageOutputPaths);
    }

    [Fact]
    public async Task AnInterruptedJobResumesAfterTheStoreIsReloadedWithoutSubmittingAgain()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var job = ImageJob();
        var token = await SignInAsync(standIn);
        // This runner is not in a using block, because the handler below disposes it mid-run.
        var first = Runner(standIn, token);
        // The app closes once the shot has been submitted, before its result has been read.
        first.JobUpdated += j =>
        {
            // Disposing at the first Generating update stops the runner after the shot's task id
            // is recorded but before its result is read.
            if (j.Status == JobStatus.Generating) first.Dispose();
        };
        await UntilAsync(first, job.Id, j => j.Status == JobStatus.Generating, () => first.Enqueue(job));
        while (first.IsRunning(job.Id)) await Task.Delay(10);
        // The runner updates the enqueued record itself, so the task id is read from it here. The
        // resumed run must reuse this id rather than submit again.
        var taskId = job.ImageShotTaskIds[0];

        // A new JobStore on the same root reloads the saved record, which is still in Generating.
        using var second = Runner(standIn, token, new JobStore(_root));
        Assert.Equal(JobStatus.Generating, second.Jobs.Single().Status);
        // ResumeInterrupted must report exactly one job picked up.
        var done = await UntilAsync(second, job.Id, j => j.Status >= JobStatus.Completed, () => Assert.Equal(1, second.ResumeInterrupted()));

        Assert.Equal(JobStatus.Completed, done.Status);
        Assert.Equal(taskId, done.ImageShotTaskIds[0]);
        // A single attempt shows that the resume continued the first attempt instead of starting
        // another.
        Assert.Single(done.Attempts);
        Assert.True(File.Exists(done.ImageOutputPaths.Single()));
    }

    [Fact]
    public async Task ASubmissionThatWasNeverConfirmedIsNotSentAgainOnResume()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var store = new JobStore(_root);
        var job = ImageJob();
        // A record saved mid-submission and flagged unconfirmed stands for a crash after sending
        // but before the cloud replied. Resuming must fail it, not send it again.
        job.Status = JobStatus.Submitting;
        job.ImageSubmissionUnconfirmed = true;
        store.Save(job);
        using var runner = Runner(standIn, await SignInAsync(standIn), store);

        var failed = await UntilAsync(runner, job.Id, j => j.Status >= JobStatus.Completed, () => runner.ResumeInterrupted());

        Assert.Equal(JobStatus.Failed, failed.Status);
        Assert.Empty(failed.ImageShotTaskIds);
        // After the failure, JobRetryFactory can still tell that the image submission was
        // unconfirmed.
        Assert.True(JobRetryFactory.HasUnconfirmedImageSubmission(failed));
    }

    [Fact]
    public async Task CancellingARunningJobStopsItAndItsCloudTask()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        using var runner = Runner(standIn, await SignInAsync(standIn));
        var job = ImageJob();
        runner.JobUpdated += j =>
        {
            // Cancelling at the Generating update means a cloud task id already exists to check
            // afterwards.
            if (j.Status == JobStatus.Generating) runner.Cancel(j.Id);
        };

        var cancelled = await UntilAsync(runner, job.Id, j => j.Status == JobStatus.Cancelled, () => runner.Enqueue(job));

        Assert.Empty(cancelled.ImageOutputPaths);
        using var http = new HttpClient();
        // Querying the task directly shows that the cancel reached the cloud task, not only the
        // local record.
        var task = await new CloudGenerationClient(http, standIn.BaseUrl, null).GetAsync(cancelled.ImageShotTaskIds[0], CancellationToken.None);
        Assert.Equal("cancelled", task.Status);
    }
}
