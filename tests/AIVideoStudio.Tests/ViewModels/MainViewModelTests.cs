/*
 * Tests for MainViewModel and SettingsViewModel, each run against a StandIn server started inside
 * the test and disposed at its end. SignInAsync registers an account, can top up its balance
 * through the server's test endpoint, and saves the server address and main-account session into
 * the shared settings, which view models built afterwards read through Services. TestUi runs
 * posted work inline, so view-model updates land on the test's own thread. UntilAsync then polls
 * until background job processing reaches a wanted status.
 */
using System.Net.Http.Json;
using AIVideoStudio.App;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CloudStandIn;

namespace AIVideoStudio.Tests.ViewModels;

/// <summary>The UI thread of a test: work posted to it runs at once.</summary>
internal sealed class TestUi : IUiDispatcher
{
    /// <summary>
    /// Always reporting access means code that checks the thread takes its direct path and never
    /// posts.
    /// </summary>
    public bool HasThreadAccess => true;

    /// <summary>
    /// The action finishes before Post returns, so a status change is visible as soon as the
    /// posting code moves on.
    /// </summary>
    public void Post(Action action) => action();
}

/// <summary>
/// Both test classes share this collection, and xUnit does not run tests of one collection in
/// parallel, so they cannot overwrite each other's saved settings and job store.
/// </summary>
[Collection("DataFolder")]
public class MainViewModelTests
{
    /// <summary>
    /// Signs <paramref name="email"/> in as a main account in the app's settings, against the stand-in;
    /// the test's own call gives it <paramref name="balanceCent"/>.
    /// </summary>
    internal static async Task SignInAsync(StandIn standIn, string email, int balanceCent = 0)
    {
        var signIn = await Account.AccountTests.RegisterAsync(standIn, email);
        // With a balance of 0 no top-up is sent, and the account keeps its balance from
        // registration, which the sign-out test expects to show as ¥0.00.
        if (balanceCent > 0)
            (await Services.HttpClient.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email, balanceCent })).EnsureSuccessStatusCode();
        // Changes go to a copy, which takes effect only when SaveSettings stores it.
        var settings = Services.CloneCurrentSettings();
        settings.CloudBaseUrl = standIn.BaseUrl;
        CloudIdentity.ApplyMainAccount(settings, signIn.Token, email);
        settings.CloudMainAccountId = signIn.Account.Id;
        Services.SaveSettings(settings);
    }

    /// <summary>
    /// A fresh Guid per call keeps jobs from separate tests apart in the shared job store.
    /// </summary>
    private static JobRecord PhotoJob() => new()
    {
        Id = Guid.NewGuid().ToString("N"),
        Title = "白T恤",
        TaskKind = JobTaskKind.ClientShoot,
        ImageGenerationCount = 1,
        AspectRatioOverride = "1:1",
        ImageResolution = "1K"
    };

    private static async Task UntilAsync(Func<bool> reached)
    {
        // The predicate is checked before each 50 ms pause, and the test fails once 60 seconds
        // pass without it holding.
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (!reached())
        {
            Assert.True(DateTime.UtcNow < deadline, "the job did not finish in time");
            await Task.Delay(50);
        }
    }

    [Fact]
    public async Task AnEnqueuedJobRunsToDoneInTheJobList()
    {
        await using var standIn = await StandIn.StartAsync();
        await SignInAsync(standIn, "shop@example.com", 100);
        var main = new MainViewModel(new TestUi(), NullAssetPicker.Instance, false);
        var job = PhotoJob();

        // Enqueueing adds the item and starts work before returning, which is why Jobs and
        // IsRunning can be checked straight away.
        main.EnqueueClientShoot(job);
        var item = main.Jobs.First();
        Assert.Equal(job.Id, item.Id);
        Assert.True(main.IsRunning);
        // The wait ends at Completed or any status ordered after it, so IsComplete is asserted
        // separately.
        await UntilAsync(() => item.Status >= JobStatus.Completed);

        Assert.True(item.IsComplete);
        Assert.Equal(1, item.ImageShotsDone);
        Assert.False(main.IsRunning);
        Assert.Contains(Services.JobStore.Jobs, saved => saved.Id == job.Id && saved.Status == JobStatus.Completed);
    }

    [Fact]
    public async Task AnUnconfirmedSubmissionIsOnlySentAgainOnRetry()
    {
        await using var standIn = await StandIn.StartAsync();
        await SignInAsync(standIn, "retry@example.com", 100);
        var main = new MainViewModel(new TestUi(), NullAssetPicker.Instance, false);
        var job = PhotoJob();
        // A failed job whose image submission is marked unconfirmed.
        job.Status = JobStatus.Failed;
        job.ImageSubmissionUnconfirmed = true;
        main.RegisterOrUpdateOotdJob(job);
        var item = main.Jobs.First();

        // Without retry the call returns false and leaves the job Failed.
        Assert.False(await main.GenerateMissingImagesAsync(item));
        Assert.Equal(JobStatus.Failed, item.Status);
        // Only with retry set does it submit again and start the job.
        Assert.True(await main.GenerateMissingImagesAsync(item, retry: true));
        await UntilAsync(() => item.Status is JobStatus.Completed or JobStatus.Failed);
        Assert.True(item.IsComplete);
    }

    [Fact]
    public async Task SigningOutForgetsTheSessionButKeepsTheEmail()
    {
        await using var standIn = await StandIn.StartAsync();
        await SignInAsync(standIn, "leave@example.com");
        var main = new MainViewModel(new TestUi(), NullAssetPicker.Instance, false);
        await main.RefreshAccountCommand.ExecuteAsync(null);
        Assert.Equal(("leave@example.com", "¥0.00"), (main.AccountEmailText, main.AccountBalanceText));

        // Signing out clears the token and main-account id, but the login email stays available as
        // a prefill.
        main.SignOutCommand.Execute(null);

        Assert.False(main.IsSignedIn);
        Assert.Null(Services.Settings.CloudAccountToken);
        Assert.Null(Services.Settings.CloudMainAccountId);
        Assert.Equal("leave@example.com", CloudIdentity.LoginEmailPrefill(Services.Settings));
        Assert.Equal("未登录", main.AccountEmailText);
    }

    [Fact]
    public async Task TheReconciliationListsTheAccountsChargedJobs()
    {
        await using var standIn = await StandIn.StartAsync();
        await SignInAsync(standIn, "ledger@example.com");
        (await Services.HttpClient.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "ledger@example.com", balanceCent = 100 }))
            .EnsureSuccessStatusCode();
        // Settings come from a lambda, so the client uses the address saved by SignInAsync.
        var billing = new CloudBillingClient(Services.HttpClient, () => Services.Settings, null);
        var held = await billing.AuthorizeAsync(new("aiimage-shot", "image-2.5-sunburst", 1, "job-1", BillingMode.Usage, "4K"), CancellationToken.None);
        // Settling one unit turns the hold into a charge for job-1.
        await billing.SettleAsync(held.UsageId, 1, CancellationToken.None);
        var main = new MainViewModel(new TestUi(), NullAssetPicker.Instance, false);
        var photo = PhotoJob();
        main.EnqueueClientShoot(photo);
        await UntilAsync(() => main.Jobs.First().Status >= JobStatus.Completed);

        await main.ResetAndLoadReconciliationAsync();

        // The photo job, charged 10 cents, is listed before job-1, which was charged earlier.
        Assert.Equal([(photo.Id, 10), ("job-1", held.AmountCent)], main.ReconciliationJobs.Select(job => (job.JobId, job.BilledCent)));
        // The total is divided by 100m and formatted to two decimals; for a hold of 40 cents, (40
        // + 10) / 100 gives "¥0.50".
        Assert.Equal($"共 2 个任务，本页已扣费 ¥{(held.AmountCent + 10) / 100m:N2}", main.ReconciliationSummary);
    }

    [Fact]
    public async Task TheCloudAddressTypedInSettingsIsTheOneTheAccountIsReadFrom()
    {
        await using var standIn = await StandIn.StartAsync();
        await SignInAsync(standIn, "address@example.com");
        // An address of only a space counts as no provider.
        var settings = new SettingsViewModel { CloudBaseUrl = " " };
        Assert.True(settings.HasNoProvider);

        // Setting the address on this view model is enough for a MainViewModel built afterwards to
        // read the account from it.
        settings.CloudBaseUrl = standIn.BaseUrl;
        var main = new MainViewModel(new TestUi(), NullAssetPicker.Instance, false);
        await main.RefreshAccountCommand.ExecuteAsync(null);

        Assert.False(settings.HasNoProvider);
        Assert.Equal("¥0.00", main.AccountBalanceText);
    }

    [Fact]
    public void TheSettingsPageSavesTheOutputFolderAndBoundedConcurrency()
    {
        var folder = Path.Combine(Path.GetTempPath(), "aivideo-output-" + Guid.NewGuid().ToString("N"));
        // Both values are out of range: 50 is above the cap and 0 below the minimum.
        var settings = new SettingsViewModel { OutputDirectory = folder, MaxConcurrentJobs = 50, BoardConcurrency = 0 };

        settings.SaveOutputDirectory();
        settings.SaveCommand.Execute(null);
        // Changing the index saves at once, since a new SettingsViewModel reads it back as 1.
        settings.ImageResolutionIndex = 1;

        Assert.Equal(folder, Services.ResolveOutputDirectory());
        // Saving clamps 50 down to 8 and raises 0 to 1, and index 1 is stored as "4K".
        Assert.Equal((8, 1, "4K"), (Services.Settings.MaxConcurrentJobs, Services.Settings.BoardConcurrency, Services.Settings.DefaultImageResolution));
        // The view model's own properties are doubles and show the clamped values too.
        Assert.Equal((8d, 1d), (settings.MaxConcurrentJobs, settings.BoardConcurrency));
        Assert.Equal(1, new SettingsViewModel().ImageResolutionIndex);
    }
}
