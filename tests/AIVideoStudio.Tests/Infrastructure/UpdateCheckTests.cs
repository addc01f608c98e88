/*
 * Checks UpdateService against the CloudStandIn release list. With no releases, the check succeeds
 * with nothing to offer; after several are posted, the highest version is offered with its size
 * formatted. An unreachable server gives an unsucceeded result with a message instead of an
 * exception.
 */
using System.Net.Http.Json;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Infrastructure;

public class UpdateCheckTests
{
    [Fact]
    public async Task TheNewestReleaseAboveThisVersionIsOffered()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        using var http = new HttpClient();
        var updates = new UpdateService(http, () => standIn.BaseUrl);

        var none = await updates.CheckAsync(CancellationToken.None);
        Assert.True(none.Succeeded);
        Assert.False(none.HasUpdate);

        // 1.10.0 must beat 1.9.3 and 1.5.1, which holds only if version parts are compared as
        // numbers, not as text.
        foreach (var version in new[] { "1.5.1", "1.10.0", "1.9.3", UpdateService.CurrentVersion })
            (await http.PostAsJsonAsync(standIn.BaseUrl + "api/client/releases",
                new { version, downloadUrl = $"https://downloads.example/AIVIDEO-Setup-{version}.exe", sizeBytes = 1048576 })).EnsureSuccessStatusCode();

        var result = await updates.CheckAsync(CancellationToken.None);
        Assert.True(result.HasUpdate);
        Assert.Equal("1.10.0", result.Release!.Version);
        // 1048576 bytes is 1024 × 1024, so it is shown as 1.0 MB.
        Assert.Equal("1.0 MB", result.Release.SizeDisplay);
    }

    [Fact]
    public async Task AnUnreachableServerIsAFailedCheckNotAnError()
    {
        using var http = new HttpClient();
        // Nothing is expected to answer at this base URL, so the request itself fails.
        var result = await new UpdateService(http, () => "http://127.0.0.1:9/").CheckAsync(CancellationToken.None);

        Assert.False(result.Succeeded);
        Assert.False(result.HasUpdate);
        Assert.NotEmpty(result.Message);
    }
}
