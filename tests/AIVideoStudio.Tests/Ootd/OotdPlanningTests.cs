/*
 * Runs OOTD planning tests against one StandIn server, which each test class shares through the
 * OotdSite fixture. The fixture starts the server, registers an account and sets its balance to
 * 1000 cents. It then points the app's global settings at the server under that account, and puts
 * the earlier settings back once the class is done. Each test queues the vision model's reply with
 * AnswerAsync before calling the planner that reads it, and works in its own temporary folder.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.App;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using CloudStandIn;
using SkiaSharp;

namespace AIVideoStudio.Tests.Ootd;

/// <summary>
/// A signed-in account with a balance on one stand-in for the whole class: the planners keep the
/// analysis routes they were handed for two minutes. The model's answers are queued on the stand-in.
/// </summary>
public sealed class OotdSite : IAsyncLifetime
{
    public StandIn StandIn { get; private set; } = null!;
    private AppSettings _before = null!;

    public async Task InitializeAsync()
    {
        StandIn = await StandIn.StartAsync();
        var signIn = await Account.AccountTests.RegisterAsync(StandIn, "owner@example.com");
        (await Services.HttpClient.PostAsJsonAsync(StandIn.BaseUrl + "api/test/balance", new { email = "owner@example.com", balanceCent = 1000 }))
            .EnsureSuccessStatusCode();
        // Cloned before any change so DisposeAsync can restore it; the next clone is the one
        // edited, so this copy stays as it was.
        _before = Services.CloneCurrentSettings();
        var settings = Services.CloneCurrentSettings();
        settings.CloudBaseUrl = StandIn.BaseUrl;
        CloudIdentity.ApplyMainAccount(settings, signIn.Token, "owner@example.com");
        Services.SaveSettings(settings);
    }

    public async Task DisposeAsync()
    {
        // Restores the settings captured before the fixture changed them, then stops the server.
        Services.SaveSettings(_before);
        await StandIn.DisposeAsync();
    }
}

/// <summary>
/// Sharing the DataFolder collection keeps these tests from running in parallel with others in it,
/// since they change the global Services settings.
/// </summary>
[Collection("DataFolder")]
public sealed class OotdPlanningTests(OotdSite site) : IClassFixture<OotdSite>, IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder, which Dispose
    /// removes with its contents.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-ootd-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// Posts the text the model returns to its next question; the response status is not checked.
    /// </summary>
    private Task AnswerAsync(string content) =>
        Services.HttpClient.PostAsJsonAsync(site.StandIn.BaseUrl + "api/vision/v1/stand-in/answers", new { content });

    private string Picture(string name, SKColor color) => Pictures.Png(_folder, name, color);

    [Fact]
    public async Task LooksArePlannedFromTheShippedLibraryAndTheModelsRecipeKeepsThoseIds()
    {
        await AnswerAsync("""
            {"sku":{"category":"上装","colors":["白"]},"identity_read":{"skin_tone":"暖"},
             "looks":[{"look_id":"look-1","persona":"通勤","scene":"街道","pose":"走近","hook":"回头","why":"比例清楚","risk":"下摆被遮",
               "scene_en":"street","pose_en":"walking","light_en":"daylight","camera_en":"phone at eye level",
               "video_plan":{"format_id":"F99","scene_id":"S99","hook_id":"H99","actions":["A99"]}}]}
            """);
        var result = await OotdPlanner.PlanAsync(new OotdPlanningRequest(Picture("me.png", SKColors.Bisque),
            [Picture("sku.png", SKColors.White)], 10, 1, Seed: 7, PreserveOutfit: true), _ => { }, CancellationToken.None);

        var plan = Assert.Single(result.Plans);
        // Each id the plan uses, the audio id included, must be one that Describe turns into
        // something other than the id itself.
        foreach (var id in plan.Actions.Concat([plan.FormatId, plan.SceneId, plan.HookId, plan.AudioId]))
            Assert.NotEqual(id, OotdPlanner.Describe(id));
        // The returned recipe must carry the plan's format and scene in its first look's
        // video_plan, and FormatIdFor must read back the same format.
        var pinned = (JsonObject)result.Recipe["looks"]![0]!["video_plan"]!;
        Assert.Equal((plan.FormatId, plan.SceneId), (pinned["format_id"]!.ToString(), pinned["scene_id"]!.ToString()));
        Assert.Equal(plan.FormatId, OotdVideoPlanner.FormatIdFor(result.Recipe, 1));
    }

    [Fact]
    public async Task AVideoPlanIsWrittenForALookAndCompletedWithItsCaptureSoundAndEndingRules()
    {
        var recipe = JsonNode.Parse("""
            {"sku":{"category":"上装"},"looks":[{"look_id":"look-1","persona":"周末","pose":"对镜站定",
              "video_plan":{"format_id":"F01","scene_id":"S02","hook_id":"H03","actions":["A05","A21"],"audio_id":"M02"}}]}
            """)!.AsObject();
        Assert.Equal(1, OotdVideoPlanner.ShotCountFor(recipe, 1, 10));
        // ShotCountFor is synchronous and does not take this answer; BuildPromptAsync is the call
        // that reads it.
        await AnswerAsync("""{"prompt":"竖屏 9:16，10秒。镜头1（0-10s）：试衣间对镜自拍，站定摆姿后对镜整理领口。BGM 110 BPM。"}""");

        var prompt = await OotdVideoPlanner.BuildPromptAsync(recipe, 1, 10, Picture("look.png", SKColors.LightGray), null, CancellationToken.None);

        // The model's text leads the prompt, and the planner adds its rule blocks after it; the
        // sound block gives a 100-120 BPM range, and the model's own 110 BPM line is dropped.
        Assert.StartsWith("竖屏 9:16，10秒。镜头1（0-10s）：试衣间对镜自拍", prompt);
        Assert.Contains("【对镜自拍硬约束】", prompt);
        Assert.Contains("【一镜到底】", prompt);
        Assert.Contains("【声音】BGM 100-120 BPM", prompt);
        Assert.DoesNotContain("BGM 110 BPM", prompt);
    }

    [Fact]
    public void TheFirstFrameKindResolvesSceneAndFormatAsTheVideoPromptDoes()
    {
        // A fixed scene films in S00 and a blank format falls back to F02, as BuildPromptAsync does;
        // with this pose both pick a selfie/close opening, so the first frame is near.
        var fixedScene = JsonNode.Parse("""
            {"fixed_scene":true,"looks":[{"persona":"通勤","pose":"正面站定","video_plan":{"format_id":"F02","scene_id":"S02"}}]}
            """)!.AsObject();
        var blankFormat = JsonNode.Parse("""
            {"looks":[{"persona":"通勤","pose":"正面站定","video_plan":{"format_id":"","scene_id":"S01"}}]}
            """)!.AsObject();

        Assert.Equal("near", OotdVideoPlanner.FirstFrameKind(fixedScene, 1, 10));
        Assert.Equal("near", OotdVideoPlanner.FirstFrameKind(blankFormat, 1, 10));
    }
}
