/*
 * Tests CloudModelPortraitClient against a CloudStandIn server, with CloudModelLibraryClient for
 * saved models. RefreshAsync, SaveAsync and AbandonAsync take no job id, so each client works on
 * the job its last begin call started. A portrait goes from pending to done, yields its images and
 * is saved as a model under the job's id; a second one is abandoned, after which ReadAsync finds
 * nothing. Keeping the uploaded face without authorisation gets 400. A digital human is made in
 * two stages, head then body, and a stale price quote gets 409.
 */
using AIVideoStudio.Core.Services;
using SkiaSharp;

namespace AIVideoStudio.Tests.Models;

public sealed class ModelPortraitTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-portrait-").FullName;
    /// <summary>
    /// One HttpClient serves both clients in each test and is disposed along with the folder.
    /// </summary>
    private readonly HttpClient _http = new();

    public void Dispose()
    {
        _http.Dispose();
        Directory.Delete(_folder, true);
    }

    [Fact]
    public async Task APortraitIsStartedRefreshedToDoneSavedAndAnotherAbandoned()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var token = await Account.AccountTests.RegisterWithBalanceAsync(standIn, "dana@example.com", 100);
        var portraits = new CloudModelPortraitClient(_http, standIn.BaseUrl, token, Path.Combine(_folder, "portraits"), _ => { });
        var library = new CloudModelLibraryClient(_http, standIn.BaseUrl, token, Path.Combine(_folder, "models"));
        var photo = ModelLibraryTests.Png(_folder, "dana.png", SKColors.Orange);
        // Before anything is begun, ReadAsync finds no portrait.
        Assert.Null(await portraits.ReadAsync(CancellationToken.None));

        // With preserve, the first flag set to true is accepted; the same call with it false is
        // refused in the next test.
        var started = await portraits.BeginAsync(photo, "preserve", true, false, CancellationToken.None, "短发");
        Assert.True(started.IsPending);
        // One refresh already finds the job SUCCEEDED and no longer pending.
        var done = await portraits.RefreshAsync(CancellationToken.None);
        Assert.Equal(("SUCCEEDED", false), (done.Status, done.IsPending));
        using (var sheet = SKBitmap.Decode(await portraits.PhotoAsync(done, CancellationToken.None)))
            Assert.True(sheet.Width > 0);
        // The panel's 单人头像 preview.
        using (var head = SKBitmap.Decode(await portraits.AvatarAsync(done, CancellationToken.None)))
            Assert.True(head.Width > 0);
        var saved = await portraits.SaveAsync(library, "Dana", "FEMALE", CancellationToken.None);
        Assert.True(saved.Saved);
        // The model is looked up by the portrait's JobId, so saving keeps that id.
        Assert.Equal("Dana", (await library.GetAsync(started.JobId)).Name);

        // A new person from the photo needs no portrait authorisation; stopping the wait forgets it here only.
        var remake = await portraits.BeginAsync(photo, "new", false, true, CancellationToken.None);
        // Abandoning returns the remade job as ABANDONED and not pending, and the later ReadAsync
        // shows the client holds no current job.
        var abandoned = await portraits.AbandonAsync();
        Assert.Equal((remake.JobId, "ABANDONED", false), (abandoned.JobId, abandoned.Status, abandoned.IsPending));
        Assert.Null(await portraits.ReadAsync(CancellationToken.None));
    }

    [Fact]
    public async Task KeepingTheUploadedFaceNeedsThePortraitAuthorisation()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var portraits = new CloudModelPortraitClient(_http, standIn.BaseUrl, ModelLibraryTests.Token("eve"), _folder, _ => { });

        // preserve with both flags false is answered with 400 Bad Request, and no current portrait
        // is left behind.
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() => portraits.BeginAsync(
            ModelLibraryTests.Png(_folder, "eve.png", SKColors.Gray), "preserve", false, false, CancellationToken.None));
        Assert.Equal(System.Net.HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Null(await portraits.ReadAsync(CancellationToken.None));
    }

    [Fact]
    public async Task ADigitalHumanMakesItsHeadThenItsBodyAndIsSavedWithItsSpecAndFace()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var token = await Account.AccountTests.RegisterWithBalanceAsync(standIn, "fay@example.com", 200);
        var portraits = new CloudModelPortraitClient(_http, standIn.BaseUrl, token, Path.Combine(_folder, "portraits"), _ => { });
        var library = new CloudModelLibraryClient(_http, standIn.BaseUrl, token, Path.Combine(_folder, "models"));
        var face = ModelLibraryTests.Png(_folder, "fay.png", SKColors.Orange);
        // The saved model must return this spec equal, negative waist included.
        var spec = new DigitalHumanSpec { HeightCm = 168, Waist = -3, Hairstyle = "bob" };
        // The quote carries the prices that the begin call must echo to the server.
        var quote = await portraits.GetDigitalHumanCapabilitiesAsync(CancellationToken.None);

        // A price other than the one the cloud charges now is refused before anything starts.
        var stale = await Assert.ThrowsAsync<HttpRequestException>(() => portraits.BeginDigitalHumanAsync(face, spec,
            quote! with { HeadPriceCent = 40 }, true, "preserve", false, null, null, null, CancellationToken.None));
        Assert.Equal(System.Net.HttpStatusCode.Conflict, stale.StatusCode);

        var job = await portraits.BeginDigitalHumanAsync(face, spec, quote, true, "preserve", false, null, null, null, CancellationToken.None);
        var head = await portraits.RefreshAsync(CancellationToken.None);
        // After the head stage the job waits at AWAITING_BODY, not pending, with the body stage
        // ready to start.
        Assert.Equal(("AWAITING_BODY", true, false), (head.Status, head.CanStartDigitalHumanBody, head.IsPending));
        using (var sheet = SKBitmap.Decode(await portraits.HeadPhotoAsync(head, CancellationToken.None)))
            Assert.True(sheet.Width > 0);

        // Starting the body through RetryDigitalHumanBodyAsync makes the job pending again until
        // the next refresh reports SUCCEEDED.
        Assert.True((await portraits.RetryDigitalHumanBodyAsync(true, CancellationToken.None)).IsPending);
        Assert.Equal("SUCCEEDED", (await portraits.RefreshAsync(CancellationToken.None)).Status);
        await portraits.SaveAsync(library, "Fay", "FEMALE", CancellationToken.None);
        var model = await library.GetAsync(job.JobId);
        Assert.Equal((true, spec), (model.IsDigitalHuman, model.DigitalHuman));
        // The library keeps the uploaded face, byte for byte, as the model's source photo.
        Assert.Equal(File.ReadAllBytes(face), File.ReadAllBytes(await library.SourcePhotoAsync(model)));
    }
}
