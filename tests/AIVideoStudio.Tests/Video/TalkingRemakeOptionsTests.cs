using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Video;

public sealed class TalkingRemakeOptionsTests
{
    /// <summary>
    /// The talking remake dialog loads plans for the main window's materials, makes new ones only when the materials or
    /// theme change, and lists the account's remakes with the quote each was priced at.
    /// </summary>
    [Fact]
    public async Task PlansAreMadeOnceForTheSameMaterialsAndListedWithTheirQuote()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        using var http = new HttpClient();
        var talking = new CloudVideoWorkflowClient(http, standIn.BaseUrl, "token-remake");
        string[] persons = ["/tmp/person.jpg"], images = ["/tmp/coat.jpg"];

        var made = await talking.TakeReferenceVideoOptionsAsync(persons, images, "秋日通勤");
        var id = made.Options.GetProperty("workflowId").GetString()!;
        var unchanged = await talking.TakeReferenceVideoOptionsIfChangedAsync(persons, images, "秋日通勤", id);
        var retheme = await talking.TakeReferenceVideoOptionsIfChangedAsync(persons, images, "新品开箱", id);
        var rows = (await talking.LastReferenceVideoOptionsAsync())["data"];

        Assert.Contains(VideoWorkflowPresentation.GetChoices(made.Options), choice => choice.Title.Contains("秋日通勤"));
        Assert.Null(unchanged);
        Assert.NotEqual(id, retheme!.Options.GetProperty("workflowId").GetString());
        Assert.Equal(2, rows.Count);
        Assert.All(rows, row => Assert.True(row.ContainsKey("quote") && row.ContainsKey("options")));
    }
}
