/*
 * A remake workflow run against the local CloudStandIn service. The reference video is uploaded
 * and its asset id becomes a material. Local presentation helpers report which materials are still
 * missing. The workflow is created, fetched again for its recommendations, and one recommendation
 * is selected. Only after that selection does CanGenerate turn true.
 */
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Video;

public sealed class VideoWorkflowTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-workflow-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>A remake is created from its uploaded materials, analysed into recommendations, and one is selected for generation.</summary>
    [Fact]
    public async Task RemakeIsRecommendedAndAPlanSelected()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        using var http = new HttpClient();
        var client = new CloudVideoWorkflowClient(http, standIn.BaseUrl, "token-a");
        var video = await TestMedia.VideoAsync(_folder, 6);
        var materials = new List<object>();
        foreach (var (path, role) in new[] { (video, "reference_video") })
            materials.Add(new { role, assetId = (await client.UploadAsync(path, role, CancellationToken.None)).GetProperty("assetId").GetString() });
        // A remake with only a reference video still asks for an outfit, product or person image;
        // adding an outfit clears it. Background mode asks for a background image instead.
        Assert.Equal("请至少添加一张服装、商品或人物图。", VideoWorkflowPresentation.MissingMaterial("remake", ["reference_video"]));
        Assert.Null(VideoWorkflowPresentation.MissingMaterial("remake", ["reference_video", "outfit"]));
        Assert.Equal("请先选择背景图。", VideoWorkflowPresentation.MissingMaterial("background", ["reference_video", "outfit"]));

        // For remake these inputs give 7; a 40 second reference gives 15, and 0 gives 5, as
        // asserted at the end.
        var seconds = VideoWorkflowInputs.OutputSeconds("remake", 6.2, 5, 4);
        var created = await client.SendAsync(HttpMethod.Post, "", new { mode = "remake", materials, outputSeconds = seconds, options = new { theme = "海边" } }, CancellationToken.None);
        // The creation response carries no choices yet; fetching the workflow again shows two,
        // selectable but not yet ready to generate.
        Assert.Empty(VideoWorkflowPresentation.GetChoices(created));
        var id = created.GetProperty("workflowId").GetString()!;
        var current = await client.SendAsync(HttpMethod.Get, Uri.EscapeDataString(id), null, CancellationToken.None);
        var choices = VideoWorkflowPresentation.GetChoices(current);
        Assert.Equal(2, choices.Count);
        Assert.True(VideoWorkflowPresentation.CanSelect(current));
        Assert.False(VideoWorkflowPresentation.CanGenerate(current));

        // Selecting the second recommendation makes generation possible and records its id as the
        // state's Scenario.
        current = await client.SendAsync(HttpMethod.Post, $"{Uri.EscapeDataString(id)}/recommendation", new { recommendationId = choices[1].Id }, CancellationToken.None);
        Assert.True(VideoWorkflowPresentation.CanGenerate(current));
        Assert.Equal(choices[1].Id, VideoWorkflowRecommendationState.Read(current).Scenario);
        Assert.Equal(7, seconds);
        Assert.Equal(15, VideoWorkflowInputs.OutputSeconds("remake", 40, 5, 4));
        Assert.Equal(5, VideoWorkflowInputs.OutputSeconds("remake", 0, 5, 4));
    }
}
