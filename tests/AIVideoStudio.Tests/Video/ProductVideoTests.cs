/*
 * Drives the product video view model against a locally started CloudStandIn service, with each
 * test in its own temp folder that Dispose deletes. StartAsync registers a seller and builds the
 * view model with that account's URL and token. It restores saved sessions, then adds one product
 * image and a theme. It also returns a delegate that sets the seller's balance through the
 * service's test endpoint. The first test walks from scripts through a paid choice, an edit, a
 * storyboard and a paid video, then restores a second view model from the same folder. The second
 * test checks reset and how projects listed by the cloud merge into the local rail.
 */
using System.Net.Http.Json;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Tests.Account;

namespace AIVideoStudio.Tests.Video;

public sealed class ProductVideoTests : IDisposable
{
    /// <summary>
    /// A fresh directory per test instance, so tests never read one another's saved sessions or
    /// files.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-product-video-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// The balance delegate takes a value in cents and posts it for the same email that was
    /// registered, so it always tops up this seller's account.
    /// </summary>
    private async Task<(ProductVideoViewModel Video, string Token, Func<int, Task> SetBalance)> StartAsync(CloudStandIn.StandIn standIn, HttpClient http)
    {
        var token = (await AccountTests.RegisterAsync(standIn, "seller@example.com")).Token;
        // The same temp folder serves both folder arguments, so the restore at the end of the
        // first test and the deleted sessions.json in the second test point at what this instance
        // wrote.
        var video = new ProductVideoViewModel(http, () => (standIn.BaseUrl, token), _folder, _ => { }, () => _folder);
        await video.RestoreAsync();
        var product = Path.Combine(_folder, "product.png");
        // Three arbitrary bytes are enough for the file to exist; the test never reads the image
        // back.
        await File.WriteAllBytesAsync(product, [1, 2, 3]);
        video.AddProductImages([product]);
        video.Theme = "夏季连衣裙";
        return (video, token, async cent => (await http.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance",
            new { email = "seller@example.com", balanceCent = cent })).EnsureSuccessStatusCode());
    }

    /// <summary>Scripts drafted, one chosen and edited, its storyboard made, the paid video refused without balance and made with one.</summary>
    [Fact]
    public async Task AnEditedScriptGivesAStoryboardAndThePaidVideoWaitsForBalance()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        using var http = new HttpClient();
        var (video, token, setBalance) = await StartAsync(standIn, http);

        await video.GenerateScriptsAsync();
        Assert.Equal(3, video.Scripts.Count);
        Assert.True(video.InputsLocked);
        await video.ChooseScriptAsync(video.Scripts[1]);
        // With the new account's balance the choice is refused, and no script stays selected.
        Assert.Contains("余额不足", video.ProblemText);
        Assert.False(video.HasSelectedScript);

        // The balance is set to exactly the choice price plus three images, which is the
        // storyboard cost asserted below. After both are paid the balance is zero, so the first
        // video submit must fail.
        await setBalance(video.ScriptChooseCent + 3 * video.ImageCent);
        await video.ChooseScriptAsync(video.Scripts[1]);
        Assert.True(video.Scripts[1].IsSelected);
        // Two shots of 8 and 7 seconds, checked by the local rules before the edit is saved; the
        // saved title and shot count show on the chosen script.
        var edit = new ProductVideoScriptEdit("裙摆特写", "面料", "两个镜头", "海边", [Shot(1, 8), Shot(2, 7)], video.DurationSeconds);
        ProductVideoScriptRules.ValidateEdit(edit);
        await video.SaveEditAsync(edit);
        Assert.Equal(("裙摆特写", 2), (video.Scripts[1].Title, video.SelectedScript!.Shots.Count));

        // A storyboard of two planned shots that also needs an identity image costs three images,
        // 2 + 1 = 3, times ImageCent.
        var plan = (await video.PreviewStoryboardAsync())!.Storyboard!;
        Assert.Equal((2, true, 3 * video.ImageCent), (plan.PlannedCount, plan.IdentityNeeded, plan.CostCent));
        await video.GenerateStoryboardAsync();
        Assert.True(video.AnySessionNeedsPolling);
        // One poll is enough for both storyboard images to arrive and fill every slot.
        await video.PollSessionsAsync();
        Assert.Equal(2, video.Images.Count);
        Assert.All(video.StoryboardSlots, slot => Assert.True(slot.HasImage));
        Assert.Equal(ProductVideoAction.Video, video.PrimaryAction);

        await video.SubmitVideoAsync();
        Assert.Equal("FAILED", video.VideoState);
        Assert.Contains("余额不足", video.VideoError);
        // After the refusal the balance is set to the video price alone, and the second submit is
        // accepted.
        await setBalance(video.VideoCent);
        await video.SubmitVideoAsync();
        Assert.Equal("RUNNING", video.VideoState);
        // This poll finishes the video and downloads it to CurrentLocalVideoPath.
        await video.PollSessionsAsync();
        Assert.True(File.Exists(video.CurrentLocalVideoPath));
        Assert.Equal(ProductVideoAction.OpenTaskFolder, video.PrimaryAction);

        // A second view model over the same folder restores the project id, the theme and the
        // local video path.
        var restored = new ProductVideoViewModel(http, () => (standIn.BaseUrl, token), _folder, _ => { }, () => _folder);
        await restored.RestoreAsync();
        Assert.Equal((video.ProjectId, "夏季连衣裙", video.CurrentLocalVideoPath), (restored.ProjectId, restored.Theme, restored.CurrentLocalVideoPath));
    }

    /// <summary>A project reset leaves this machine's list (not the cloud's) and its inputs go on in a new draft; a project without local inputs can't be copied.</summary>
    [Fact]
    public async Task AResetProjectStaysOffTheRailAndKeepsItsInputs()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        using var http = new HttpClient();
        var (video, _, _) = await StartAsync(standIn, http);
        await video.GenerateScriptsAsync();
        var projectId = video.ProjectId;

        // Reset clears the project id but keeps the theme and product images for the next draft.
        video.ResetProject();
        Assert.Null(video.ProjectId);
        Assert.Equal("夏季连衣裙", video.Theme);
        Assert.Single(video.ProductImages);
        var listed = await video.ListProjectsAsync();
        Assert.Equal(projectId, Assert.Single(listed).ProjectId);
        video.MergeProjects(listed);
        Assert.DoesNotContain(video.RailSessions, session => session.ProjectId == projectId);

        // Removing the local sessions file leaves the next view model with no local record, and it
        // is given an empty token. Its rail entry for the project then comes only from the cloud
        // list, so DuplicateSession returns null.
        File.Delete(Path.Combine(_folder, "product-video", "sessions.json"));
        var elsewhere = new ProductVideoViewModel(http, () => (standIn.BaseUrl, ""), _folder, _ => { }, () => _folder);
        await elsewhere.RestoreAsync();
        elsewhere.MergeProjects(listed);
        var cloudOnly = elsewhere.RailSessions.Single(session => session.ProjectId == projectId);
        Assert.Null(elsewhere.DuplicateSession(cloudOnly));
    }

    private static ProductVideoShot Shot(int index, int seconds) =>
        new() { Index = index, Seconds = seconds, VisualCn = $"画面 {index}", ActionCn = "转身", CameraCn = "近景", ProductFocusCn = "裙摆" };
}
