using System.Net.Http.Json;
using System.Text.Json;
using AIVideoStudio.App;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Garments;

/// <summary>The garment library's director plans and paired boards, through the client calls the page makes.</summary>
public sealed class GarmentLibraryJobsTests : Catalog.CatalogTestSite
{
    /// <summary>
    /// Reads a property as its raw text, so numbers such as plan_revision or look_index compare as
    /// strings like "2". GetProperty throws when the name is absent, which fails the test instead
    /// of returning a default.
    /// </summary>
    private static string Text(JsonElement value, string name) => value.GetProperty(name).ToString();

    /// <summary>A product with one source photo, on an account with a balance for paid work.</summary>
    private async Task<(string Garment, string Photo)> ProductAsync(string name)
    {
        (await Services.HttpClient.PostAsJsonAsync(StandIn.BaseUrl + "api/test/balance", new { email = "owner@example.com", balanceCent = 10000 })).EnsureSuccessStatusCode();
        // The garment_id from the create answer is the key for every later garment call, including
        // the records listing.
        var garment = Text(await Client.CreateAsync(name, Guid.NewGuid().ToString(), "UPPER", None), "garment_id");
        // The upload's record_id is the photo id that director sessions and board requests take as
        // their source list.
        return (garment, Text(await Client.UploadAssetAsync(garment, File(name + ".png"), name, "PRODUCT_SOURCE", null, None), "record_id"));
    }

    [Fact]
    public async Task ADirectorLookIsEditedOnItsRevisionAndTheEditedPlanIsGenerated()
    {
        var (garment, photo) = await ProductAsync("针织开衫");
        // The operation_id names the director session, and every later get, edit, generate and
        // looks call is keyed on it.
        var operation = Text(await Client.CreateDirectorSessionAsync(garment, "style-1", Guid.NewGuid().ToString(), 2, [photo], "FEMALE", null, [], None), "operation_id");
        var look = (await Client.GetDirectorSessionAsync(garment, operation, None)).GetProperty("looks")[0];
        // The plan list finds a look again by its scheme id.
        Assert.Equal("style-1:1", Text(look, "scheme_id"));

        // The edit sends the revision the look was read at. The tests below show it moving from 1
        // to 2 once the save is accepted.
        var saved = await Client.EditDirectorLookAsync(garment, operation, 1, look.GetProperty("plan_revision").GetInt32(),
            new Dictionary<string, object?> { ["OUTFIT"] = "单件连衣裙" }, None);
        // The editor's save (DirectorLookEdit) takes the edit as saved only when the answer names the session it was sent to.
        var edited = saved.GetProperty("look");
        Assert.Equal((operation, "单件连衣裙", "2"), (Text(saved, "operation_id"), Text(edited, "OUTFIT"), Text(edited, "plan_revision")));
        // Resending revision 1 after it became 2 is refused, and the client surfaces that refusal
        // as an HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => Client.EditDirectorLookAsync(garment, operation, 1, 1, new Dictionary<string, object?>(), None));

        // "look-1" is the id by which FindOperationAsync finds this generation again.
        await Client.GenerateDirectorLookAsync(garment, operation, 1, "look-1", None, 2);
        var generated = (await Client.FindOperationAsync(garment, "look-1", None))!.Value;
        Assert.Equal("SUCCEEDED", Text(generated, "state"));
        // The generated look's look_id shows up as the parent_id of a record in the garment's
        // record list.
        Assert.Contains(await Client.ListAsync($"garments/{garment}/records", None), r => Text(r, "parent_id") == Text(generated, "look_id"));
    }

