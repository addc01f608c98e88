using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Services.StyleShootV2;
using SkiaSharp;

namespace AIVideoStudio.Tests.Shoot;

public sealed class OutfitAndCaptureTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-outfit-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void OutfitTakesTheUsersPieceFirstAndSkipsForbiddenOffSeasonAndRecentPieces()
    {
        var userJeans = Piece("u1", "我的牛仔裤", "BOTTOM", StyleShootV2CompanionSource.User);
        var style = new[]
        {
            Piece("s1", "半身裙", "BOTTOM", StyleShootV2CompanionSource.Background),
            Piece("s2", "雪地靴", "SHOES", StyleShootV2CompanionSource.Background),
            Piece("s3", "凉鞋", "SHOES", StyleShootV2CompanionSource.Background),
            Piece("s4", "乐福鞋", "SHOES", StyleShootV2CompanionSource.Background),
            Piece("s5", "草帽", "HAT", StyleShootV2CompanionSource.Background),
        };

        // A summer product keeps the boots out, the style forbids hats and the sandals were worn last time.
        var outfit = StyleShootV2OutfitResolver.Resolve("TOP", false, [userJeans], style, [], Path.Combine(_folder, "sheet.png"),
            null, null, "夏季短袖T恤", "TOP", new Dictionary<string, string> { ["HAT"] = "FORBIDDEN" }, [], 0, ["s3"], null, false);

        Assert.True(outfit.Ready);
        Assert.Equal(["u1", "s4"], outfit.Selected.Select(piece => piece.ItemId));
        Assert.True(File.Exists(outfit.SheetPath));
        var open = StyleShootV2OutfitResolver.Resolve("TOP", false, [userJeans], [], [], Path.Combine(_folder, "open.png"),
            null, null, "", "TOP", null, [], 0, [], null, false);
        Assert.Equal((false, "footwear"), (open.Ready, open.MissingRoles.Single()));
    }

    [Fact]
    public void CaptureLookComesFromTheDeclaredValueThenTheStylesWords()
    {
        Assert.Equal(CaptureLook.CameraFilm, CaptureLookPolicy.Parse("camera_film", "对镜自拍"));
        Assert.Equal(CaptureLook.PhoneSelfie, CaptureLookPolicy.Parse(null, "对镜自拍，手机"));
        Assert.Equal(CaptureLook.Natural, CaptureLookPolicy.Parse(null, "a quiet afternoon"));
        Assert.Null(CaptureLookPolicy.Resolve(null, ["a quiet afternoon"], null));
        // Most photos read as influencer shots, so a phone medium keeps that kind of phone shot.
        Assert.Equal(CaptureLook.PhoneInfluencer, CaptureLookPolicy.Resolve(
            new StyleCameraSignature("smartphone", null, null, null, null, "handheld", null, null),
            ["博主街拍", "小红书博主", "studio light"], null));
        Assert.Equal(CaptureLook.CameraStudio, CaptureLookPolicy.Resolve(null, ["白棚", "studio softbox", "手机"], null));
    }

    private StyleShootV2Companion Piece(string id, string name, string category, StyleShootV2CompanionSource source, string? english = null) =>
        new(id, name, category, Pictures.Png(_folder, id + ".png", SKColors.SkyBlue), source, english);
}
