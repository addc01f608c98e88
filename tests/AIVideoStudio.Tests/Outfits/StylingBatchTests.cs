/*
 * Follows one styling batch from quote to release against a StandIn service started for the test.
 * Three garments are created and priced from a preview, the batch is submitted over HTTP and saved
 * in a local journal. The cloud snapshot is then checked for its workflow version, and for the
 * samples that must be seen before approval. The journal lives in a temporary folder that Dispose
 * deletes.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using AIVideoStudio.Core.Services;
using CloudStandIn;

namespace AIVideoStudio.Tests.Outfits;

public sealed class StylingBatchTests : IDisposable
{
    /// <summary>
    /// One HttpClient shared by every request of the class.
    /// </summary>
    private static readonly HttpClient Http = new();
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-styling-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task ABatchIsQuotedConfirmedJournaledAndReleasedOnlyOnceItsSamplesWereSeen()
    {
        await using var standIn = await StandIn.StartAsync();
        var token = (await Account.AccountTests.RegisterAsync(standIn, "styling@example.com")).Token;
        var garments = new CloudGarmentClient(Http, standIn.BaseUrl, token, null, null);
        var chosen = new HashSet<string>();
        foreach (var name in new[] { "衬衫", "长裙", "外套" })
            chosen.Add((await garments.CreateAsync(name, Guid.NewGuid().ToString(), "UPPER", CancellationToken.None)).GetProperty("garment_id").GetString()!);
        // Planning costs 20 cents and each of the three garments costs 50.
        var preview = JsonSerializer.SerializeToElement(new
        {
            planning_price_cent = 20,
            products = chosen.Select(id => new { garment_id = id, price_cent = 50 }),
        });
        var quote = StylingBatchReview.Quote(chosen.Count, 1, StylingBatchReview.PlanningPrice(preview));
        Assert.Equal(StylingBatchReview.SelectionCost(preview, chosen), quote.SampleCostCent + quote.RemainingCostCent);
        // With one sample, the asserted split is 50 for the sample, 100 for the rest and 40 for
        // planning. Sample plus rest equals the 150 cents that SelectionCost gives for the three
        // chosen garments.
        Assert.Equal((50, 100, 40), (quote.SampleCostCent, quote.RemainingCostCent, quote.PlanningCostCent));

        var request = new StylingBatchRequest { SourceStyleId = "style-1", GroupId = "group-1", WorkflowVersion = 2 };
        StylingBatchReview.Validate(request);
        using var submit = new HttpRequestMessage(HttpMethod.Post, standIn.BaseUrl + "api/style-match/recipe-batches")
        {
            Content = JsonContent.Create(new { style_id = "style-1", garment_ids = chosen.Order(), sample_count = 1, workflow_version = 2 }),
        };
        submit.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // The batch id from the reply keys the journal entry and the later snapshot calls.
        var batchId = (await (await Http.SendAsync(submit)).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("batch_id").GetString()!;
        var journal = new StylingBatchJournal(Path.Combine(_folder, "journal"));
        journal.Save(new StylingBatchConfirmation(batchId, "style-1", JsonSerializer.Serialize(request), [.. chosen], 1, quote));
        // The saved request survives the JSON round trip with workflow version 2.
        Assert.Equal(2, Assert.Single(journal.Load()).Request().EffectiveWorkflowVersion);

        var client = new CloudStyleMatchClient(Http, standIn.BaseUrl, token);
        await client.RecipeBatchAsync(batchId, CancellationToken.None);
        var snapshot = await client.RecipeBatchAsync(batchId, CancellationToken.None);
        // Checks that the snapshot is version 2 and returns the version used to acknowledge the
        // batch.
        var version = StylingBatchReview.ValidateWorkflowVersion(snapshot, 2);
        journal.Acknowledge(batchId, version);
        // Acknowledging removes the pending entry but keeps the batch's known workflow version.
        Assert.Empty(journal.Load());
        Assert.Equal(2, journal.KnownWorkflowVersion(batchId));
        // Expecting version 1 from a version-2 snapshot throws.
        Assert.Throws<InvalidOperationException>(() => StylingBatchReview.ValidateWorkflowVersion(snapshot, 1));

        // The held rest is released only after every sample was shown.
        var samples = StylingBatchReview.SampleIds(snapshot).ToHashSet();
        // With no samples seen approval is refused; with every sample id seen it is allowed.
        Assert.False(StylingBatchReview.CanApprove(snapshot, new HashSet<string>()));
        Assert.True(StylingBatchReview.CanApprove(snapshot, samples));
        // The workbench built from this snapshot can be stopped and does not ask to be polled.
        Assert.True(StylingBatchWorkbench.From(snapshot).CanStop);
        Assert.False(StylingBatchWorkbench.From(snapshot).ShouldPoll);
    }
}
