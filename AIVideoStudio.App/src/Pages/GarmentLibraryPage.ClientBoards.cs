using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
#if false // uncalled lesser copy of ProductGroupChanged (.GroupActions.cs), which the xaml hooks
    private async void OnGroupChanged(object sender, RoutedEventArgs e)
    {
        var groupId = (ProductGroupFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString();
        if (_demo || _busy || _client is null || string.IsNullOrEmpty(groupId)) return;
        var group = _productGroups.FirstOrDefault(g => string.Equals(Text(g, "id"), groupId, StringComparison.Ordinal));
        // FirstOrDefault over JsonElement yields a default element whose ValueKind is Undefined
        // when no group matches, so this check is the not-found case.
        if (group.ValueKind != JsonValueKind.Object) return;
        // Client and scope are captured before the await so this reload keeps the values it
        // started with even if the fields change meanwhile.
        var client = _client;
        var scope = _scope;
        var groupName = Text(group, "name");
        await RunAsync(async () =>
        {
            await LoadGroupOptionsAsync(scope, groupId);
            await FetchAndRenderAsync(client, scope, ReadFilters(), refreshSnapshot: false);
            await RenderGalleryAsync();
        }, true);
    }
#endif

    private async Task GenerateClientBoardsAsync(
        string garment,
        (string[], string[]) sources,
        int count,
        StyleGalleryCard card,
        string targetScope,
        string[] styles)
    {
        if (_client is null || string.IsNullOrWhiteSpace(garment))
        {
            // Reaching here with a client means the garment is blank. Without a client the session
            // is treated as expired.
            Message(_client is not null ? "请先选择商品。" : "登录已失效，请重新登录后再生成。", InfoBarSeverity.Warning);
            return;
        }

        var modelClient = new CloudModelLibraryClient(
            Services.HttpClient,
            Services.Settings.CloudBaseUrl ?? "https://cloud.example:18444/cloud",
            Services.Settings.CloudAccountToken ?? "",
            Path.Combine(AppPaths.RootDirectory, "model-cache"));
        var client = _client;
        LibraryModel? boardModel = _stylingModel;
        var boardTargetScope = BoardStyleScope.Normalize(targetScope);
        // The model's gender wins. Otherwise only index 1 means MALE, and any other index,
        // including -1 for no selection, gives FEMALE.
        var gender = boardModel?.Gender ?? (StylingGender.SelectedIndex != 1 ? "FEMALE" : "MALE");
        // ToDictionary throws on duplicate style ids, so styles must be distinct.
        var styleNames = styles.ToDictionary(style => style, style => StyleName(style), StringComparer.Ordinal);
        var selectedColor = (ProductColorChoice.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
        var total = styles.Length * count;
        StartClientBoardCard(card);
        SetEnabled();

        try
        {
            HideLegacyBoardPlaceholders(garment, styles);
            // Fire-and-forget. Generation does not wait for this reconciliation, and its failures
            // are not observed here.
            _ = ReconcileLegacyBoardPlaceholdersAsync(garment);
            CheckIdentity();
            var runs = new List<(string StyleId, int Index, string StyleName, JobRecord Job, PendingRequest Request)>();
            foreach (var styleId in styles)
            {
                for (int index = 1; index <= count; index++)
                {
                    var styleName = styleNames.GetValueOrDefault(styleId, "搭配图");
                    var outputDirectory = Path.Combine(AppPaths.RootDirectory, "client-boards", garment);
                    Directory.CreateDirectory(outputDirectory);
                    // The "N" format gives 32 hex digits with no hyphens. The same id names the
                    // work directory and the request key.
                    var jobId = Guid.NewGuid().ToString("N");
                    var job = new JobRecord
                    {
                        Id = jobId,
                        Title = "搭配图 · " + styleName,
                        TaskKind = JobTaskKind.ImageGeneration,
                        ImageGenerationCount = 1,
                        ImageOutputDirectory = outputDirectory,
                        WorkDirectory = Services.JobStore.GetWorkDirectory(jobId),
                        Status = JobStatus.Running,
                        StatusDetail = "正在生成搭配图",
                        ClientBoard = new ClientBoardJobSpec
                        {
                            GarmentId = garment,
                            StyleId = styleId,
                            StyleName = styleName,
                            SourceIds = sources.Item1.ToArray(),
                            TargetScope = boardTargetScope,
                            ModelId = boardModel?.ModelId,
                            ModelName = boardModel?.Name,
                            ModelSha256 = boardModel?.Sha256,
                            ModelGender = boardModel?.Gender,
                        },
                    };
                    Directory.CreateDirectory(job.WorkDirectory);
                    App.ViewModel?.AddClientBoardJob(job);
                    var request = new PendingRequest(
                        garment,
                        "CLIENT_BOARD",
                        "client-board:" + job.Id,
                        sources.Item1,
                        1,
                        styleId,
                        null,
                        "CLIENT_RUNNING",
                        "AUTO",
                        null,
                        "FEMALE",
                        10,
                        null,
                        index,
                        count,
                        null,
                        null,
                        false,
                        false,
                        null,
                        null,
                        0,
                        null);
                    // Requests are registered before any run starts so the gallery render below
                    // can show every job as running.
                    _clientBoardTasks.Add(request);
                    runs.Add((styleId, index, styleName, job, request));
                }
            }
            // Reset to the number of jobs actually queued, styles.Length * count, for example 3
            // styles × 2 = 6. With no styles or count ≤ 0 it is 0 and the method returns early.
            // The finally block still restores the card, but the trailing refresh is skipped.
            total = runs.Count;
            if (runs.Count == 0) return;
            await RenderGalleryAsync();

            // Caps how many boards run at once. The semaphore is disposed only after WhenAll has
            // finished, so no Release hits a disposed gate.
            using var boardGate = new SemaphoreSlim(BoardConcurrencyPolicy.Limit(Services.Settings));
            int completedBoards = 0;
            // If any run throws, WhenAll still waits for the rest, then rethrows. That skips both
            // record refreshes, but the finally block still runs.
            await Task.WhenAll(runs.Select(async run =>
            {
                await boardGate.WaitAsync();
                try
                {
                    await RunClientBoardTaskAsync(client, modelClient, boardModel, gender, selectedColor, card, run.Job, run.Request);
                    completedBoards += 1;
                    UpdateGenerationProgress(card, $"已完成 {completedBoards}/{total} 套");
                }
                finally { boardGate.Release(); }
            }));

            // The user may have switched products during the awaits. Only the garment still shown
            // gets re-rendered, and nothing is rendered after the page lifetime is cancelled.
            if (_garment == garment && !_lifetime.IsCancellationRequested)
            {
                await RenderGalleryAsync();
                await RefreshGenerationRecordsAsync(garment);
            }
        }
        finally
        {
            FinishClientBoardCard(card);
            SetEnabled();
        }

        // Runs after the card is finished and controls are re-enabled, with the same product and
        // lifetime checks as above.
        if (_garment == garment && !_lifetime.IsCancellationRequested)
            await RefreshGenerationRecordsAsync(garment);
    }
}
