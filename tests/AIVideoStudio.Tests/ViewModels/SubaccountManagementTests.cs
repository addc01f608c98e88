/*
 * An owner signed in against a StandIn server manages a subaccount through
 * SubaccountManagementViewModel. Quotas are typed in yuan and stored in cents. The test first
 * checks that a zero quota is rejected, then creates the subaccount and edits its quota. The
 * subaccount then logs in on its own and makes a paid request, and the owner sees that request in
 * the subaccount's task list.
 */
using System.Net.Http.Json;
using AIVideoStudio.App;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using CloudStandIn;

namespace AIVideoStudio.Tests.ViewModels;

[Collection("DataFolder")]
public class SubaccountManagementTests
{
    [Fact]
    public async Task TheOwnerCreatesASubaccountSetsItsQuotaAndListsItsTasks()
    {
        await using var standIn = await StandIn.StartAsync();
        await MainViewModelTests.SignInAsync(standIn, "boss@example.com");
        var model = new SubaccountManagementViewModel();

        // A quota of "0" sets the error message and creates nothing, so only one account exists
        // afterwards.
        await model.CreateAsync("店员", "clerk@example.com", "password9", false, "0");
        Assert.Equal("限额要填大于 0 的金额（元）。", model.Message);
        await model.CreateAsync("店员", "clerk@example.com", "password9", false, "5");
        Assert.Equal("已更新", model.Message);
        var row = Assert.Single(model.Accounts);
        // A quota of "5" is stored as 500 cents.
        Assert.Equal((500, true), (row.Data.QuotaCent, model.Authorized));

        await model.SelectAsync(row);
        // "8.5" becomes 850 cents and adds an audit line.
        await model.QuotaAsync(false, "8.5");
        Assert.Equal(850, model.Selected!.Data.QuotaCent);
        Assert.Contains(model.Audit, line => line.EndsWith("额度改为 ¥8.50"));

        // The clerk runs a paid task, which the owner then sees among the clerk's tasks.
        (await Services.HttpClient.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "boss@example.com", balanceCent = 1000 }))
            .EnsureSuccessStatusCode();
        var clerk = await new CloudAccountClient(Services.HttpClient).LoginAsync(standIn.BaseUrl, "clerk@example.com", "password9", CancellationToken.None);
        // Built from the address and the clerk's token rather than from settings, this client
        // charges as the clerk.
        await new CloudBillingClient(standIn.BaseUrl, clerk.Token).AuthorizeAsync(
            new BillingAuthorizeRequest("aiimage-shot", "image-2.5-sunburst", 1, "clerk-job", BillingMode.Usage, "4K"), CancellationToken.None);
        await model.LoadJobsAsync(1);

        var task = Assert.Single(model.Jobs);
        // The task carries the subaccount id of the row created above.
        Assert.Equal(("clerk-job", row.Data.Id), (task.Data.JobId, task.Data.SubaccountId));
        await model.SelectJobAsync(task);
        Assert.Equal("clerk-job", model.Detail!.JobId);
    }
}
