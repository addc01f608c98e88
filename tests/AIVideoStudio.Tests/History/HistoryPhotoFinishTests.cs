/*
 * Runs one image job with photo finish enabled through JobRunner against the server from
 * StandIn.StartAsync. It then checks how HistoryPage.PhotoFinishOf pairs the produced photo with
 * its finish file. The account is registered and given a balance first. The runner polls every 20
 * ms, and the test waits on JobUpdated for a status at or past Completed, for up to 60 seconds.
 */
using System.Net.Http.Json;
using AIVideoStudio.App;
using AIVideoStudio.App.Pages;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CloudStandIn;

namespace AIVideoStudio.Tests.History;

public class HistoryPhotoFinishTests
{
    [Fact]
    public async Task APhotoFinishedWithItsFinishPassIsComparedWithTheFinishTheRunnerSaved()
    {
        await using var standIn = await StandIn.StartAsync();
        var token = (await Account.AccountTests.RegisterAsync(standIn, "finish@example.com")).Token;
        (await Services.HttpClient.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "finish@example.com", balanceCent = 100 }))
            .EnsureSuccessStatusCode();
        var root = Directory.CreateTempSubdirectory("aivs-finish-").FullName;
        using var runner = new JobRunner(new JobStore(root), new HttpClient(), () => new AppSettings { CloudBaseUrl = standIn.BaseUrl, CloudAccountToken = token },
            () => Path.Combine(root, "output")) { PollInterval = TimeSpan.FromMilliseconds(20) };
        var job = new JobRecord
        {
            Id = Guid.NewGuid().ToString("N"), Title = "白T恤", TaskKind = JobTaskKind.Image, ImageGenerationCount = 1,
            AspectRatioOverride = "1:1", ImageResolution = "1K", PhotoFinish = new PhotoFinishSettings { Enabled = true },
        };
        // RunContinuationsAsynchronously keeps the awaiting test code from running inline on the
        // thread that raises JobUpdated.
        var done = new TaskCompletionSource<JobRecord>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Updates for other jobs and interim statuses are ignored; TrySetResult lets later updates
        // pass without throwing.
        runner.JobUpdated += update => { if (update.Id == job.Id && update.Status >= JobStatus.Completed) done.TrySetResult(update); };

        runner.Enqueue(job);
        var photo = Assert.Single((await done.Task.WaitAsync(TimeSpan.FromSeconds(60))).ImageOutputPaths);

        // The finish lies in the photo's folder under another existing name, and asking
        // PhotoFinishOf about the finish itself returns null.
        var finish = HistoryPage.PhotoFinishOf(photo);
        Assert.Equal(Path.GetDirectoryName(photo), Path.GetDirectoryName(finish));
        Assert.True(File.Exists(finish) && finish != photo);
        Assert.Null(HistoryPage.PhotoFinishOf(finish!));
    }
}
