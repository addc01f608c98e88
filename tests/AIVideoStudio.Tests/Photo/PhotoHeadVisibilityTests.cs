using System.Net.Http.Json;
using System.Text.Json;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Tests.Account;
using CloudStandIn;
using SkiaSharp;

namespace AIVideoStudio.Tests.Photo;

public sealed class PhotoHeadVisibilityTests : IDisposable
{
    private static readonly HttpClient Http = new();
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-head-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task ACoveredFaceGivesTheHeadTheModelBoxesPaidOnceAndAFailedLookCountsAsUnknown()
    {
        await using var standIn = await StandIn.StartAsync();
        var settings = new AppSettings { CloudBaseUrl = standIn.BaseUrl };
        CloudIdentity.ApplyMainAccount(settings, (await AccountTests.RegisterAsync(standIn, "head@example.com")).Token, "head@example.com");
        (await Http.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "head@example.com", balanceCent = 100 })).EnsureSuccessStatusCode();
        await Http.PostAsJsonAsync(standIn.BaseUrl + "api/vision/v1/stand-in/answers", new
        {
            content = JsonSerializer.Serialize(new { head_visible = true, face_covered = true, head_box = new[] { 0.25, 0, 0.75, 0.5 } }),
        });
        var photo = Pictures.Png(_folder, "phone-selfie.png", SKColors.Tan);
        var author = FastPhotoAuthor.Create(Http, () => settings, _ => { }, Path.Combine(_folder, "author"));

        var first = await PhotoHeadVisibility.ResolveAsync(photo, photo, _folder, 1, author, _ => { }, CancellationToken.None, false);
        var again = await PhotoHeadVisibility.ResolveAsync(photo, photo, _folder, 2, author, _ => { }, CancellationToken.None, false);
        await Http.PostAsJsonAsync(standIn.BaseUrl + "api/vision/v1/stand-in/failures", new { status = 500, message = "down", times = 1 });
        // A different picture is used, so the one-time 500 meets a fresh request rather than the
        // look already made for the first photo.
        var unknown = await PhotoHeadVisibility.ResolveAsync(Pictures.Png(_folder, "other.png", SKColors.Teal), photo, _folder, 3,
            author, _ => { }, CancellationToken.None, false);

        Assert.Equal((false, true, "head-visible-face-covered"), (first.Headless, first.FaceMayBeCovered, first.Decision));
        // Cutting the 48×64 picture to the box 0.25..0.75 across and 0..0.5 down gives 24×32.
        using (var head = SKBitmap.Decode(first.IdentityPath)) Assert.Equal((24, 32), (head.Width, head.Height));
        // Only IdentityPath may differ between the two calls; every other field, including the
        // decision, must match.
        Assert.Equal(first with { IdentityPath = again.IdentityPath }, again);
        // A failed look is not an error: the result comes back headless with the unknown decision.
        Assert.Equal((true, "visibility-unknown"), (unknown.Headless, unknown.Decision));
    }
}
