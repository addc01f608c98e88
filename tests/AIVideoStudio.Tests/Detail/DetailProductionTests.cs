using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json.Nodes;
using AIVideoStudio.App.Pages;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Tests.Account;
using CloudStandIn;
using SkiaSharp;

namespace AIVideoStudio.Tests.Detail;

public class DetailProductionTests
{
    /// <summary>
    /// Shared by the billing session, the vision model caller, the account client and the balance
    /// endpoint.
    /// </summary>
    private static readonly HttpClient Http = new();
    /// <summary>
    /// Roles handed to UnifiedListingPackageExporter.Export when the listing package is built in
    /// the first test.
    /// </summary>
    private static readonly string[] ListingRoles = ["hero", "model", "look", "fabric", "hood", "zipper", "edge", "other"];

    /// <summary>Makes the analysis copy the way the app's Windows preparer does.</summary>
    private sealed class Preparer : IDetailProductionImagePreparer
    {
        /// <summary>
        /// Writes the analysis copy to cacheDirectory/imageId with its longest side capped at 1280
        /// pixels, and returns ImageCompressor's path for the reader to record.
        /// </summary>
        public Task<string> PrepareForAnalysisAsync(string sourcePath, string cacheDirectory, string imageId, CancellationToken token) =>
            Task.FromResult(ImageCompressor.PrepareForAnalysis(sourcePath, Path.Combine(cacheDirectory, imageId), maxSide: 1280));
    }

    /// <summary>
    /// Stands in for PDF rendering and throws InvalidDataException on every call.
    /// </summary>
    private sealed class NoPdf : IDetailProductionPdfPageReader
    {
        public Task<IReadOnlyList<string>> RenderPagesAsync(string pdfPath, string cacheDirectory, string fileId, CancellationToken token) =>
            throw new InvalidDataException("PDF 无法读取");
    }

    /// <summary>
    /// Each call gets its own GUID-named parent under the temp directory, so leaf names such as
    /// "外套" can repeat across tests without clashing. Callers put work files beside the folder
    /// through ".." or GetDirectoryName.
    /// </summary>
    private static string Folder(string name)
    {
        var folder = Path.Combine(Path.GetTempPath(), "detail-tests", Guid.NewGuid().ToString("N"), name);
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// Each photo is a single colour, so later assertions can tell which source ended up in an
    /// output by sampling one pixel. The default 600×800 size is portrait.
    /// </summary>
    private static void Photo(string path, SKColor color, int width = 600, int height = 800)
    {
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(color);
        using var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90);
        File.WriteAllBytes(path, data.ToArray());
    }

    /// <summary>
    /// The email is an 8-character slice of a GUID, so each test registers its own account. It is
    /// returned so the test can later change that account's balance through SetBalanceAsync.
    /// </summary>
    private static async Task<(AppSettings Settings, string Email)> SignedInAsync(StandIn standIn)
    {
        var email = Guid.NewGuid().ToString("N")[..8] + "@example.com";
        var signIn = await AccountTests.RegisterAsync(standIn, email);
        var settings = new AppSettings { CloudBaseUrl = standIn.BaseUrl };
        CloudIdentity.ApplyMainAccount(settings, signIn.Token, email);
        return (settings, email);
    }

    /// <summary>
    /// Logging callbacks are no-ops, the analysis cache lives under work/analysis, and the skill
    /// file is read from the Assets copied into the test output. The template resolver knows only
    /// Yep, so any other id resolves to null.
    /// </summary>
    private static DetailProductionAnalysisService Analysis(AppSettings settings, string work) => new(
        () => settings, Path.Combine(work, "analysis"),
        snapshot => new CloudDetailProductionBillingSession(Http, () => snapshot, _ => { }),
        new VisionDetailProductionModelCaller(Http, _ => { }), _ => { },
        Path.Combine(AppContext.BaseDirectory, "Assets", "DetailProductionSkills", "product-detail-fill", "SKILL.md"),
        Path.Combine(work, "templates"), id => id == DetailProductionTemplateCatalog.Yep.Id ? DetailProductionTemplateCatalog.Yep : null);

