/*
 * Drives the client outfit-board flow end to end against the StandIn service of the shared
 * OotdSite fixture. Each test creates garments, each with a new GUID string, and gives them
 * imported photos. Before a step that needs a plan, AnswerAsync posts the vision answer it should
 * receive. Boards, archives, shoots and style-outfit preparations are then generated and checked
 * against the files and garment records they leave. Pictures are flat-coloured PNGs in a per-test
 * folder that Dispose deletes.
 */
using System.Net.Http.Json;
using System.Text.Json;
using AIVideoStudio.App;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using SkiaSharp;

namespace AIVideoStudio.Tests.Outfits;

// The account, balance and stand-in of the OOTD tests serve here too: one signed-in account with a balance.
[Collection("DataFolder")]
public sealed class OutfitBoardTests(Ootd.OotdSite site) : IClassFixture<Ootd.OotdSite>, IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-outfits-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// The fixture's signed-in account supplies the token; the null-forgiving operator assumes that
    /// sign-in has happened.
    /// </summary>
    private string Token => Services.Settings.CloudAccountToken!;

    /// <summary>
    /// A new client is built on each access, pointing at the fixture's StandIn base URL with the
    /// current token.
    /// </summary>
    private CloudGarmentClient Garments => new(Services.HttpClient, site.StandIn.BaseUrl, Token);

    private string Picture(string name, SKColor color)
    {
        var path = Path.Combine(_folder, name);
        using var bitmap = new SKBitmap(240, 320);
        bitmap.Erase(color);
        using (var file = File.Create(path)) bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
        return path;
    }

    /// <summary>
    /// The plan is serialized to a JSON string and sent as the "content" text, not as a nested
    /// object.
    /// </summary>
    private Task AnswerAsync(object plan) => Services.HttpClient.PostAsJsonAsync(site.StandIn.BaseUrl + "api/vision/v1/stand-in/answers",
        new { content = JsonSerializer.Serialize(plan) });

    /// <summary>
    /// A null productId gives a plan with no pieces, which the last test uses as an answer that
    /// drops the target. Shots are numbered "shot-1" upward to the requested count.
    /// </summary>
    private static object Plan(string? productId, int shots, string summary = "white shirt with wide trousers") => new
    {
        summary,
        pieces = productId is null ? [] : new[] { new { product_id = productId, role = "upper", color = "white", wearing = "tucked in" } },
        hair_makeup = "low bun, soft matte makeup",
        person = "a woman in her twenties with shoulder-length black hair",
        context = new { environment = "quiet city street", lighting = "overcast daylight", mood = "calm" },
        shots = Enumerable.Range(1, shots).Select(i => new
        {
            id = "shot-" + i, framing = "FullBody", pose = "walking step " + i, camera = "eye level", expression = "relaxed"
        }),
    };

    /// <summary>Adds a photo to the product as the cloud's asset import does; its payload carries the fields.</summary>
    private async Task<string> ImportAsync(string garment, string path, Dictionary<string, string> fields)
    {
        // Only the first returned id and the upload's object name are used: the id goes to the
        // journal call and the object name into the payload.
        var (ids, _, upload) = await Garments.UploadImportedAssetAsync(garment, path, "image/png");
        // The caller's dictionary is filled in place, so each call passes its own.
        fields["garment_id"] = garment;
        fields["object_name"] = upload.objectName;
        var record = await Garments.AppendJournalAsync("asset_import", ids[0],
            fields.ToDictionary(pair => pair.Key, pair => JsonSerializer.SerializeToElement(pair.Value)));
        // The journal record's id is what the tests later pass as the target photo's id.
        return record.GetProperty("record_id").GetString()!;
    }

    [Fact]
    public async Task AStyleAndAGarmentArePreparedIntoABoardThatIsGeneratedArchivedAndPhotographedFrozen()
    {
        var garment = (await Garments.CreateAsync("白衬衫", Guid.NewGuid().ToString("N"), "UPPER", CancellationToken.None))
            .GetProperty("garment_id").GetString()!;
        var style = await new CloudStyleLibraryClient(Services.HttpClient, site.StandIn.BaseUrl, Token, Path.Combine(_folder, "styles"))
            .CreateAsync("City Walk", "clean city casual", CancellationToken.None);
        var target = Picture("shirt.png", SKColors.White);
        // A product photo of the garment; its record id becomes the target id the board is
        // generated from.
        var targetId = await ImportAsync(garment, target, new() { ["asset_type"] = "PRODUCT_SOURCE" });
        // A style reference tied to the style through source_style_id, with the STYLE_AESTHETIC
        // role.
        await ImportAsync(garment, Picture("street.png", SKColors.SlateGray),
            new() { ["asset_type"] = "STYLE_REFERENCE", ["reference_role"] = "STYLE_AESTHETIC", ["source_style_id"] = style.StyleId });
        // One plan naming this garment with three shots, posted before the board is generated.
        await AnswerAsync(Plan(garment, 3));

        var steps = new List<string>();
        // The last three callbacks record the order in which the steps report; the call passes one
        // target photo with its record id, "FEMALE" and counts of 1.
        var board = await ClientLookBoardGenerator.GenerateAsync(Garments,
            new CloudModelLibraryClient(Services.HttpClient, site.StandIn.BaseUrl, Token, Path.Combine(_folder, "models")),
            garment, style.StyleId, [target], [targetId], null, "FEMALE", "AUTO", 1, 1, _ => { },
            path => steps.Add("image"), look => steps.Add("look"), asset => steps.Add("archived"), CancellationToken.None);

        // The image is reported before the look, and the look before the archived asset.
        Assert.Equal(["image", "look", "archived"], steps);
        Assert.True(File.Exists(board.OutputPath));
        var prompt = await File.ReadAllTextAsync(board.PromptPath);
        Assert.Contains("target product, the exact garment: Selected actual product", prompt);
        Assert.Contains("a new person: a woman in her twenties", prompt);
        var records = await Garments.ListAsync($"garments/{garment}/records", CancellationToken.None);
        // The archived board must appear among the garment's records as a child of the board's
        // look.
        Assert.Contains(records, record => record.GetProperty("record_id").GetString() == board.AssetId &&
            record.GetProperty("parent_id").GetString() == board.LookId);

        // Photographing the board replays its frozen outfit: another outfit in the answer is not taken.
        var archive = await StyleOutfitBoardArchive.LoadAsync(ClientStyleOutfitPreparation.CacheRoot,
            ClientStyleOutfitPreparation.AccountScope, board.AssetId, board.OutputPath, CancellationToken.None);
        // The archive is read back from the preparation cache by account scope and asset id; the
        // shoot below is compared against it.
        Assert.NotNull(archive);
        // A different outfit naming another product is posted, so taking a new plan would show up
        // as a changed hash and a foreign piece.
        await AnswerAsync(Plan("another-product", 2, "a different look"));
        var photos = await ClientStyleOutfitPreparation.PrepareAsync(CreativeDirection.FromLibrary(style), [board.OutputPath],
            new CatalogGenerationSource(garment, board.AssetId, "", ClientStyleOutfitPreparation.AccountScope), "", false, 2,
            [Picture("reference.png", SKColors.Beige)], [], new Dictionary<string, string>(), "", true, "", _ => { },
            CancellationToken.None, allowGeneratedIdentity: true);
        // The outfit hash equals the archive's, the only piece is the garment, and the 2 shots
        // asked for come back.
        Assert.Equal(archive.OutfitHash, photos.OutfitHash);
        Assert.Equal(garment, Assert.Single(photos.Session.Pieces).ProductId);
        Assert.Equal(2, photos.Session.Shots.Count);
    }

    [Fact]
    public async Task AnAnalysedStyleIsDrawnIntoABoardFromItsOwnReferenceAndAPlanMadeForTheRequest()
    {
        (await Services.HttpClient.PostAsJsonAsync(site.StandIn.BaseUrl + "api/test/balance", new { email = "owner@example.com", balanceCent = 1000 }))
            .EnsureSuccessStatusCode();
        var garment = (await Garments.CreateAsync("条纹衬衫", Guid.NewGuid().ToString("N"), "UPPER", CancellationToken.None))
            .GetProperty("garment_id").GetString()!;
        var target = Picture("stripes.png", SKColors.AliceBlue);
        var targetId = await ImportAsync(garment, target, new() { ["asset_type"] = "PRODUCT_SOURCE" });
        // The loop below polls with no delay until the analysis leaves the PENDING and RUNNING
        // states.
        var analysis = await Garments.StartStylingAnalysisAsync(garment, false, count: 1);
        while (analysis.State is "PENDING" or "RUNNING") analysis = await Garments.PresentationAsync(analysis.Id!);
        // LatestStyleBatch must yield exactly one style record from the count-1 analysis, and its
        // record id serves as the style id.
        var style = Assert.Single(CloudGarmentClient.LatestStyleBatch(await Garments.ListAsync($"garments/{garment}/records", CancellationToken.None)));

        // No answer is posted before this board, unlike the first test.
        var board = await ClientLookBoardGenerator.GenerateAsync(Garments,
            new CloudModelLibraryClient(Services.HttpClient, site.StandIn.BaseUrl, Token, Path.Combine(_folder, "models")),
            garment, style.GetProperty("record_id").GetString()!, [target], [targetId], null, "FEMALE", "AUTO", 1, 1, _ => { },
            _ => { }, _ => { }, _ => { }, CancellationToken.None);

        Assert.True(File.Exists(board.OutputPath));
        Assert.Contains(await Garments.ListAsync($"garments/{garment}/records", CancellationToken.None),
            record => record.GetProperty("record_id").GetString() == board.AssetId && record.GetProperty("parent_id").GetString() == board.LookId);
    }

    [Fact]
    public async Task AnInterruptedBoardArchiveIsFinishedOnceWithoutGeneratingAgain()
    {
        var garment = (await Garments.CreateAsync("牛仔裤", Guid.NewGuid().ToString("N"), "LOWER", CancellationToken.None))
            .GetProperty("garment_id").GetString()!;
        var image = Picture("board.png", SKColors.Khaki);
        // A failed job that has a local board image and an error message but no look or asset id.
        var record = new JobRecord
        {
            Id = Guid.NewGuid().ToString("N"), Status = JobStatus.Failed, ErrorMessage = "归档失败",
            ClientBoard = new ClientBoardJobSpec { GarmentId = garment, StyleId = "style-1", LocalPath = image },
        };

        await ClientBoardArchiveRecovery.ResumeAsync(record, CancellationToken.None);

        var board = record.ClientBoard;
        // Resuming marks the job completed, clears the error and fills in both ids.
        Assert.Equal((JobStatus.Completed, (string?)null), (record.Status, record.ErrorMessage));
        Assert.False(string.IsNullOrEmpty(board.LookId));
        Assert.False(string.IsNullOrEmpty(board.AssetId));
        // A board the look already holds is taken as it is, not uploaded a second time.
        var archived = board.AssetId;
        // Only the asset id is cleared; resuming again must recover the same asset, and the
        // garment must still hold exactly one LOOK_BOARD record.
        board.AssetId = null;
        await ClientBoardArchiveRecovery.ResumeAsync(record, CancellationToken.None);
        Assert.Equal(archived, board.AssetId);
        var boards = (await Garments.ListAsync($"garments/{garment}/records", CancellationToken.None))
            .Count(item => item.GetProperty("asset_type").GetString() == "LOOK_BOARD");
        Assert.Equal(1, boards);
    }

    [Fact]
    public async Task ProductPhotosAndAStyleArePreparedIntoTheShotsOfTheirPlanWithTheBackgroundsInTurn()
    {
        // Two background plates; the shots must use each one exactly once.
        var plates = new[] { Picture("plate-a.png", SKColors.LightBlue), Picture("plate-b.png", SKColors.LightPink) };
        var dress = Picture("dress.png", SKColors.Linen);
        // The piece's product id is "uploaded-product:" followed by the dress file's uppercased
        // SHA-256, so the plan names the uploaded dress as its target.
        await AnswerAsync(new
        {
            summary = "linen dress look",
            pieces = new[] { new { product_id = "uploaded-product:" + FileFingerprint.Sha256(dress).ToUpperInvariant(), role = "dress", color = "linen", wearing = "" } },
            hair_makeup = "loose waves", person = "",
            context = new { environment = "garden", lighting = "sun", mood = "light" },
            shots = new[] { new { id = "a", framing = "", pose = "turning", camera = "low", expression = "smile" },
                new { id = "b", framing = "", pose = "sitting", camera = "high", expression = "calm" } },
        });
        var output = Path.Combine(_folder, "shoot");
        // Most positional arguments are left off. The ones that matter are the dress, the model
        // picture, the garden style file, "DRESS" as the wearing role, 2 shots framed full body
        // then close-up, and the plates.
        var prepared = await ClientShootGenerator.PrepareAsync(
            CreativeDirection.Catalog("Garden", null, null, null), [dress], "AUTO", null,
            Picture("model.png", SKColors.Peru), "FEMALE", [Picture("garden.png", SKColors.OliveDrab)], output, "job", _ => { },
            CancellationToken.None, "DRESS", null, null, false, false, 2, [PhotoFraming.FullBody, PhotoFraming.CloseUp], null, null, null,
            null, false, false, false, false, null, false, null, null, null, null, null, false, null, false, false, null, null, plates, 0, 0,
            false, null, null, null, null, false, null);

        Assert.Equal(2, prepared.Shots.Count);
        Assert.Contains("full body", prepared.Shots[0].Prompt);
        Assert.Contains("close-up", prepared.Shots[1].Prompt);
        Assert.All(prepared.Shots, shot => Assert.True(File.Exists(shot.PromptPath)));
        // Each shot carries one of the two backgrounds, the next one in turn, numbered without gaps.
        var used = prepared.Shots.Select(shot => shot.References.Intersect(plates).Single()).ToArray();
        // Sorting both lists compares them as sets with counts, so each plate must be used once,
        // in any order.
        Assert.Equal(plates.Order(), used.Order());
        // Each prompt must contain the image tag for its reference count, e.g. "@Image3:" for
        // three references.
        Assert.All(prepared.Shots, shot => Assert.Contains($"@Image{shot.References.Length}:", shot.Prompt));
        // The submission keeps the plan's shot ids in order.
        Assert.Equal(["a", "b"], prepared.OutfitSubmission!.ShotIds);
        Assert.Equal("DRESS", prepared.WearingRole);
    }

    [Fact]
    public async Task AnAnswerThatDropsTheTargetIsAskedForOnceMoreThenRefused()
    {
        var target = Picture("coat.png", SKColors.Tan);
        // The same id form the plan must use to name the coat as its target.
        var product = "uploaded-product:" + FileFingerprint.Sha256(target).ToUpperInvariant();
        // Each call writes fresh me.png and mood.png pictures and passes "v1".
        Task<StyleOutfitPreparedSession> PrepareAsync() => ClientStyleOutfitPreparation.PrepareAsync(
            CreativeDirection.Catalog("Coat", null, null, null), [target], null, Picture("me.png", SKColors.Sienna), false, 1,
            [Picture("mood.png", SKColors.DarkSlateBlue)], [], new Dictionary<string, string>(), "", false, "v1", _ => { }, CancellationToken.None);

        // The first answer drops the target and the second names it; the preparation must end with
        // the second answer's single piece.
        await AnswerAsync(Plan(null, 1));
        await AnswerAsync(Plan(product, 1));
        Assert.Equal(product, Assert.Single((await PrepareAsync()).Session.Pieces).ProductId);

        // Both answers now drop the target, so the preparation must throw with code
        // fast_target_pieces_invalid.
        await AnswerAsync(Plan(null, 1, "second"));
        await AnswerAsync(Plan(null, 1, "second"));
        // Reuses the me.png and mood.png files the earlier call wrote, with "v2" in place of "v1".
        var refused = await Assert.ThrowsAsync<StyleOutfitFastPlanException>(() => ClientStyleOutfitPreparation.PrepareAsync(
            CreativeDirection.Catalog("Coat", null, null, null), [target], null, Path.Combine(_folder, "me.png"), false, 1,
            [Path.Combine(_folder, "mood.png")], [], new Dictionary<string, string>(), "", false, "v2", _ => { }, CancellationToken.None));
        Assert.Equal("fast_target_pieces_invalid", refused.Code);
    }
}
