using System.Text.Json;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>Confirmed paid submissions start at least this far apart.</summary>
    static readonly TimeSpan StyleSubmissionInterval = TimeSpan.FromSeconds(2);

    /// <summary>How long a confirmed submission waits for its turn; each call takes the next turn.</summary>
    TimeSpan SubmissionGateDelay()
    {
        var now = DateTimeOffset.UtcNow;
        var start = _nextPaidSubmissionAt > now ? _nextPaidSubmissionAt : now;
        _nextPaidSubmissionAt = start + StyleSubmissionInterval;
        return start - now;
    }

    /// <summary>
    /// Starts a paid cloud job of the catalogue and answers it as a request whose operation is the
    /// cloud job id. A job the cloud refuses at once throws with its message.
    /// </summary>
    async Task<PendingRequest> ExecuteSubmission(AsyncGoodJobCatalog.Entry job, Func<Task<CloudGarmentClient.Presentation>> start,
        string garment, string? style, string kind)
    {
        var started = await start();
        if (started.Id is null || started.State == "FAILED")
            throw new InvalidOperationException(started.ErrorMessage ?? job.Name + "提交失败，未扣费。");
        return new PendingRequest(garment, kind, started.Id, [], 0, style, started.Id, started.State);
    }

    /// <summary>
    /// Polls the styling analysis until it ends (3 s, growing to 15 s), then reloads the product's
    /// records so the analysed styles show, unless the user has moved to another product.
    /// </summary>
    async Task PollStylingAnalysisAsync(string job)
    {
        var garment = _garment;
        for (int attempt = 0; ; attempt++)
        {
            var state = await _client!.PresentationAsync(job, _lifetime.Token);
            if (state.State is "PENDING" or "RUNNING")
            {
                await Task.Delay(Math.Min(15_000, 3_000 + attempt * 2_000), _lifetime.Token);
                continue;
            }
            CheckIdentity();
            if (state.State != "SUCCEEDED")
            {
                Message("风格分析失败：" + (state.ErrorMessage ?? state.State), InfoBarSeverity.Error);
                return;
            }
            if (_garment == garment) await LoadRecordsAsync();
            Message("风格分析完成。", InfoBarSeverity.Success);
            return;
        }
    }

    /// <summary>
    /// One board of a client-side run: generated on this machine from the request's source photos,
    /// archived to the product, its job kept up to date in the task list. A failure stays on the
    /// job (a board generated but not archived can be archived from the task history without paying
    /// again) and is rethrown; either way the running placeholder goes.
    /// </summary>
    async Task RunClientBoardTaskAsync(CloudGarmentClient client, CloudModelLibraryClient modelClient, LibraryModel? model, string gender,
        string selectedColor, StyleGalleryCard? card, JobRecord job, PendingRequest request)
    {
        var board = job.ClientBoard!;
        board.CloudJobId = "client-board-" + job.Id;
        void refresh() => DispatcherQueue.TryEnqueue(() => App.ViewModel?.RefreshClientBoardJob(job));
        try
        {
            var files = new List<string>();
            foreach (var id in request.Sources) files.Add(await OriginalImageFileAsync(id));
            var generated = await ClientLookBoardGenerator.GenerateAsync(client, modelClient, request.Garment, request.Style, files, request.Sources,
                model, gender, board.TargetScope, request.VariantIndex, request.VariantCount, Services.Logger.Write,
                path =>
                {
                    board.LocalPath = path;
                    job.ImagePath = path;
                    job.ImageOutputPaths = [path];
                    job.StatusDetail = "图片已生成，正在归档搭配图";
                    refresh();
                },
                look => { board.LookId = look; refresh(); },
                asset =>
                {
                    board.AssetId = asset;
                    job.Status = JobStatus.Succeeded;
                    job.CompletedAt = DateTimeOffset.Now;
                    job.StatusDetail = "已归档到商品";
                    refresh();
                },
                _lifetime.Token, board.CloudJobId, selectedColor);
            board.PromptPath = generated.PromptPath;
            board.CaptureLook = generated.CaptureLook;
            board.WearingRole = generated.WearingRole;
            board.BaseLayer = generated.BaseLayer;
            refresh();
        }
        catch (Exception error)
        {
            Services.Logger.Write("客户端搭配图失败：" + error);
            job.Status = JobStatus.Failed;
            job.ErrorMessage = error.Message;
            job.StatusDetail = board.LocalPath is { Length: > 0 } local && File.Exists(local)
                ? "图片已生成，归档失败（可在历史任务继续归档，不重复扣费）" : "搭配图生成失败";
            refresh();
            throw;
        }
        finally { _clientBoardTasks.Remove(request); }
    }

    /// <summary>Shows a run's progress on its style card, or in the message bar when it has no card.</summary>
    void UpdateGenerationProgress(StyleGalleryCard? card, string text)
    {
        if (card is not null && _clientBoardCardStatus.TryGetValue(card, out var status)) status.Text = text;
        else Message(text, InfoBarSeverity.Informational);
    }

    /// <summary>A style's name as its record gives it; a style not among the records is named by its id.</summary>
    string StyleName(string style) =>
        _records.FirstOrDefault(r => Text(r, "kind") == "STYLE" && Id(r) == style) is { ValueKind: JsonValueKind.Object } record
        && Text(Payload(record), "name") is { Length: > 0 } name ? name : GarmentStyleOptions.NameFor(style);
}
