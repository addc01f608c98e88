using System.Text.Json;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Catalog;

public sealed class GroupStyleTests : CatalogTestSite
{
    /// <summary>
    /// ToString works for a property of any kind, so ids and numbers read alike.
    /// </summary>
    private static string Text(JsonElement value, string name) => value.GetProperty(name).ToString();
    private static int Count(JsonElement value, string name) => value.GetProperty(name).GetInt32();

    [Fact]
    public async Task AGroupStyleBatchIsJournaledRetriedAndAcknowledged()
    {
        var group = Text(await Client.CreateGroupAsync("春季", None), "group_id");
        var photos = new Dictionary<string, string>();
        // Each product is created in the group and gets one source photo, whose record id is kept
        // under the product id.
        async Task<string> ProductAsync(string name)
        {
            var id = Text(await Client.CreateAsync(name, Guid.NewGuid().ToString(), "UPPER", group, None), "garment_id");
            photos[id] = Text(await Client.UploadAssetAsync(id, File(name + ".png"), "source:" + name, "PRODUCT_SOURCE", null, None), "record_id");
            return id;
        }
        var source = await ProductAsync("衬衫");
        await ProductAsync("半裙");
        var coat = await ProductAsync("外套");
        await Client.BoardAsync(source, "style-1", "board-1", 1, 1, [photos[source]], null, None);
        await Client.FindOperationAsync(source, "board-1", None);
        // The board is the record whose payload asset_type is LOOK_BOARD.
        var board = (await Client.ListAsync($"garments/{source}/records", None)).Single(r => Text(r.GetProperty("payload"), "asset_type") == "LOOK_BOARD");

        var preview = await Client.PreviewGroupStyleWithPersonAsync(source, Text(board, "record_id"), group, "SKIP", "FEMALE", null, None);
        var rows = preview.GetProperty("items").EnumerateArray().ToArray();
        Assert.Equal("CURRENT", Text(rows.Single(r => Text(r, "garment_id") == source), "reason"));
        // The products to generate, sorted by ordinal comparison so the order doesn't depend on
        // culture.
        var chosen = rows.Where(r => Text(r, "reason") == "GENERATE").Select(GroupStyleSelection.Id).Order(StringComparer.Ordinal).ToArray();
        Assert.Equal(2, chosen.Length);
        var batch = Guid.NewGuid().ToString();
        // The journal keeps the preview under the batch id until Acknowledge removes it, so Load
        // returns it after the confirm and is empty after the acknowledge.
        var journal = new GroupStyleBatchJournal(Path.Combine(Folder, "group-confirmations"));
        journal.Save(batch, preview);
        await Client.ConfirmSelectedGroupStyleWithPersonAsync(source, Text(board, "record_id"), group, "SKIP", batch, Text(preview, "fingerprint"), chosen, "FEMALE", null, None);
        Assert.Equal(batch, Text(Assert.Single(journal.Load()), "batch_id"));
        journal.Acknowledge(batch);
        Assert.Empty(journal.Load());
        // The batch viewer names each batch by its group and its style.
        var listed = Assert.Single(await Client.ListAsync("group-style-batches", None));
        Assert.Equal(("春季", "style-1"), (Text(listed, "group_name"), Text(listed.GetProperty("style"), "name")));

        // The coat is archived before its board is made, so that item fails and can be retried.
        await Client.SetArchivedAsync(coat, true);
        // With the coat archived, one item succeeds and one fails, and the batch is reported as
        // partial.
        var dashboard = await Client.GetGroupStyleBatchAsync(batch, None);
        Assert.Equal((1, 1, "partial"), (Count(dashboard, "succeeded"), Count(dashboard, "failed"), Text(dashboard, "status")));
        Assert.Equal(new GroupStyleBatchProgress.State(0, "1 项失败，可单独重试。", "已全部处理", false), GroupStyleBatchProgress.From(dashboard));
        var activity = Assert.Single((await Client.GetGroupStyleActivityAsync(coat, None)).GetProperty("items").EnumerateArray());
        Assert.Equal("FAILED", Text(activity, "state"));

        // Unarchiving the coat lets the retried item succeed.
        await Client.SetArchivedAsync(coat, false);
        var failed = dashboard.GetProperty("items").EnumerateArray().Single(i => Text(i, "state") == "FAILED");
        Assert.Equal(batch, Text(await Client.RetryGroupStyleItemAsync(batch, GroupStyleSelection.Id(failed), None), "batch_id"));
        dashboard = await Client.ResumeGroupStyleBatchAsync(batch, None);
        // After the resume both items are done and the batch costs 150 cents, which is three
        // charges of 50 (two batch rows and the retry).
        Assert.Equal((2, 0, "completed", 150), (Count(dashboard, "succeeded"), Count(dashboard, "failed"), Text(dashboard, "status"), Count(dashboard, "cost_cent")));
        // Retrying the same item again is rejected once it is no longer failed.
        await Assert.ThrowsAsync<HttpRequestException>(() => Client.RetryGroupStyleItemAsync(batch, GroupStyleSelection.Id(failed), None));
        // The board, the batch's two rows and the retried row were each taken from the balance (50 apiece).
        Assert.Equal(1000 - 4 * 50, (await new CloudAccountClient(Http).MeAsync(StandIn.BaseUrl, Token)).Account.BalanceCent);
    }
}
