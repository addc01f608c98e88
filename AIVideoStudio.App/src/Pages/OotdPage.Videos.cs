using System.Text.Json.Nodes;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Models;
using Microsoft.UI.Xaml;

namespace AIVideoStudio.App.Pages;

/// <summary>The video run: one Seedance video per picked scene image, at most three submitted at once.</summary>
public sealed partial class OotdPage
{
    /// <summary>
    /// Makes a video for each picked card at the current duration and tier, with its matched music and the
    /// reference motion video. <paramref name="billed"/> marks the cards whose video the run charged;
    /// <paramref name="productionReservationId"/> is the run's reservation, logged with the run.
    /// </summary>
    private async Task GenerateVideosAsync(List<OotdSceneCard> picked, bool billed, string? productionReservationId)
    {
        if (_currentRecipe is not { } recipe || picked.Count == 0) return;
        var seconds = SelectedDuration;
        var tier = (ResolutionBox?.SelectedIndex ?? 0) == 1 ? "1080P" : "720P";
        // A new run never resumes an earlier upstream task of the same card.
        foreach (var card in picked)
        {
            card.VideoTaskId = card.VideoJobId = card.VideoLineId = "";
            card.VideoUsageId = 0;
            card.VideoSeconds = seconds;
            card.VideoTier = tier;
        }
        StartOotdVideoHistoryJob(picked, seconds, tier);
        _videoCts?.Cancel();
        _videoCts?.Dispose();
        _videoCts = new CancellationTokenSource();
        using var gate = new SemaphoreSlim(3);
        var run = new VideoGenerationRun
        {
            Gate = gate, Cancellation = _videoCts, Page = this, Seconds = seconds, Tier = tier, SceneDirectory = _sceneDirectory,
            SkuPaths = Assets.Select(AssetPath).Take(4).ToList(), Selected = picked,
        };
        if (!string.IsNullOrWhiteSpace(productionReservationId)) LogVideo("本批扣费预留 " + productionReservationId);
        _videoGenerating = true;
        _videoDone = 0;
        _videoSelectedTotal = picked.Count;
        ResumeVideoProgressUi();
        try
        {
            await Task.WhenAll(picked.Select(card => GenerateVideoAsync(new VideoGenerationItem { Card = card, Run = run }, recipe, billed)));
        }
        finally
        {
            _videoGenerating = false;
            OotdSceneProgress.Visibility = Visibility.Collapsed;
            var done = run.CompletedCount;
            OotdSceneSummary.Text = done == picked.Count ? $"已生成 {done} 条视频。" : $"完成 {done}/{picked.Count} 条；失败的不结算。";
            Status(OotdSceneSummary.Text);
            UpdateOotdVideoHistory(done > 0 ? JobStatus.Completed : JobStatus.Failed,
                done > 0 ? null : run.Failures.IsEmpty ? "视频没有生成成功" : "视频没有生成成功：" + string.Join("；", run.Failures.Take(3)));
            SaveProject();
            NotifyQuote();
            RefreshGenerateState();
        }
    }

    private Task<bool> ConfirmAsync(string title, string message, string confirmText) =>
        AppDialog.ConfirmAsync(XamlRoot, title, message, confirmText);

    private async Task GenerateVideoAsync(VideoGenerationItem item, JsonObject recipe, bool billed)
    {
        var run = item.Run;
        var card = item.Card;
        var ct = run.Cancellation.Token;
        try
        {
            await run.Gate.WaitAsync(ct);
        }
        catch (OperationCanceledException)
        {
            item.MarkCanceled();
            return;
        }
        try
        {
            item.MarkGenerating();
            var track = ResolveMusicTrack(card, run.Seconds);
            // With music the shot cuts fall on its beats.
            var beatCuts = track is null ? null
                : OotdMusicPlanner.PlanCuts(track.Bpm, run.Seconds, OotdVideoPlanner.ShotCountFor(recipe, card.Number, run.Seconds));
            var prompt = await OotdVideoPlanner.BuildPromptAsync(recipe, card.Number, run.Seconds, card.Path, LogVideoPrompt, ct, beatCuts);
            var directory = string.IsNullOrWhiteSpace(run.SceneDirectory) ? Path.GetDirectoryName(card.Path)! : run.SceneDirectory;
            var output = Path.Combine(directory, $"look-{card.Number}-{run.Seconds}s-{DateTime.Now:HHmmss}.mp4");
            var path = await OotdVideoGenerator.GenerateAsync(prompt, card.Path, run.SkuPaths, run.Seconds, run.Tier, output, LogVideo, ct,
                identityPath: HasIdentity ? _identityPhotoPath : null,
                musicPath: track?.FilePath,
                musicStartSeconds: track is null ? 0 : OotdMusicPlanner.StartFor(track, run.Seconds),
                referenceVideoPath: HasPath(_referenceVideoPath) ? _referenceVideoPath : null);
            card.VideoBilled = billed;
            item.ApplyVideo(path, Interlocked.Increment(ref run.CompletedCount));
        }
        // The generator hands a cancel on as a failure whose cause is the cancel.
        catch (Exception ex) when (ex is OperationCanceledException || ex is AIVideoStudio.Core.Services.OotdRenderFailure { InnerException: OperationCanceledException })
        {
            item.MarkCanceled();
        }
        catch (OotdVideoGenerationException ex) when (ex.CanResume)
        {
            item.MarkPending(ex);
        }
        catch (Exception ex)
        {
            run.Failures.Enqueue(ex.Message);
            item.MarkFailed(ex);
        }
        finally
        {
            run.Gate.Release();
        }
    }
}

public sealed partial class OotdSceneCard
{
    /// <summary>Whether the last video run charged this card's video.</summary>
    public bool VideoBilled { get; set; }
}
