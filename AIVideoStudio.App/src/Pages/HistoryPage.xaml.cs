/*
 * Builds one row of the job history list from an optional local job, an optional cloud job
 * snapshot, or both. Display text, status, tone, cost and progress are recomputed on each read
 * from `Local` and `Cloud`, and a terminal cloud status overrides the local one. The output file
 * list is cached on first read. `Capture` records the current displayed values in a snapshot;
 * `RefreshFrom` copies newer data in, captures again, and raises PropertyChanged for each name the
 * snapshot's `Update` returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SkiaSharp;

namespace AIVideoStudio.App.Pages;

/// <summary>The history list's view model: a row over a local job, a cloud-only job, or
/// both. Owns its display strings, its outputs, and its change notifications.</summary>
public sealed class HistoryEntry : ObservableObject
{
    /// <summary>
    /// Selection state; `RefreshFrom` leaves it alone, so a checked row stays checked across
    /// refreshes.
    /// </summary>
    private bool _isChecked;
    public bool IsChecked { get => _isChecked; set => SetProperty(ref _isChecked, value); }

    /// <summary>Saved result paths that are merged into the outputs.</summary>
    public List<string> SavedPaths { get; init; } = new();

    public bool IsExternal { get; set; }

    /// <summary>
    /// Captured under the `Thumbnail` key, so a new cover path is reported as a thumbnail change
    /// even though the image itself arrives through `SetCover`.
    /// </summary>
    public string CoverPath { get; set; }

    private ImageSource _cover;

    /// <summary>Replaces the cover and raises the thumbnail change.</summary>
    public void SetCover(ImageSource source)
    {
        // The snapshot tracks `CoverPath`, not the image, so a new image must raise `Thumbnail`
        // here itself.
        _cover = source;
        OnPropertyChanged(nameof(Thumbnail));
    }

    /// <summary>The local row backing this entry, or null for a cloud-only job.</summary>
    public JobItemViewModel Local { get; set; }

    /// <summary>The cloud job snapshot for this row.</summary>
    public CloudManagedJob Cloud { get; set; }

    /// <summary>
    /// The local row wins; a row with no local job needs `Cloud` set, or these reads throw.
    /// </summary>
    public string Id => Local?.Id ?? Cloud.JobId;
    public string Title => Local?.Title ?? Cloud.Title;
    private bool IsOotdTask => Local?.Record.TaskKind == JobTaskKind.Ootd ||
        string.Equals(Cloud?.TaskKind, "ootd", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// An OOTD local job counts as an image until it has video paths. For example, with 0 video
    /// paths `IsImage` is true; with 2 it is false and `IsVideo` is true. A cloud-only row relies
    /// on its task kind string alone.
    /// </summary>
    public bool IsImage => Local is { } local
        ? local.IsImageTask || IsOotdTask && local.Record.OotdVideoPaths.Count == 0
        : string.Equals(Cloud.TaskKind, "image", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The cloud creation time is read as Unix seconds.
    /// </summary>
    public DateTimeOffset Created => Local?.Record.CreatedAt
        ?? DateTimeOffset.FromUnixTimeSeconds(Cloud.CreatedAt);

    public string SourceText => Local is null ? "云端记录" : "本机记录";

    /// <summary>
    /// For a cloud-only OOTD row, the lifted comparison `null &gt; 0` is false. For a cloud-only
    /// non-image row, `null != Live` is true, so it counts as video.
    /// </summary>
    public bool IsVideo => IsOotdTask ? Local?.Record.OotdVideoPaths.Count > 0
        : IsImage ? false : Local?.Record.TaskKind != JobTaskKind.Live;

    private bool IsWaitingForResume
    {
        get
        {
            // Resuming needs all four conditions: automatic resume is allowed, a remote task id
            // exists, the status is Generating or Checking, and the job is still inside
            // `ResumeRecheckWindow`.
            if (Local?.Record is not { AllowsAutomaticResume: true } local || string.IsNullOrWhiteSpace(local.RemoteTaskId)) return false;
            var pending = local.Status is JobStatus.Generating or JobStatus.Checking;
            return pending && DateTimeOffset.Now - local.CreatedAt <= MainViewModel.ResumeRecheckWindow;
        }
    }

    public bool ShowProgress => IsWaitingForResume || Status is "准备中" or "生成中" or "查询中" or "等待执行" or "上传素材"
        or "云端排队" or "生成搭配图";
    public double Progress => Local?.Progress ?? 0;
    /// <summary>
    /// Cloud-only rows have no numeric progress, so their bar is always indeterminate.
    /// </summary>
    public bool Indeterminate => Local is null || Progress <= 0;

    /// <summary>Image tasks count completed shots.</summary>
    public string ProgressText => ShowProgress
        ? Local?.DetailDisplay is { Length: > 0 } detail ? detail : "云端处理中"
        : IsOotdTask ? (Status == "已完成" ? $"已生成 {Outputs.Count} 项" : "—")
        : IsImage && Local is { } local ? $"{local.ImageShotsDone}/{Math.Max(1, local.ImageShotTarget)} 张"
        : Status == "已完成" ? "已生成" : "—";

    /// <summary>
    /// The order matters: client board tasks and live tasks are checked before the OOTD and image
    /// rules.
    /// </summary>
    public string KindText => Local?.IsClientBoardTask == true ? "搭配图"
        : Local?.Record.TaskKind == JobTaskKind.Live ? "实况"
        : IsOotdTask ? IsVideo ? "视频" : "搭配图"
        : IsImage ? "图片"
        : "视频";

    public string Summary =>
        $"{Created.ToLocalTime():yyyy-MM-dd HH:mm} · " +
        $"{(Local?.IsClientBoardTask == true ? "搭配图任务" : Local?.Record.TaskKind == JobTaskKind.Live ? "LIVE 视频任务" : IsOotdTask ? "OOTD 任务" : IsImage ? "图片任务" : "视频任务")}" +
        $"{(Local?.Record.ClientBoard?.ModelName is { Length: > 0 } board ? $" · 模特 {board}" : "")}";

    /// <summary>
    /// Finished, failed and cancelled cloud states, in either language, take precedence over the
    /// local display. Otherwise the local text is used, then the mapped cloud running or pending
    /// state, then the raw cloud status.
    /// </summary>
    public string Status => Cloud?.Status switch
    {
        "已完成" or "completed" or "succeeded" => "已完成",
        "失败" or "failed" => "失败",
        "已取消" or "cancelled" or "canceled" => "已取消",
        _ => Local?.StatusDisplay ?? Cloud?.Status switch { "running" => "生成中", "pending" => "云端排队", _ => Cloud?.Status ?? "" }
    };

    public string Cost
    {
        get
        {
            // The cloud amount is preferred. Cents become yuan, so 1234 shows as ¥12.34.
            var value = Cloud?.BilledCent ?? Local?.Record.BilledCent;
            return value is { } cent ? $"¥{cent / 100m:F2}" : "—";
        }
    }

    public JobStatusTone Tone => Status switch
    {
        "已完成" => JobStatusTone.Success,
        "失败" => JobStatusTone.Failure,
        "已取消" => JobStatusTone.Neutral,
        "已生成，待归档" => JobStatusTone.Warning,
        _ => JobStatusTone.Active
    };

    /// <summary>
    /// Empty once any output file exists on disk.
    /// </summary>
    public string ResultHint =>
        Outputs.Count == 0
            ? Status != "已完成" ? "已有结果将在这里显示"
            : IsOotdTask ? "任务已完成，未保存到本机" : IsImage ? "图片已生成，未保存到本机" : "视频已生成，未保存到本机"
            : "";

    public string StorageText
    {
        get
        {
            if (Outputs.Count == 0)
            {
                // A local row tied to a cloud owner key shows no storage text while unfinished.
                if (Status != "已完成") return Local is not null ? (string.IsNullOrEmpty(Local.Record.CloudOwnerKey) ? "本地历史记录" : "") : "云端任务";
                return Local?.IsActive == true ? "正在保存到本机" : "未保存到本机";
            }
            // Image jobs report the completed shot count rather than the number of files.
            return IsOotdTask ? $"已保存到本机 {Outputs.Count} 项" : IsImage ? $"已保存到本机 {Local?.ImageShotsDone ?? Outputs.Count} 张" + (Local?.HasLookCard == true ? " + look card" : "") : "已保存到本机";
        }
    }

    public ImageSource Thumbnail => _cover;

    public string PreviewHint { get; set; } = "预览";

    /// <summary>
    /// Assumes `Role` is never null.
    /// </summary>
    public static bool IsOutput(CloudJobAsset asset) =>
        asset.Role.Contains("生成结果") || asset.Role.Contains("output", StringComparison.OrdinalIgnoreCase) ||
        asset.Role.Contains("result", StringComparison.OrdinalIgnoreCase);

    /// <summary>The local job's result files first, then any saved output not already
    /// listed; only files that exist.</summary>
    public List<string> Outputs => _outputs ??= HistoryResultFiles.LocalOutputs(Local?.Record)
        .Concat(SavedPaths).Where(File.Exists).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>The number a completed row shows as proof its result exists: the
    /// completed shots of an image job, and the stored outputs otherwise.</summary>
    public int ShotOutputCount => Local is null ? Outputs.Count
        : IsOotdTask ? Outputs.Count
        : IsImage ? Local.ImageShotsDone
        : Outputs.Count;

    /// <summary>Finished outputs the console attached to this task.</summary>
    public int RemoteOutputCount => Cloud?.Assets.Count(a => IsOutput(a) && a.Status == "ready") ?? 0;

    /// <summary>
    /// The "legacy:" prefix is added only for a local job with no owner key and no cloud job, which
    /// keeps its key apart from cloud ids.
    /// </summary>
    public string Key => Local is null || !string.IsNullOrEmpty(Local.Record.CloudOwnerKey) || Cloud is not null ? Id : "legacy:" + Id;

    public void Capture() => _snapshot.Update(CaptureValues());

    /// <summary>A later cloud response may supersede the local row that existed when
    /// this visible item was created; retain the item's own selection and thumbnail
    /// while updating every result action backed by the newest data.</summary>
    public void RefreshFrom(HistoryEntry incoming)
    {
        // The incoming entry may hold a newer local row or cloud snapshot, so every source is
        // replaced.
        Local = incoming.Local;
        Cloud = incoming.Cloud;
        IsExternal = incoming.IsExternal;
        CoverPath = incoming.CoverPath;
        // `SavedPaths` is init-only, so it is refilled in place.
        SavedPaths.Clear();
        SavedPaths.AddRange(incoming.SavedPaths);
        // Reading `incoming.Outputs` fills that entry's cache; this row takes that list instead of
        // rebuilding its own.
        _outputs = incoming.Outputs;
        foreach (var name in _snapshot.Update(CaptureValues()))
            OnPropertyChanged(name);
    }

    /// <summary>
    /// Lists are serialized to JSON so that they compare by content. The "Actions" entry pairs the
    /// local row reference with every flag that decides which result actions apply, so a change to
    /// any of them reports a single "Actions" change.
    /// </summary>
    private Dictionary<string, object> CaptureValues() => new()
    {
        [nameof(Title)] = Title,
        [nameof(Summary)] = Summary,
        [nameof(SourceText)] = SourceText,
        [nameof(StorageText)] = StorageText,
        [nameof(Status)] = Status,
        [nameof(Tone)] = Tone,
        [nameof(ResultHint)] = ResultHint,
        [nameof(Cost)] = Cost,
        [nameof(ShowProgress)] = ShowProgress,
        [nameof(Progress)] = Progress,
        [nameof(Indeterminate)] = Indeterminate,
        [nameof(ProgressText)] = ProgressText,
        [nameof(Thumbnail)] = CoverPath,
        [nameof(IsImage)] = IsImage,
        [nameof(IsVideo)] = IsVideo,
        [nameof(KindText)] = KindText,
        [nameof(Outputs)] = JsonSerializer.Serialize(Outputs),
        ["Actions"] = (Local, JsonSerializer.Serialize(new
        {
            Status,
            IsExternal,
            HasCloud = Cloud is not null,
            Local?.Record.CloudOwnerKey,
            Local?.CanCancelLocally,
            Local?.ErrorMessage,
            Local?.CanResumeRemote,
            Local?.CanRecoverImageShots,
            Local?.ImageShotTarget,
            Local?.CanContinueShots,
            Local?.HasKnownImageTaskIds,
            HasImages = Local?.Record.AllImagePaths.Any(File.Exists),
            Outputs,
            Assets = Cloud?.Assets.Select(a => new { a.Id, a.Status }),
            Cloud?.Error
        }))
    };
    private readonly PropertySnapshot _snapshot = new();
    /// <summary>
    /// Null until `Outputs` is first read; afterwards, file changes on disk are not seen until
    /// `RefreshFrom` replaces it.
    /// </summary>
    private List<string> _outputs;
    public override string ToString() => Title;
}
