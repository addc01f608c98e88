using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    // The group-style batch holds RunAsync open for the page's lifetime (.2.cs), so its buttons and
    // background steps run here, outside the busy gate: errors are shown, our own cancellation is silent.
    private async void Run(Func<Task> step) => await RunGroupStyleLifecycleAsync(step);

    private async Task RunGroupStyleLifecycleAsync(Func<Task> step)
    {
        try { await step(); }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
        catch (Exception error) { Message(error.Message, InfoBarSeverity.Error); }
    }

    /// <summary>Shows the open product's latest group-style job on the progress button.</summary>
    private void Render(JsonElement job) => GroupStyleProgressButton.Label =
        job.ValueKind == JsonValueKind.Object ? GroupStyleBatchResolution.ActionLabel(Text(job, "status")) : "分组生成记录";

    /// <summary>
    /// Lets a server-side change reach the library: waits out a library read already running (it may
    /// predate the change) and, with <paramref name="reread"/>, reads the library again.
    /// </summary>
    private async Task WaitForGarmentDeployAsync(bool reread)
    {
        await _libraryRefresh.WaitAsync(_lifetime.Token);
        _libraryRefresh.Release();
        if (reread) await RefreshAsync();
    }

    static bool Bool(JsonElement value, string field) => value.TryGetProperty(field, out var item) && item.ValueKind == JsonValueKind.True;

    /// <summary>Polls a group-style operation until it ends, under the identity the batch started with; later attempts wait longer.</summary>
    private async Task AwaitGroupStyleOperationAsync(CloudGarmentClient client, string collection, string operation, int attempt,
        GroupStyleActionGuard identity, CancellationToken ct)
    {
        while (true)
        {
            var state = await identity.DispatchAsync(_scope, token => client.GetAsync($"{collection}/operations/{operation}", token));
            if (GroupStyleBatchPolling.Terminal(Text(state, "status"))) return;
            await Task.Delay(TimeSpan.FromSeconds(Math.Min(2 * attempt, 10)), ct);
        }
    }
}
