/*
 * Tests the V2 style shoot pipeline with no server. Each shoot runs the target plan builder, then
 * the outfit resolver (which picks companion pieces and writes a sheet), then the preparer
 * (readiness and shots), then the job builder (a queued JobRecord). Further tests cover the
 * reasons that block a shoot, resubmission matching, outfit selection rules and capture-look
 * parsing. PrepareAsync runs the full chain for a three-shot TOP job with two background
 * companions and two plates. Picture reuses an existing file of the same name, so repeated
 * preparations in one test share identical inputs.
 */
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Services.StyleShootV2;
using SkiaSharp;

namespace AIVideoStudio.Tests.Shoot;

public sealed class StyleShootV2Tests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-v2-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task ProductAndStyleArePreparedIntoTheShotsThePlanAsksFor()
    {
        // The PhoneSnapshot look is checked below as "phone_snapshot" on the spec.
        var (job, _) = await PrepareAsync("job-1", Picture("product", SKColors.White), CaptureLook.PhoneSnapshot);

        var shots = job.ClientShoot!.Shots;
        Assert.Equal(3, shots.Count);
        // Each shot's prompt is also written to its PromptPath with the same text.
        Assert.All(shots, shot => Assert.Equal(shot.Prompt, File.ReadAllText(shot.PromptPath)));
        // Identity, product and outfit sheet go with every shot; the two plates take turns.
        Assert.Equal(["identity", "product", "outfit-sheet", "plate-a"], shots[0].ReferencePaths.Select(Path.GetFileNameWithoutExtension));
        // The two plates alternate across the three shots: a, b, a.
        Assert.Equal(["plate-a", "plate-b", "plate-a"], shots.Select(shot => Path.GetFileNameWithoutExtension(shot.ReferencePaths[^1])));
        // Companions appear by English name with their role, joined by "; ".
        Assert.Contains("blue jeans (lower); white sneakers (footwear)", shots[0].Prompt);
        Assert.Equal(("phone_snapshot", "TOP", JobStatus.Queued), (job.ClientShoot.CaptureLook, job.ClientShoot.WearingRole, job.Status));
    }

    [Fact]
    public void ShootWithoutWhatItNeedsIsBlockedWithItsReasons()
    {
        // A TOP with no companion pieces leaves the lower and footwear roles unfilled.
        var outfit = StyleShootV2OutfitResolver.Resolve("TOP", false, [], [], [], Path.Combine(_folder, "sheet.png"), null, null,
            "white tee", "TOP", null, [], 0, [], null, false);
        // A count of 12 and line "Z" add count_out_of_range and line_unsupported.
        var request = Request(12, null) with { Line = "Z" };
        // The identity file is never written and the background paths are empty, which adds
        // identity_missing and background_missing.
        var prepared = StyleShootV2Preparer.Prepare(request, Recipe(outfit), new StyleShootV2Assets(Path.Combine(_folder, "no-identity.png"),
            Picture("product", SKColors.White), "", ""), outfit, null, 0, null, true, null, null, null);

        Assert.False(prepared.Readiness.CanShoot);
        Assert.Empty(prepared.Shots);
        // All reasons are collected in this order instead of stopping at the first, and no shots
        // are made while CanShoot is false.
        Assert.Equal(["identity_missing", "background_missing", "line_unsupported", "count_out_of_range", "outfit_incomplete:lower,footwear"],
            prepared.Readiness.BlockingReasons);
    }

    [Fact]
    public async Task ResubmittedShootFindsThePreparedJobInsteadOfPayingTwice()
    {
        var product = Picture("product", SKColors.White);
        var (first, _) = await PrepareAsync("job-1", product, null);
        // Same product, different job id: because Picture reuses files, every input matches, and
        // FindExisting returns the first job.
        var (again, _) = await PrepareAsync("job-2", product, null);
        Assert.Same(first, ClientShootIdempotency.FindExisting([first], again));

        var otherProduct = Picture("other-product", SKColors.Gray);
        // Changing only the product picture is enough for FindExisting to find no match.
        var (changed, _) = await PrepareAsync("job-3", otherProduct, null);
        Assert.Null(ClientShootIdempotency.FindExisting([first], changed));
    }

    [Fact]
    public void OutfitTakesTheUsersPieceFirstAndSkipsForbiddenOffSeasonAndRecentPieces()
    {
        // The user's jeans take the lower role ahead of the style's skirt.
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
        // Only u1 and s4 are kept: the skirt's role is already filled by the jeans, the boots are
        // off-season, the sandals (s3) are listed as recent and hats are forbidden.
        Assert.Equal(["u1", "s4"], outfit.Selected.Select(piece => piece.ItemId));
        Assert.True(File.Exists(outfit.SheetPath));
        // With no style pieces, the user's jeans fill the lower role, so footwear is the only
        // missing role.
        var open = StyleShootV2OutfitResolver.Resolve("TOP", false, [userJeans], [], [], Path.Combine(_folder, "open.png"),
            null, null, "", "TOP", null, [], 0, [], null, false);
        Assert.Equal((false, "footwear"), (open.Ready, open.MissingRoles.Single()));
    }

    [Fact]
    public void CaptureLookComesFromTheDeclaredValueThenTheStylesWords()
    {
        // A declared value wins over the style's words.
        Assert.Equal(CaptureLook.CameraFilm, CaptureLookPolicy.Parse("camera_film", "对镜自拍"));
        Assert.Equal(CaptureLook.PhoneSelfie, CaptureLookPolicy.Parse(null, "对镜自拍，手机"));
        Assert.Equal(CaptureLook.Natural, CaptureLookPolicy.Parse(null, "a quiet afternoon"));
        // Resolve returns null when no word points at any look.
        Assert.Null(CaptureLookPolicy.Resolve(null, ["a quiet afternoon"], null));
        // Most photos read as influencer shots, so a phone medium keeps that kind of phone shot.
        Assert.Equal(CaptureLook.PhoneInfluencer, CaptureLookPolicy.Resolve(
            new StyleCameraSignature("smartphone", null, null, null, null, "handheld", null, null),
            ["博主街拍", "小红书博主", "studio light"], null));
        // Two studio words outweigh the one phone word, so the result is CameraStudio.
        Assert.Equal(CaptureLook.CameraStudio, CaptureLookPolicy.Resolve(null, ["白棚", "studio softbox", "手机"], null));
    }

    private async Task<(JobRecord Job, StyleShootV2Prepared Prepared)> PrepareAsync(string jobId, string product, CaptureLook? capture)
    {
        // Each job gets its own work folder, so its outfit sheet and prompts do not overwrite
        // another job's.
        var work = Directory.CreateDirectory(Path.Combine(_folder, jobId)).FullName;
        var pieces = new[]
        {
            Piece("p-jeans", "牛仔裤", "BOTTOM", StyleShootV2CompanionSource.Background, "blue jeans"),
            Piece("p-shoes", "白色运动鞋", "SHOES", StyleShootV2CompanionSource.Background, "white sneakers"),
        };
        var plan = StyleShootV2TargetPlanBuilder.Build([product], false, null, "TOP", "T恤", "white cotton tee");
        var outfit = StyleShootV2OutfitResolver.Resolve(plan.Role, false, [], pieces, [], Path.Combine(work, "outfit-sheet.png"),
            null, null, plan.Description, plan.Category, null, [], 7, [], null, false);
        var plates = new[] { Picture("plate-a", SKColors.Beige), Picture("plate-b", SKColors.Tan) };
        var request = Request(3, capture);
        // The first plate is the main background, and both plates are given as
        // BackgroundPlatePaths so the shots can take turns.
        var assets = new StyleShootV2Assets(Picture("identity", SKColors.Pink), plan.ProductPath, outfit.SheetPath!, plates[0],
            BackgroundPlatePaths: plates);
        var prepared = StyleShootV2Preparer.Prepare(request, Recipe(outfit), assets, outfit, null, 7, null, true, null, null, null);
        var job = await StyleShootV2JobBuilder.BuildAsync(jobId, "风格拍摄V2", request, prepared, [product],
            Path.Combine(_folder, "out", jobId), work, null, CancellationToken.None);
        return (job, prepared);
    }

    /// <summary>
    /// Builds a request with the given count, Auto framing, a 3:4 aspect, "2K", line "a",
    /// backgrounds from the style and the TOP role.
    /// </summary>
    private static StyleShootV2Request Request(int count, CaptureLook? capture) => StyleShootV2RequestFactory.From(
        new StyleShootV2UiInput(count, [PhotoFraming.Auto], "3:4", "2K", "a", false, false, capture,
            StyleShootV2BackgroundSource.Style, "TOP"));

    /// <summary>
    /// Companion names use NameEnglish when present, else the Chinese name. Roles come from
    /// CompanionRoleForCategory, or "" when it returns null.
    /// </summary>
    private static StyleShootV2Recipe Recipe(StyleShootV2OutfitResolution outfit) => new("white cotton tee",
        outfit.Selected.Select(piece => piece.NameEnglish ?? piece.Name).ToArray(), "the selected style background plate",
        StyleShootV2BackgroundKind.Campaign, false, null, null, [], [], null, null, "TOP", LowerHalfCrop.None,
        outfit.Selected.Select(piece => StyleShootV2TargetRole.CompanionRoleForCategory(piece.Category) ?? "").ToArray(), null);

    private StyleShootV2Companion Piece(string id, string name, string category, StyleShootV2CompanionSource source, string? english = null) =>
        new(id, name, category, Picture(id, SKColors.SkyBlue), source, english);

    private string Picture(string name, SKColor color)
    {
        var path = Path.Combine(_folder, name + ".png");
        // Reusing an existing file keeps every picture path stable across repeated PrepareAsync
        // calls in one test.
        return File.Exists(path) ? path : Pictures.Png(_folder, name + ".png", color);
    }
}