    [Fact]
    public async Task ADirectorPlanCarriesItsTenRolesAndTheLookIdItsReviewAnswersTo()
    {
        var (garment, photo) = await ProductAsync("连衣裙");
        var operation = Text(await Client.CreateDirectorSessionAsync(garment, "style-1", Guid.NewGuid().ToString(), 1, [photo], "FEMALE", null, ["bag-1"], None), "operation_id");
        var look = (await Client.GetDirectorSessionAsync(garment, operation, None)).GetProperty("looks")[0];
        // The plan dialog (ShowDirectorPlansAsync) lists the roles by the ten names FullLookRoleDetails labels.
        var roles = look.GetProperty("roles").EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ToString());
        // Assert.Equal on sequences compares order, so the role keys must come back in exactly
        // this order.
        Assert.Equal(["style_analyst", "creative_director", "stylist", "body_fit", "grooming", "art", "photo_light", "color_post", "compiler", "director_qa"], roles.Keys);
        Assert.Contains("bag-1", roles["stylist"]);
        // 评分与审查 asks for the review by the look's appearance_plan_id: none until the look is generated, then its board's.
        var plan = Text(look, "appearance_plan_id");
        // Before any generation, the feedback answer holds a JSON null latest_event rather than
        // leaving the property out.
        Assert.Equal(JsonValueKind.Null, (await Client.GetDirectorFeedbackAsync(garment, plan, None)).GetProperty("latest_event").ValueKind);
        await Client.GenerateDirectorLookAsync(garment, operation, 1, "plan-look", None);
        // The generated operation's look_id equals the plan's appearance_plan_id, which is how the
        // review finds the board.
        Assert.Equal(plan, Text((await Client.FindOperationAsync(garment, "plan-look", None))!.Value, "look_id"));
        Assert.StartsWith("搭配图已归档", Text((await Client.GetDirectorFeedbackAsync(garment, plan, None)).GetProperty("latest_event"), "conclusion"));
        // The look list (ReviewDirectorLooksAsync) finds the planned look's picture by its index and state.
        var made = Assert.Single((await Client.GetDirectorLooksAsync(garment, operation, None)).GetProperty("looks").EnumerateArray());
        Assert.Equal(("1", "SUCCEEDED"), (Text(made, "look_index"), Text(made, "state")));
    }

    [Fact]
    public void ASingleProductFolderIsScannedAsOneProductWithItsSubFolders()
    {
        // Two images are created, one inside a nested folder, so the count of 2 below shows that
        // sub-folders are scanned too.
        File("风衣/正面.png");
        File("风衣/细节/领口.png");
        // 选择单款文件夹 (ShowSupplierImportAsync for one product) scans the picked folder as one product.
        var style = Assert.Single(SupplierImportPlan.ScanSingleLight(Path.Combine(Folder, "风衣"), null, None).Styles);
        // The style number is taken from the picked folder's own name.
        Assert.Equal(("风衣", 2), (style.StyleNo, style.Images.Count));
    }

    [Fact]
    public async Task APairedBoardIsMadeWithItsCompanionWhichItsLookNames()
    {
        var (shirt, shirtPhoto) = await ProductAsync("衬衫");
        var (skirt, skirtPhoto) = await ProductAsync("半裙");
        // The companion carries the other garment's id, its LOWER role and its photo. The board's
        // look must name all three back.
        CloudGarmentClient.CatalogCompanion companion = new(skirt, "LOWER", [skirtPhoto]);

        // A single BOARD request is made for the shirt, and the progress callback does nothing.
        await Client.BoardsAsync(shirt, [new("style-1", "pair-1", null, "BOARD", 0, 1, 1, [shirtPhoto], [companion], "FEMALE", null)],
            _ => Task.CompletedTask, None);

        var look = Text((await Client.FindOperationAsync(shirt, "pair-1", None))!.Value, "look_id");
        // The look record is found by the look_id of operation "pair-1", then read back into
        // source and companion references.
        var references = CatalogBoardReferences.FromLook(shirt, (await Client.ListAsync($"garments/{shirt}/records", None)).Single(r => Text(r, "record_id") == look))!;
        Assert.Equal([shirtPhoto], references.Sources);
        var paired = Assert.Single(references.Companions);
        Assert.Equal((skirt, "LOWER", skirtPhoto), (paired.SourceGarment, paired.Role, Assert.Single(paired.Sources)));
    }

    [Fact]
    public async Task ADirectorPlanLocksTheSavedAccessoriesThePickerOffers()
    {
        // A separate account is registered here, and the test builds its own clients with that
        // token instead of using the base's Client.
        var token = await Account.AccountTests.RegisterWithBalanceAsync(StandIn, "planner@example.com", 1000);
        var garments = new CloudGarmentClient(Services.HttpClient, StandIn.BaseUrl, token);
        var styles = new CloudStyleLibraryClient(Services.HttpClient, StandIn.BaseUrl, token, Path.Combine(Folder, "style-cache"));
        var garment = Text(await garments.CreateAsync("风衣", Guid.NewGuid().ToString(), "UPPER", None), "garment_id");
        var photo = Text(await garments.UploadAssetAsync(garment, File("风衣.png"), "风衣", "PRODUCT_SOURCE", null, None), "record_id");
        var bag = await styles.CreateAccessoryAsync(File("包.png"), "托特包", null, "BAG", None);

        // The plan's companion picker (ChooseGarmentAccessoriesAsync) offers the saved accessories; the plan locks the ticked ones.
        var offered = (await styles.AccessoriesAsync(None)).Where(x => x.Saved).Select(x => x.ItemId).ToArray();
        var operation = Text(await garments.CreateDirectorSessionAsync(garment, "style-1", Guid.NewGuid().ToString(), 1, [photo], "FEMALE", null, offered, None), "operation_id");

        var look = (await garments.GetDirectorSessionAsync(garment, operation, None)).GetProperty("looks")[0];
        // The session's locked_items hold exactly the offered bag and nothing else.
        Assert.Equal([bag.ItemId], look.GetProperty("locked_items").EnumerateArray().Select(i => Text(i, "item_id")));
    }
}
