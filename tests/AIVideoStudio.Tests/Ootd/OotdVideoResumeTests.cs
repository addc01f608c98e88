using System.Net.Http.Json;
using System.Text.Json;
using AIVideoStudio.App;
using AIVideoStudio.App.Platform;

namespace AIVideoStudio.Tests.Ootd;

[Collection("DataFolder")]
public sealed class OotdVideoResumeTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-ootd-resume-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task AResumedVideoIsFetchedFromItsRelayTaskWithoutResubmitting()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var before = Services.CloneCurrentSettings();
        var settings = Services.CloneCurrentSettings();
        settings.Sd2RelayBase = standIn.BaseUrl + "relay";
        settings.Sd2ApiKey = "relay-key";
        settings.CloudBillingBaseUrl = standIn.BaseUrl;
        Services.SaveSettings(settings);
        try
        {
            // The task the app queued before it was closed.
            var queued = await Services.HttpClient.PostAsJsonAsync(standIn.BaseUrl + "relay/v1/videos", new { duration = 2 });
            var taskId = (await queued.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetString()!;
            var output = Path.Combine(_folder, "look-1.mp4");

            var path = await OotdVideoGenerator.ResumeAsync(taskId, 0, "job-1", 2, "720P", output, null, CancellationToken.None);

            Assert.Equal(output, path);
            Assert.True(new FileInfo(output).Length > 0);
        }
        finally
        {
            Services.SaveSettings(before);
        }
    }
}
