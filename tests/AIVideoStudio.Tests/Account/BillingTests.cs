using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Tests.Video;
using CloudStandIn;
using SkiaSharp;

namespace AIVideoStudio.Tests.Account;

public class BillingTests
{
    private static readonly HttpClient Http = new();

    private static async Task<AppSettings> SignedInAsync(StandIn standIn, string email)
    {
        var signIn = await AccountTests.RegisterAsync(standIn, email);
        var settings = new AppSettings { CloudBaseUrl = standIn.BaseUrl };
        CloudIdentity.ApplyMainAccount(settings, signIn.Token, email);
        return settings;
    }

    private static async Task<int> BalanceAsync(StandIn standIn, AppSettings settings) =>
        (await new CloudAccountClient(Http).MeAsync(standIn.BaseUrl, settings.CloudAccountToken!)).Account.BalanceCent;

    [Fact]
    public async Task APaidGenerationIsHeldThenSettledOrVoidedAgainstTheBalance()
    {
        await using var standIn = await StandIn.StartAsync();
        var settings = await SignedInAsync(standIn, "owner@example.com");
        // The billing client reads the settings through a delegate, so it always uses the local
        // settings object built above.
        var billing = new CloudBillingClient(Http, () => settings, null);
        // The unit price is fetched first, so every expected amount below comes from the same
        // quote the client sees rather than from fixed numbers.
        var price = await billing.GetUnitPriceAsync("aiimage-shot", "image-2.5-sunburst", CancellationToken.None, "4K");
        // Every request is for 2 units of the same model at 4K; only the job id changes.
        BillingAuthorizeRequest Request(string job) => new("aiimage-shot", "image-2.5-sunburst", 2, job, BillingMode.Usage, "4K");

        // With a balance of 0, the hold is refused with 402 Payment Required.
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() => billing.AuthorizeAsync(Request("job-1"), CancellationToken.None));
        Assert.Equal(HttpStatusCode.PaymentRequired, refused.StatusCode);

