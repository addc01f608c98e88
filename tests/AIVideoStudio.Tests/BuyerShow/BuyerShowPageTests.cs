using AIVideoStudio.App.Pages;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using CloudStandIn;
using SkiaSharp;

namespace AIVideoStudio.Tests.BuyerShow;

/// <summary>The buyer-show template page's jobs, through the Platform classes as the page calls them.</summary>
[Collection("BuyerShowTemplates")]
public sealed class BuyerShowPageTests : IDisposable
{
    private static readonly HttpClient Http = new();
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh folder under the
    /// system temp path.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-buyer-show-page-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private static async Task<AppSettings> MainAccountAsync(StandIn standIn, string email)
    {
        var settings = new AppSettings { CloudBaseUrl = standIn.BaseUrl };
        var signIn = await Account.AccountTests.RegisterAsync(standIn, email);
        CloudIdentity.ApplyMainAccount(settings, signIn.Token, email);
        settings.CloudMainAccountId = signIn.Account.Id;
        return settings;
    }

    /// <summary>
    /// Copies the first built-in template and gives it a random id such as "own-3fa2c1" (six hex
    /// characters) and the given name. Its scene plate and cover are real PNG files in the test
    /// folder, so publishing has files to upload.
    /// </summary>
    private BuyerShowTemplate Own(string name) => BuyerShowCatalog.BuiltIn[0] with
    {
        Id = "own-" + Guid.NewGuid().ToString("N")[..6], Name = name,
        ScenePlateFile = Pictures.Png(_folder, "scene.png", SKColors.Tan), CoverFile = Pictures.Png(_folder, "cover.png", SKColors.Wheat),
    };

    [Fact]
    public void TheLibraryListsTheBuiltInTemplatesAndARetiredOneComesBack()
    {
        var seed = BuyerShowCatalog.BuiltIn[1];
        // xUnit's Subset takes the superset first, so this checks that every built-in id appears
        // among the loaded ids.
        Assert.Subset(BuyerShowTemplateStore.Load().Select(t => t.Id).ToHashSet(), BuyerShowCatalog.BuiltIn.Select(t => t.Id).ToHashSet());

        // Retiring hides the seed from Load, and Unretire restores it, so the library ends the
        // test as it started.
        BuyerShowTemplateStore.RetireBuiltIn(seed.Id);
        Assert.DoesNotContain(BuyerShowTemplateStore.Load(), t => t.Id == seed.Id);
        BuyerShowTemplateStore.Unretire(seed.Id);
        Assert.Contains(BuyerShowTemplateStore.Load(), t => t.Id == seed.Id);
    }

    [Fact]
    public void AnUnreadableLibraryFileIsNotReseededOverTheUsersTemplates()
    {
        // Appends a user template, so the file holds content that would be lost if Load reseeded
        // it.
        BuyerShowTemplateStore.Save([.. BuyerShowTemplateStore.Load(), Own("自建模板")]);
        var saved = File.ReadAllText(BuyerShowTemplateStore.FilePath);
        // A write cut short leaves the library file truncated.
        File.WriteAllText(BuyerShowTemplateStore.FilePath, saved[..^3]);
        // Whether Load throws on the cut JSON or not doesn't matter here, so Record.Exception
        // swallows it. What matters is that the truncated text is still on disk byte for byte
        // afterwards, and the finally block puts the good copy back.
        try
        {
            Record.Exception(() => BuyerShowTemplateStore.Load());
            Assert.Equal(saved[..^3], File.ReadAllText(BuyerShowTemplateStore.FilePath));
        }
        finally { File.WriteAllText(BuyerShowTemplateStore.FilePath, saved); }
    }