    /// <summary>
    /// The fingerprint argument is passed only when facts are supplied, which ties those facts to
    /// the input they came from. With null facts, the item has to be analysed.
    /// </summary>
    private static DetailProductionAutomaticWorkItem Item(string work, DetailProductionAutomaticPreparation preparation, DetailProductionFacts? facts, bool reanalyze) =>
        new("针织开衫", work, Path.Combine(work, "output"), "yep-original-v1", "local", preparation.Quote.AccountScope, preparation.Input,
            preparation.Plan, preparation.Quote, DetailProductionTemplateCatalog.Yep, facts, null, facts is null ? null : preparation.Input.Fingerprint, reanalyze);

    private static Task SetBalanceAsync(StandIn standIn, string email, int cents) =>
        Http.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email, balanceCent = cents });

    [Fact]
    public async Task AProductFolderIsIdentifiedEditedLaidOutAndExportedAsAListingPackage()
    {
        await using var standIn = await StandIn.StartAsync();
        var (settings, email) = await SignedInAsync(standIn);
        // The folder name is the product name the analysis is later expected to report.
        var folder = Folder("针织开衫");
        Photo(Path.Combine(folder, "01-front.jpg"), SKColors.SteelBlue);
        Photo(Path.Combine(folder, "02-model.jpg"), SKColors.IndianRed);
        Directory.CreateDirectory(Path.Combine(folder, "细节"));
        Photo(Path.Combine(folder, "细节", "detail-collar.jpg"), SKColors.Khaki);
        // The text gives a composition line, two selling-point lines and a CSV size table with
        // rows M and L. The identify assertions expect all of these in the facts.
        await File.WriteAllTextAsync(Path.Combine(folder, "资料.txt"),
            "成分：100%棉\n菱形格拼接设计\n宽松落肩版型\n尺码,衣长,胸围\nM,68,100\nL,70,104\n");
        // The work directory sits in the GUID parent, beside the product folder, not inside it.
        var work = Path.Combine(Path.GetDirectoryName(folder)!, "work");

        // The photo in the "细节" subfolder is counted too, which gives ids img1 to img3, and the
        // text file becomes the one document.
        var input = await new DetailProductionFolderReader(new Preparer(), new NoPdf()).ReadAsync(folder, Path.Combine(work, "scan"), CancellationToken.None);
        Assert.True(input.IsComplete);
        Assert.Equal(["img1", "img2", "img3"], input.Images.Select(image => image.ImageId));
        Assert.Single(input.Documents);

        var analysis = Analysis(settings, work);
        var scope = DetailProductionAnalysisService.GetAccountScope(settings);
        // The preparation supplies the plan, quote, account scope and input that each work item is
        // built from. The same scope is passed for both scope arguments.
        var preparation = await DetailProductionWorkflow.PrepareAsync(folder, Path.Combine(work, "packages"), [input], null, settings, "yep-original-v1",
            scope, scope, CancellationToken.None);
        DetailProductionFacts? identified = null;
        // Runs in analyze-only mode with the reanalyze flag set, and captures the facts through
        // factsReadyAsync. If the run fails, identified stays null.
        async Task<DetailProductionAutomaticWorkResult> IdentifyAsync() => (await new DetailProductionAutomaticBatchCoordinator().RunAsync(
            analysis, [Item(work, preparation, null, true)], () => "local", null, CancellationToken.None, analyzeOnly: true,
            factsReadyAsync: (_, facts, _) => { identified = facts; return Task.CompletedTask; })).Single();

        // At the balance the new account starts with, the run fails and no facts reach the
        // callback. After the balance is set to 100 cents, the same run succeeds.
        var refused = await IdentifyAsync();
        Assert.False(refused.Succeeded);
        Assert.Null(identified);
        await SetBalanceAsync(standIn, email, 100);
        Assert.True((await IdentifyAsync()).Succeeded);
        Assert.Equal("针织开衫", identified!.Field("product_name"));
        Assert.Equal("菱形格拼接设计\n宽松落肩版型", identified.Field("selling_points"));
        Assert.Equal(["M", "L"], identified.SizeTable.Select(row => row.Size.Value));
        Assert.Equal(["hero", "model", "detail"], identified.ImageRoles.OrderBy(role => role.Order).Select(role => role.Role));
        Assert.Empty(DetailProductionAutomaticRecipeBuilder.FindMissingRequiredInformation(DetailProductionTemplateCatalog.Yep, input, identified));
        // Passing false for reanalyze returns facts with the same size table. The balance then
        // reads 90, so the two runs after the top-up cost 100 − 90 = 10 cents in total.
        var reused = await new DetailProductionAutomaticBatchCoordinator().RunAsync(analysis, [Item(work, preparation, null, false)], () => "local",
            null, CancellationToken.None, analyzeOnly: true);
        Assert.Equal(identified.SizeTable.Count, reused.Single().Facts!.SizeTable.Count);
        Assert.Equal(90, (await new CloudAccountClient(Http).MeAsync(standIn.BaseUrl, settings.CloudAccountToken!)).Account.BalanceCent);
        // Nothing is left awaiting settlement for this account scope once the runs finish.
        Assert.Empty(analysis.ListPendingSettlement(DetailProductionAnalysisService.GetAccountScope(settings)));

        var factsPath = Path.Combine(work, "product-facts.json");
        // The record copy gets a new Fields dictionary, so the category entry, with USER evidence,
        // is added without changing the identified facts.
        var edited = identified with
        {
            Fields = new Dictionary<string, DetailProductionValue>(identified.Fields)
            {
                ["category"] = new("毛衣", [new DetailProductionEvidence("USER", "手动填写")], true),
            },
        };
        // Saves and reads back with the same input. A read for a different fingerprint would
        // return null, as a later test shows.
        await DetailProductionFactsStore.SaveAsync(factsPath, input, edited, CancellationToken.None);
        edited = (await DetailProductionFactsStore.ReadAsync(factsPath, input, CancellationToken.None))!;
        Assert.Equal("毛衣", edited.Field("category"));

        LocalDetailOutputResult? output = null;
        MainImageComposer.Result? mains = null;
        // The item now carries the edited facts, so the callback does production work on them. It
        // builds the recipe, renders, exports, composes the main images and then rewrites the
        // facts file.
        var results = await new DetailProductionAutomaticBatchCoordinator().RunAsync(analysis, [Item(work, preparation, edited, false)], () => "local",
            async (item, facts, token) =>
            {
                var recipe = DetailProductionAutomaticRecipeBuilder.Build(item.Template!, item.Input!, facts);
                var rendered = await new DetailProductionRenderer().RenderAsync(recipe, PreparedDetailProductMapper.CreateImages(item.Input!), null, item.WorkDirectory, token);
                output = await DetailProductionFactsExporter.ExportAsync(await DetailProductionRenderedOutput.CreateAsync(rendered, item.WorkDirectory, token),
                    item.Input!, facts, item.OutputDirectory, token, item.TaskName);
                var sources = DetailProductionMainImageSources.Resolve(item.Input!, facts);
                // The arguments follow the same order as the later settings-driven call: no logo
                // path, logo x 0.5, logo y 0.9, logo height 79, and a white background.
                mains = MainImageComposer.Compose(sources, Path.Combine(item.OutputDirectory, "主图"), null, 0.5, 0.9, 79, "#FFFFFF",
                    DetailProductionMainImagePlan.ComposeOrders(facts, item.Input!, sources));
                // The facts file is rewritten after the main images exist, so
                // auto_listing.main_images can list all four of them.
                await DetailProductionFactsExporter.RewriteAfterMainImagesAsync(output.FactsPath, item.Input!, facts, mains.Files, token);
            }, CancellationToken.None);
        Assert.True(results.Single().Succeeded, results.Single().Error);
        // Five slices, each 750 pixels wide, and four main images: two 1440 squares and two
        // 1440×1920 portraits.
        Assert.Equal(5, output!.DetailImages.Count);
        Assert.All(output.DetailImages, slice => Assert.Equal(750, SKBitmap.DecodeBounds(slice.Path).Width));
        Assert.Equal([(1440, 1440), (1440, 1440), (1440, 1920), (1440, 1920)],
            mains!.Files.Select(file => (SKBitmap.DecodeBounds(file.Path).Width, SKBitmap.DecodeBounds(file.Path).Height)));
        var document = JsonNode.Parse(await File.ReadAllTextAsync(output.FactsPath))!;
        Assert.Equal("毛衣", document["auto_listing"]!["category"]!.GetValue<string>());
        Assert.Equal(4, document["auto_listing"]!["main_images"]!.AsArray().Count);

        // The package's image count is asserted as 4 + 5 + 2. The three fields it reports missing
        // are ones the folder never supplied.
        var package = UnifiedListingPackageExporter.Export(Path.Combine(work, "上架资料"), "针织开衫", input, edited, output, mains.Files, ListingRoles);
        Assert.Equal(4 + 5 + 2, package.ImageCount);
        Assert.Equal(["价格", "库存", "SKU 编码"], package.Missing);
        Assert.True(File.Exists(Path.Combine(package.Root, "商品资料.json")));
    }

    [Fact]
    public void TheTemplateRulesNameWhatIsMissingAndTrimRolesOverTheLimits()
    {
        // Eight images with ids img1 to img8. The facts have no fields and no size table, so the
        // text requirements fail too.
        var images = Enumerable.Range(1, 8).Select(index => new DetailProductionInputImage($"img{index}", $"f{index}", $"/p/{index}.jpg", $"/p/{index}.jpg")).ToArray();
        var input = new DetailProductionFolderInput("/p", [], images, [], [], "fp");
        // One hero, no model, a hood at img6 and two looks at img7 and img8.
        var roles = new[] { "hero", "detail", "fabric", "zipper", "edge", "hood", "look", "look" }
            .Select((role, index) => new DetailProductionImageRole($"img{index + 1}", role, index + 1, null, "", false)).ToArray();
        var facts = new DetailProductionFacts(new Dictionary<string, DetailProductionValue>(), [], [], roles, [], [], [], [], null, null, null);

        // Under Yep the missing keys include model, because no image has that role.
        Assert.Equal(["product_name", "selling_points", "model", "size_table", "detail_count"],
            DetailProductionAutomaticRecipeBuilder.FindMissingRequiredInformation(DetailProductionTemplateCatalog.Yep, input, facts).Select(item => item.Key));
        // A product on the HU template is judged by it: no model photo is required.
        Assert.Equal(["product_name", "selling_points", "size_table", "detail_count", "look_count"], DetailProductionAutomaticRecipeBuilder
            .FindMissingRequiredInformation(DetailProductionTemplateCatalog.Hu with { MaxLooks = 1 }, input, facts).Select(item => item.Key));
        // With a limit of 1, img6 (hood) and the second look (img8) are demoted to "other", while
        // img7 keeps its look role.
        var trim = DetailProductionAutomaticRecipeBuilder.AutoTrimImageRoles(facts, 1);
        Assert.Equal(["img6", "img8"], trim.Demoted);
        Assert.Equal(["hero", "detail", "fabric", "zipper", "edge", "other", "look", "other"], trim.Facts.ImageRoles.Select(role => role.Role));
        // With only img1 and img2 in the input, roles naming img3 to img8 make the check throw
        // instead of returning a list.
        Assert.Throws<InvalidDataException>(() => DetailProductionAutomaticRecipeBuilder.FindMissingRequiredInformation(
            DetailProductionTemplateCatalog.Yep, input with { Images = images[..2] }, facts));
    }

    [Fact]
    public async Task FactsAreReadBackOnlyForTheInputTheyWereMadeFrom()
    {
        var folder = Folder("衬衫");
        // The facts file sits in the GUID parent, beside the folder.
        var path = Path.Combine(folder, "..", "product-facts.json");
        var input = new DetailProductionFolderInput(folder, [], [], [], [], "before");
        var facts = new DetailProductionFacts(new Dictionary<string, DetailProductionValue>(), [], [], [], [], [], [], [], null, null, null);
        await DetailProductionFactsStore.SaveAsync(path, input, facts, CancellationToken.None);

        // The empty facts read back for the same fingerprint, and WithFolderNameFallback fills
        // product_name from the folder name.
        Assert.Equal("衬衫", DetailProductionAnalysisMerger.WithFolderNameFallback((await DetailProductionFactsStore.ReadAsync(path, input, CancellationToken.None))!, input)
            .Field("product_name"));
        // Changing only the fingerprint makes ReadAsync return null.
        Assert.Null(await DetailProductionFactsStore.ReadAsync(path, input with { Fingerprint = "after" }, CancellationToken.None));
    }

    [Fact]
    public void SupplementedMaterialIsNumberedAfterTheOriginal()
    {
        // Both inputs use f1 and img1, and combining renumbers the supplement's file and image to
        // f2 and img2, after the original's.
        var original = new DetailProductionFolderInput("/p", [new("f1", "a.jpg", "/p/a.jpg", 1, 1)], [new("img1", "f1", "/p/a.jpg", "/c/img1.jpg")], [], [], "one");
        // The supplement carries one unsupported-file message, and the combined input is expected
        // to be incomplete.
        var supplement = new DetailProductionFolderInput("/s", [new("f1", "b.jpg", "/s/b.jpg", 1, 1)], [new("img1", "f1", "/s/b.jpg", "/c/img1b.jpg")], [],
            ["c.zip：不支持的文件类型"], "two");

        var combined = DetailProductionInputCombiner.Combine(original, supplement);

        Assert.Equal([("img1", "f1"), ("img2", "f2")], combined.Images.Select(image => (image.ImageId, image.FileId)));
        Assert.False(combined.IsComplete);
        // The combined input gets a fingerprint of its own, different from the original's.
        Assert.NotEqual(original.Fingerprint, combined.Fingerprint);
    }

    /// <summary>品牌设置's 上传 Logo (OnImportLogoClick): the logo loses its white background and is cropped to what is left.</summary>
    [Fact]
    public void AnUploadedBrandLogoLosesItsLightBackground()
    {
        var folder = Directory.CreateTempSubdirectory("detail-logo-").FullName;
        var picked = Path.Combine(folder, "logo.png");
        using (var bitmap = new SKBitmap(200, 100))
        {
            bitmap.Erase(SKColors.White);
            // The navy rectangle spans x 50 to 130 and y 20 to 60, which is 80×40 on a 200×100
            // white canvas.
            using (var canvas = new SKCanvas(bitmap)) canvas.DrawRect(new SKRect(50, 20, 130, 60), new SKPaint { Color = SKColors.Navy });
            using var file = File.Create(picked);
            bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
        }

        var target = Path.Combine(folder, "logo-upload.png");
        // The result is cropped to the rectangle's 80×40, and pixel (40, 20), at its centre, stays
        // navy.
        LogoTransparency.RemoveLightBackground(picked, target);

        using var logo = SKBitmap.Decode(target);
        Assert.Equal((80, 40), (logo.Width, logo.Height));
        Assert.Equal(SKColors.Navy, logo.GetPixel(40, 20));
    }

    /// <summary>
    /// Main images follow the order the card's 主图顺序 editor saves in the facts, a size without one follows
    /// 主图设置's list order, and they carry the logo at the centre 基础设置 keeps when saved unchanged
    /// (LogoOffset / LogoCentre); its switches survive the settings store, and 纯色背景 off puts them on white
    /// (MainImageBrand).
    /// </summary>
    [Fact]
    public async Task MainImagesFollowTheSavedOrderAndTheLogoSettings()
    {
        // Invokes a private static method of DetailProductionPage by name through reflection.
        static object? Page(string name, params object?[] args) =>
            typeof(DetailProductionPage).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args);
        var folder = Folder("外套");
        // 1.jpg is red, 2.jpg is lime and 3.jpg is blue. The empty analysis path is fine here,
        // since only the source paths are composed.
        var photos = new[] { SKColors.Red, SKColors.Lime, SKColors.Blue }.Select((color, index) =>
        {
            Photo(Path.Combine(folder, $"{index + 1}.jpg"), color);
            return new DetailProductionInputImage($"img{index + 1}", $"f{index + 1}", Path.Combine(folder, $"{index + 1}.jpg"), "");
        }).ToArray();
        var input = new DetailProductionFolderInput(folder, [], photos, [], [], "fp");
        var factsPath = Path.Combine(folder, "..", "facts.json");
        // The facts hold a manual 1:1 order, 3.jpg then 1.jpg. There is no saved order for 3:4.
        await DetailProductionFactsStore.SaveAsync(factsPath, input, new DetailProductionFacts(new Dictionary<string, DetailProductionValue>(), [], [], [], [], [], [], [], null, null,
            [new DetailProductionMainImageOrder { Size = "1:1", SourceFiles = ["3.jpg", "1.jpg"], Source = "manual" }]), CancellationToken.None);
        var facts = (await DetailProductionFactsStore.ReadAsync(factsPath, input, CancellationToken.None))!;
        var settingsPath = Path.Combine(folder, "..", "media.json");
        // The default LogoX is passed through LogoOffset and then LogoCentre, which gives the
        // value the page keeps when the settings are saved unchanged.
        var unchanged = (double)Page("LogoCentre", Page("LogoOffset", DetailProductionMediaSettings.Default.LogoX))!;
        // The settings have a black PNG logo, a green main background with the background switched
        // off, and the reversed carousel order.
        await DetailProductionMediaSettingsStore.SaveAsync(settingsPath, DetailProductionMediaSettings.Default with
        {
            LogoPath = Pictures.Png(Path.Combine(folder, ".."), "logo.png", SKColors.Black), LogoX = unchanged, MainBackground = "#00FF00",
            BackgroundEnabled = false, MainCarouselOrder = DetailProductionMediaSettings.MainCarouselReversed,
        });
        var settings = DetailProductionMediaSettingsStore.Load(settingsPath);
        // After loading, the logo switch is on and the background switch is off.
        Assert.Equal((true, false), (settings.LogoEnabled, settings.BackgroundEnabled));

        var sources = DetailProductionMainImageSources.Resolve(input, facts);
        var (logo, background) = ((string?, string))Page("MainImageBrand", settings)!;
        // A size with a saved order in the facts uses it. Otherwise ResolveMainImageOrder applies
        // the reversed list order from the settings.
        var result = MainImageComposer.Compose(sources, Path.Combine(folder, "..", "主图"), logo, settings.LogoX, settings.LogoY, settings.LogoHeight, background,
            DetailProductionMainImagePlan.ComposeOrders(facts, input, sources, DetailProductionMediaSettingsStore.ResolveMainImageOrder(settings, input.Fingerprint, sources.Count)));
        var squares = result.Files.Where(file => file.SizeKey == "1:1").Select(file => SKBitmap.Decode(file.Path)).ToArray();
        // The squares come out blue then red, following the manual 3.jpg, 1.jpg order. The black
        // centre pixel is the logo, and the white edge pixel shows that the disabled green
        // background was replaced by white.
        Assert.Equal([SKColors.Blue, SKColors.Red], squares.Select(square => Rounded(square.GetPixel(720, 100))));
        Assert.Equal((SKColors.Black, SKColors.White), (Rounded(squares[0].GetPixel(720, 720)), Rounded(squares[0].GetPixel(2, 720))));
        var portraits = result.Files.Where(file => file.SizeKey == "3:4").Select(file => SKBitmap.Decode(file.Path)).ToArray();
        // With no saved 3:4 order, the portraits follow the reversed list: blue, lime, red.
        Assert.Equal([SKColors.Blue, SKColors.Lime, SKColors.Red], portraits.Select(portrait => Rounded(portrait.GetPixel(720, 100))));
        // The three-digit shorthand "abc" is expanded to "#AABBCC".
        Assert.Equal("#AABBCC", DetailProductionMediaSettings.NormalizeMainBackground("abc"));

        // Snaps each channel to 0 or 255 at a threshold of 128, so small JPEG colour shifts do not
        // break the equality checks.
        static SKColor Rounded(SKColor color) => new((byte)(color.Red > 128 ? 255 : 0), (byte)(color.Green > 128 ? 255 : 0), (byte)(color.Blue > 128 ? 255 : 0));
    }
}
