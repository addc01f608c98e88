/*
 * Follows the companion accessory flow across the style library client and a renderer on one
 * service. The client opens a task, a RendererEndpoint job renders a picture from
 * CompanionAccessoryPrompt.ForStyle, and that picture is uploaded as a generation image and
 * submitted against the task. The saved accessory's image is then read back by its slug and must
 * be byte-identical to the rendered file.
 */
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.StyleLibrary;

public class CompanionAccessoryTests
{
    /// <summary>The companion accessory of a style as the page makes it: a task, the renderer's picture uploaded and submitted, then its image read back.</summary>
    [Fact]
    public async Task ARenderedCompanionAccessoryIsSavedIntoTheStyle()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var folder = Path.Combine(AppPaths.TempDir, "companion-tests", Guid.NewGuid().ToString("N"));
        var token = (await Account.AccountTests.RegisterAsync(standIn, "companion@example.com")).Token;
        var client = new CloudStyleLibraryClient(new HttpClient(), standIn.BaseUrl, token, Path.Combine(folder, "cache"));
        var style = await client.CreateAsync("街头工装", "", default);
        // The renderer uses the same base URL as the client but keeps its own folder next to the
        // client's cache.
        var renderer = new RendererEndpoint(new Uri(standIn.BaseUrl), Path.Combine(folder, "renderer"));

        var task = await client.CreateCompanionAccessoryTaskAsync(style.StyleId, default);
        using var job = await renderer.CreateCompanionAccessoryJobAsync(CompanionAccessoryPrompt.ForStyle(style.Name), 1, default);
        // FirstPath takes the first file the job produced. The null-forgiving operators below rely
        // on at least one being made.
        var picture = await job.RunAsync(default).FirstPath();
        var accessory = await client.SubmitCompanionAccessoryAsync(style.StyleId, task, await client.UploadGenerationImageAsync(picture!, default), false, default);
        var image = await client.GetCompanionAccessoryImageAsync(style.StyleId, accessory.Slug, false, default);

        Assert.Equal(File.ReadAllBytes(picture!), File.ReadAllBytes(image));
    }
}