        (await Http.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "owner@example.com", balanceCent = 100 }))
            .EnsureSuccessStatusCode();
        // The hold takes the price of both requested units. Authorizing again for the same job
        // returns the same usage id, so a retry does not place a second hold.
        var held = await billing.AuthorizeAsync(Request("job-1"), CancellationToken.None);
        Assert.Equal(price.CostFor(2), held.AmountCent);
        Assert.Equal(held.UsageId, (await billing.AuthorizeAsync(Request("job-1"), CancellationToken.None)).UsageId);
        // The task attached to the usage is listed under its job id.
        await billing.AttachTaskAsync(held.UsageId, "aiimage-shot", "4K", "task-9", CancellationToken.None);
        Assert.Equal("task-9", Assert.Single(await billing.ListImageTasksAsync("job-1", CancellationToken.None)).TaskId);
        // Settling with 1 of the 2 held units charges only that unit: starting from 100 cents, the
        // balance ends at 100 − CostFor(1).
        await billing.SettleAsync(held.UsageId, 1, CancellationToken.None);
        Assert.Equal(100 - price.CostFor(1), await BalanceAsync(standIn, settings));

        // Voiding a hold leaves the balance where the settle left it, and a voided usage can no
        // longer be settled.
        var voided = await billing.AuthorizeAsync(Request("job-2"), CancellationToken.None);
        await billing.VoidAsync(voided.UsageId, CancellationToken.None);
        Assert.Equal(100 - price.CostFor(1), await BalanceAsync(standIn, settings));
        await Assert.ThrowsAsync<HttpRequestException>(() => billing.SettleAsync(voided.UsageId, 1, CancellationToken.None));
        // Usage id 999 was never created, so it reads as unknown with no tasks.
        Assert.Equal((false, 0), await KnownAsync(billing, 999));
    }

    /// <summary>
    /// Reduces the client's answer to a known flag and a task count, so that a test can compare it
    /// as one tuple.
    /// </summary>
    private static async Task<(bool, int)> KnownAsync(CloudBillingClient billing, long usageId)
    {
        var (known, tasks) = await billing.TryListRelayTasksByUsageAsync(usageId, CancellationToken.None);
        return (known, tasks.Count);
    }

    [Fact]
    public async Task ATopUpStaysUnpaidUntilItIsPaid()
    {
        await using var standIn = await StandIn.StartAsync();
        var settings = await SignedInAsync(standIn, "owner@example.com");
        var pay = new PaymentService(Http, () => settings);

        // A new order for 1000 cents stays unpaid both through a plain status read and through a
        // sync. Its QR code comes back as PNG bytes, which start with 0x89 'P' 'N' 'G', and the
        // balance is still 0.
        var creation = await pay.CreateAsync(1000, CancellationToken.None);
        Assert.False((await pay.StatusAsync(creation.Order.OrderId, CancellationToken.None)).Order.IsPaid);
        Assert.False((await pay.SyncAsync(creation.Order.OrderId, CancellationToken.None))!.Order.IsPaid);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, (await pay.QrPngAsync(creation.Order.OrderId, CancellationToken.None))[..4]);
        Assert.Equal(0, await BalanceAsync(standIn, settings));

        (await Http.PostAsync(standIn.BaseUrl + $"api/test/pay/orders/{creation.Order.OrderId}/paid", null)).EnsureSuccessStatusCode();
        // Once the test route has marked the order paid, its status reads as paid. The balance
        // shows 1000 cents, and the display text is ¥10.00 (1000 / 100).
        var paid = await pay.StatusAsync(creation.Order.OrderId, CancellationToken.None);
        Assert.True(paid.Order.IsPaid);
        Assert.Equal("¥10.00", paid.BalanceDisplay);
        Assert.Equal(1000, await BalanceAsync(standIn, settings));
    }

    [Fact]
    public void OwnerKeysMatchTheSameIdentityOnly()
    {
        // The compare ignores case in scheme and host and a trailing slash, but account:7 and
        // subaccount:7 stay different. Two empty keys never match. A null stored key passes
        // MatchesOrLegacy, while a key with a different account id does not.
        Assert.True(CloudOwnerKey.Same("HTTP://Cloud.example/|account:7", "http://cloud.example|account:7"));
        Assert.False(CloudOwnerKey.Same("http://cloud.example|account:7", "http://cloud.example|subaccount:7"));
        Assert.False(CloudOwnerKey.Same("", ""));
        Assert.True(CloudOwnerKey.MatchesOrLegacy(null, "http://cloud.example|account:7"));
        Assert.False(CloudOwnerKey.MatchesOrLegacy("http://cloud.example|account:8", "http://cloud.example|account:7"));
    }

    /// <summary>
    /// The cloud's paid steps besides generation tasks, called as the pages call them: each is refused
    /// while the balance is short and takes its quoted price once the test's own call has set it.
    /// </summary>
    [Fact]
    public async Task PaidStepsAreRefusedWithoutBalanceAndTakeTheirQuotedPrice()
    {
        // Each run gets its own temp folder for the photo, video, voice sample and portrait files.
        await using var standIn = await StandIn.StartAsync();
        var folder = Directory.CreateTempSubdirectory("aivs-paid-").FullName;
        // The account starts at 0, so the first attempt of every paid step below is refused.
        var token = await AccountTests.RegisterWithBalanceAsync(standIn, "paid@example.com", 0);
        // Each step must first fail with a message containing 余额不足. The balance is then set to
        // exactly the expected price, the step runs again, and the balance must end at 0. A step
        // that charged more would be refused, and one that charged less would leave money behind.
        async Task PaidAsync(int price, Func<Task> step)
        {
            Assert.Contains("余额不足", (await Assert.ThrowsAnyAsync<Exception>(step)).Message);
            (await Http.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "paid@example.com", balanceCent = price })).EnsureSuccessStatusCode();
            await step();
            Assert.Equal(0, (await new CloudAccountClient(Http).MeAsync(standIn.BaseUrl, token)).Account.BalanceCent);
        }
        // Reads a named JSON property as a string. It is used for the ids the cloud answers
        // return.
        string Text(JsonElement value, string name) => value.GetProperty(name).ToString();
        var photo = Pictures.Png(folder, "photo.png", SKColors.Beige);

        // Voices, speech and analyses of the video workflow service, at the prices its quotes give.
        var workflow = new CloudVideoWorkflowClient(Http, standIn.BaseUrl, token);
        var video = await TestMedia.VideoAsync(folder, 12);
        // This one narration quote supplies the price for both narration synthesis and speech
        // synthesis of the video.
        var quote = await workflow.GetNarrationQuoteAsync("qwen-tts", CancellationToken.None);
        await PaidAsync(quote.GetProperty("audioCent").GetInt32(),
            () => workflow.SynthesizeNarrationAsync("你好", "builtin-1", 1, 100, "narration-1", "qwen-tts", "自然", CancellationToken.None));
        // The analysis price comes from the quote returned with the reference-video options. It is
        // reused for the video analysis and for the draft's analyze call.
        var analysis = (await workflow.TakeReferenceVideoOptionsAsync([photo], [], "")).Quote.GetProperty("analysisCent").GetInt32();
        await PaidAsync(analysis, () => workflow.AnalyzeAsync(video, "speech-1"));
        await PaidAsync(quote.GetProperty("audioCent").GetInt32(), () => workflow.SynthesizeSpeechAsync(video, "speech-1", "你好", "builtin-1"));
        var sample = await VoiceSampleExtractor.PrepareSampleAsync(new FileInfo(video), TimeSpan.FromSeconds(1), 10, folder, CancellationToken.None);
        // The voice sample is priced by its size: MiB × 0.1 × 100 cents, with halves rounded away
        // from zero. A 2,621,440-byte sample is 2.5 MiB, which gives 0.25, which gives 25 cents.
        var sampleCent = (int)Math.Round(sample.Length / 1048576.0 * 0.1 * 100, MidpointRounding.AwayFromZero);
        VoiceLibraryItem? voice = null;
        // The voice is assigned inside the step, so it is only set by the second, paid attempt.
        // The preview below uses its id.
        await PaidAsync(sampleCent, async () => voice = await workflow.CreateVoiceAsync("clone-1", sample, VoiceSource.Clone, "主播", sampleCent, "测试", CancellationToken.None));
        await PaidAsync(10, () => workflow.VoicePreviewUriAsync(voice!.Id, "preview-1", CancellationToken.None));
        // A second options call returns a draft workflow id. Its analyze route is posted the
        // expected analysis price as expectedAnalysisCent.
        var draft = Text((await workflow.TakeReferenceVideoOptionsAsync([photo], [], "海边")).Options, "workflowId");
        await PaidAsync(analysis, () => workflow.SendAsync(HttpMethod.Post, draft + "/analyze", new { expectedAnalysisCent = analysis }, CancellationToken.None));

        // A portrait and a digital human's head (50 each, as the model library's buttons say).
        var portraits = new CloudModelPortraitClient(Http, standIn.BaseUrl, token, Path.Combine(folder, "portraits"), _ => { });
        // After the paid portrait, the refresh runs before the digital-human capabilities are
        // read. The head price is then taken from those capabilities instead of a fixed number.
        await PaidAsync(50, () => portraits.BeginAsync(photo, "new", false, false, CancellationToken.None));
        await portraits.RefreshAsync(CancellationToken.None);
        var human = await portraits.GetDigitalHumanCapabilitiesAsync(CancellationToken.None);
        await PaidAsync(human!.HeadPriceCent, () => portraits.BeginDigitalHumanAsync(photo, new DigitalHumanSpec(), human, true, "new", false, null, null, null, CancellationToken.None));

        // The grading of the team's one product against a style (50 a product).
        var styles = new CloudStyleMatchClient(Http, standIn.BaseUrl, token);
        // A style and one garment are created first, so that the matching below grades exactly one
        // product at 50.
        var style = await styles.CreateAsync("法式碎花", "碎花连衣裙", CancellationToken.None);
        var garments = new CloudGarmentClient(Http, standIn.BaseUrl, token);
        var garment = Text(await garments.CreateAsync("碎花连衣裙", Guid.NewGuid().ToString(), "UPPER", CancellationToken.None), "garment_id");
        await PaidAsync(50, () => styles.StartMatchingAsync(new StyleMatchStartRequest(style.StyleId, 0.78, 0, 0, DryRun: false), CancellationToken.None));

        // The garment library's operations, jobs, plans and extractions, at the library page's prices.
        var source = Text(await garments.UploadAssetAsync(garment, photo, "source", "PRODUCT_SOURCE", null, CancellationToken.None), "record_id");
        // The source photo's record id feeds both the analysis at 20 and the look board at 50. The
        // board's look id is then found by its operation key "board-1".
        await PaidAsync(20, () => garments.AnalyzeAsync(garment, [source], 1, "analysis-1", "AUTO", "FEMALE", CancellationToken.None));
        await PaidAsync(50, () => garments.BoardAsync(garment, "style-1", "board-1", 1, 1, [source], "FEMALE", CancellationToken.None));
        var board = Text((await garments.FindOperationAsync(garment, "board-1", CancellationToken.None))!.Value, "look_id");
        // The video call asks for 2 units and is expected to cost 2 × 100 cents.
        await PaidAsync(2 * 100, () => garments.VideoAsync(garment, board, 2, "video-1", CancellationToken.None));
        await PaidAsync(20, () => garments.StartStylingAnalysisAsync(garment, false));
        // session stays empty until the paid create succeeds on its second attempt. The session is
        // then read before its look is generated at 50.
        var session = "";
        await PaidAsync(20, async () => session = Text(await garments.CreateDirectorSessionAsync(garment, "style-1", "plan-1", 1, [source], "FEMALE", null, null, CancellationToken.None), "operation_id"));
        await garments.GetDirectorSessionAsync(garment, session, CancellationToken.None);
        await PaidAsync(50, () => garments.GenerateDirectorLookAsync(garment, session, 1, "look-1", CancellationToken.None));
        // Preparing the materials package is not charged. Extracting its first item costs 50.
        var package = await garments.PrepareMaterialsAsync(garment, board);
        var item = Text(package.GetProperty("items")[0], "item_id");
        await PaidAsync(50, () => garments.ExtractMaterialsAsync(garment, Text(package, "package_id"), [item], "extract-1", CancellationToken.None));
        Directory.Delete(folder, true);
    }
}