    [Fact]
    public async Task ThePageSyncsAPackAnotherAccountPublished()
    {
        await using var standIn = await StandIn.StartAsync();
        var owner = await MainAccountAsync(standIn, "owner@example.com");
        var viewer = await MainAccountAsync(standIn, "viewer@example.com");
        // The owner publishes a new template that was never saved locally, and the result carries
        // the cloud pack id used below.
        var published = await BuyerShowPage.PublishAsync(Http, owner, Own("红砖街拍"), true, null, CancellationToken.None);

        await BuyerShowPage.SyncAsync(Http, viewer, null, null, CancellationToken.None);
        // The filter on CreatorOwned picks the copy the viewer's sync installed rather than any
        // entry the publishing side keeps under the same pack id. The copy keeps the name and is
        // at version 1 after a single publish.
        var installed = BuyerShowTemplateStore.Load().Single(t => t.CloudPackId == published.CloudPackId && !t.CreatorOwned);
        Assert.Equal(("红砖街拍", 1), (installed.Name, installed.CloudVersion));
    }

    [Fact]
    public async Task PublishingIsRefusedForASubaccountUntilItMayManageAllTemplates()
    {
        await using var standIn = await StandIn.StartAsync();
        var owner = await MainAccountAsync(standIn, "owner@example.com");
        // Creates a subaccount under the owner with its own email and password, then signs in as
        // it to get the subaccount token.
        var staff = await new CloudAccountClient(Http).CreateSubaccountAsync(standIn.BaseUrl, owner.CloudAccountToken!, "店员", "staff@example.com", "password9", 0);
        var signIn = await new CloudAccountClient(Http).LoginAsync(standIn.BaseUrl, "staff@example.com", "password9", CancellationToken.None);
        // As the shell's sign-in keeps a subaccount: its token, its id and its main account's id.
        var settings = new AppSettings { CloudBaseUrl = standIn.BaseUrl, CloudMainAccountId = signIn.Account.Id };
        CloudIdentity.ApplySubaccount(settings, signIn.Token, "owner@example.com", staff.Id, staff.Name, signIn.Token, staff.Email);
        var template = Own("试衣间");
        // The template is saved locally first, so that a successful publish can write its cloud
        // version back into the store (checked at the end).
        BuyerShowTemplateStore.Save([.. BuyerShowTemplateStore.Load(), template]);

        // Without the grant, the publish fails with an InvalidOperationException whose message
        // names the missing permission.
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => BuyerShowPage.PublishAsync(Http, settings, template, false, null, CancellationToken.None));
        Assert.Contains("可管理主账号下全部买家秀模板", refused.Message);
        // The grant is keyed by the same pair the settings carry, the main account id and the
        // subaccount id, so the retry below passes.
        BuyerShowPermissions.SetCanManageAll(signIn.Account.Id, staff.Id, true);
        var published = await BuyerShowPage.PublishAsync(Http, settings, template, false, null, CancellationToken.None);

        // The pack id is the template id unchanged: an "own-" id has no characters to replace. A
        // first publish gives version 1.
        Assert.Equal((template.Id, 1), (published.CloudPackId, published.CloudVersion));
        Assert.Equal(1, BuyerShowTemplateStore.Load().Single(t => t.Id == template.Id).CloudVersion);
    }

    [Fact]
    public void AChosenTemplateBecomesTheComposersPendingNewSceneShoot()
    {
        var template = BuyerShowCatalog.BuiltIn[0];
        // The callback passed to the composer does nothing here.
        var composer = new ComposerViewModel(_ => { });

        BuyerShowPage.Apply(composer, template);

        var pending = composer.PendingBuyerShow!;
        // Apply always starts a new scene at 3:4, whatever the template holds, and copies the
        // prompt, capture and tone from the template.
        Assert.Equal(("new", template.ScenePrompt, template.Capture, "3:4", template.ToneKey), (pending.SceneMode, pending.ScenePrompt, pending.Capture, pending.Aspect, pending.ToneKey));
        // Four shots are set, the composer's image count follows at 4, and the template's styling
        // is copied across.
        Assert.Equal((4, 4, template.Styling), (pending.Shots, composer.ImageGenerationCount, composer.BuyerShowStyling));
        // Apply also switches the composer into image mode for a person photo.
        Assert.True(composer.IsImageMode && composer.IsPersonPhoto);
    }
}
