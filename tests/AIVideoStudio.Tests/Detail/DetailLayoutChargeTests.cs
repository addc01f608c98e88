using System.Reflection;
using System.Runtime.CompilerServices;
using AIVideoStudio.App;
using AIVideoStudio.App.Pages;
using AIVideoStudio.Core.Services;
using CloudStandIn;

namespace AIVideoStudio.Tests.Detail;

[Collection("DataFolder")]
public class DetailLayoutChargeTests
{
    /// <summary>
    /// A detail page's layout is held (AuthorizeLayoutAsync) and settled (SettleLayoutAsync) at the ¥1.00 a
    /// product that the fee dialog confirms; a balance short of it is refused.
    /// </summary>
    [Fact]
    public async Task TheLayoutIsChargedWhatTheFeeDialogConfirms()
    {
        await using var standIn = await StandIn.StartAsync();
        await ViewModels.MainViewModelTests.SignInAsync(standIn, "layout@example.com", 150);
        var page = RuntimeHelpers.GetUninitializedObject(typeof(DetailProductionPage));
        Task Call(string name, params object[] args) =>
            (Task)typeof(DetailProductionPage).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(page, args)!;

        var held = Call("AuthorizeLayoutAsync", "layout-1", CancellationToken.None);
        await Call("SettleLayoutAsync", await (Task<long>)held, CancellationToken.None);
        Assert.Equal(50, (await new CloudAccountClient(Services.HttpClient).MeAsync(standIn.BaseUrl, Services.Settings.CloudAccountToken!)).Account.BalanceCent);
        await Assert.ThrowsAnyAsync<Exception>(() => Call("AuthorizeLayoutAsync", "layout-2", CancellationToken.None));
    }
}
