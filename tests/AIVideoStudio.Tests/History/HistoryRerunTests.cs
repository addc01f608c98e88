using System.Net.Http.Json;
using AIVideoStudio.App;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Tests.ViewModels;
using CloudStandIn;

namespace AIVideoStudio.Tests.History;

[Collection("DataFolder")]
public sealed class HistoryRerunTests
{
    [Fact]
    public async Task ANewRunOfAShootMakesAsManyPhotosAsTheChosenCount()
    {
        await using var standIn = await StandIn.StartAsync();
        await MainViewModelTests.SignInAsync(standIn, "rerun@example.com");
        (await Services.HttpClient.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "rerun@example.com", balanceCent = 1000 }))
            .EnsureSuccessStatusCode();
        var main = new MainViewModel(new TestUi(), NullAssetPicker.Instance, false);
        var shoot = new JobRecord
        {
            Id = Guid.NewGuid().ToString("N"), Title = "白T恤", TaskKind = JobTaskKind.ClientShoot, ImageGenerationCount = 2,
            AspectRatioOverride = "1:1", ImageResolution = "1K", Status = JobStatus.Completed,
            ClientShoot = new ClientShootJobSpec { Shots = [new() { Prompt = "正面", TaskId = "t1" }, new() { Prompt = "侧面", TaskId = "t2" }] },
        };
        main.RegisterOrUpdateOotdJob(shoot);

        main.RerunAsNew(main.Jobs.Single(), 3);

        var rerun = main.Jobs.Single(item => item.Id != shoot.Id);
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (rerun.Status < JobStatus.Completed && DateTime.UtcNow < deadline) await Task.Delay(50);
        Assert.True(rerun.IsComplete);
        Assert.Equal(3, rerun.ImageShotsDone);
        Assert.Equal(["正面", "侧面", "正面"], rerun.Record.ClientShoot!.Shots.Select(shot => shot.Prompt));
    }
}
