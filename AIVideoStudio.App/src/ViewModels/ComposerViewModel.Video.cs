using System.Collections.ObjectModel;
using System.Text.Json;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

// The short video: how it is presented and shot, the reference video and its prepared copy, the
// compilation list of reference videos, the scene or workflow applied, and the accessories taken off.
public partial class ComposerViewModel
{
    /// <summary>The longest reference video a generation follows; longer ones are cut to their start.</summary>
    private const double ReferenceVideoMaxSeconds = 15;
    private const int ReferenceVideoListLimit = 10;
    private static readonly int[] SelfDirectedDurations = [5, 10, 15];
    private static string ReferenceStagingRoot => Path.Combine(AppPaths.RootDirectory, "selected-reference-videos");

    /// <summary>0 one outfit, 1 a compilation of outfits, 2 several people together, 3 product video, 4 LIVE.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsVideoSingle), nameof(IsVideoCollection), nameof(IsVideoGroup), nameof(IsProductVideo),
        nameof(IsLiveVideo), nameof(IsCompilationMode), nameof(VideoIdentityIsSingle), nameof(RequiresVideoReference),
        nameof(ShowVideoAccessoryRemoval), nameof(TaskKind))]
    private int _videoPresentationIndex;

    /// <summary>0 reshoot the reference, 1 edit the reference, 2 self-directed, 3 original (the reference only inspires).</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsReferenceReshoot), nameof(IsReferenceEditVideo), nameof(IsSelfDirectedVideo),
        nameof(IsOriginalMode), nameof(RequiresVideoReference), nameof(ShowVideoAccessoryRemoval), nameof(VideoWorkflowSeconds))]
    private int _videoCaptureIndex;

    /// <summary>0 the outfit images' person, 1 a picked model, 2 the reference video's own person.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(VideoUsesSpecifiedModel), nameof(VideoPreservesReferenceIdentity), nameof(VideoIdentityPreviewPath),
        nameof(AppearanceInputEnabled))]
    private int _videoIdentityIndex;

    [ObservableProperty] private int _videoEditionIndex;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(SelfDirectedSeconds), nameof(VideoWorkflowSeconds))] private int _selfDirectedDurationIndex = 1;
    [ObservableProperty] private bool _preserveReferenceOutfit;
    [ObservableProperty] private VideoReplacementScope _replacementScope = VideoReplacementScope.Automatic;
    [ObservableProperty] private string _replacementScopeOther = "";

    public bool IsVideoSingle => VideoPresentationIndex is 0 or 1 && !IsVideoBatch;
    public bool IsVideoCollection => VideoPresentationIndex == 1;
    public bool IsVideoGroup => VideoPresentationIndex == 2;
    public bool IsProductVideo => VideoPresentationIndex == 3;
    public bool IsLiveVideo => VideoPresentationIndex == 4;
    public bool IsCompilationMode => IsVideoCollection;
    public bool IsReferenceEditVideo => VideoCaptureIndex == 1;
    public bool IsSelfDirectedVideo => VideoCaptureIndex == 2;
    public bool IsOriginalMode => VideoCaptureIndex == 3;

    public bool IsReferenceReshoot
    {
        get => VideoCaptureIndex == 0;
        set
        {
            if (value) VideoCaptureIndex = 0;
        }
    }

    /// <summary>A self-directed video may go without a reference; every other standard video follows one.</summary>
    public bool RequiresVideoReference => IsVideoTask && !IsSelfDirectedVideo && !IsProductVideo && !IsLiveVideo;
    public int SelfDirectedSeconds => SelfDirectedDurations[Math.Clamp(SelfDirectedDurationIndex, 0, SelfDirectedDurations.Length - 1)];

    /// <summary>How long the made video is: the reference's length up to the limit, or the self-directed length.</summary>
    public int VideoWorkflowSeconds => !IsSelfDirectedVideo && Video.Info is { DurationSeconds: > 0 } info
        ? (int)Math.Ceiling(Math.Min(info.DurationSeconds, ReferenceVideoMaxSeconds))
        : SelfDirectedSeconds;

    public bool VideoUsesSpecifiedModel => VideoIdentityIndex == 1;
    public bool VideoPreservesReferenceIdentity => VideoIdentityIndex == 2;
    /// <summary>The video has one person to settle (not a group, not a batch).</summary>
    public bool VideoIdentityIsSingle => IsVideoTask && !IsVideoGroup && !IsVideoBatch;
    public string? VideoIdentityPreviewPath => VideoUsesSpecifiedModel ? AppearanceImage.Path : AllImagePaths.FirstOrDefault();

    /// <summary>The aspect the generation is asked for: the photo choice, or the reference video's orientation.</summary>
    public string? SelectedAspectRatio => IsImageMode ? ImageAspectRatioValue
        : Video.Info is { Width: > 0, Height: > 0 } info ? info.Width < info.Height ? "9:16" : info.Width > info.Height ? "16:9" : "1:1"
        : null;

    partial void OnVideoPresentationIndexChanged(int value)
    {
        // People together follow a reference video; a self-directed group falls back to reshooting.
        if (value == 2 && IsSelfDirectedVideo) VideoCaptureIndex = 0;
        RefreshReadiness();
    }

    partial void OnVideoCaptureIndexChanged(int value)
    {
        if (value == 2 && IsVideoGroup) VideoCaptureIndex = 0;
        RefreshReadiness();
    }

    partial void OnVideoIdentityIndexChanged(int value) => RefreshReadiness();

    // ---- The images a video is made from ----

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(VideoSourcePreviewPath), nameof(VideoSources))] private int _selectedVideoSourceIndex;

    /// <summary>The outfit images the video shows, in order, the previewed one selected.</summary>
    public IReadOnlyList<VideoSourceTile> VideoSources => AllImagePaths
        .Select((path, index) => new VideoSourceTile(index, Path.GetFileName(path), path, path == VideoSourcePreviewPath)).ToList();
    public string? VideoSourcePreviewPath => AllImagePaths.ElementAtOrDefault(SelectedVideoSourceIndex) ?? AllImagePaths.FirstOrDefault();

    public void SelectVideoSource(int index) => SelectedVideoSourceIndex = index;

    public void MoveVideoSource(int index, int delta)
    {
        var paths = AllImagePaths.ToList();
        if (index < 0 || index >= paths.Count || index + delta < 0 || index + delta >= paths.Count) return;
        (paths[index], paths[index + delta]) = (paths[index + delta], paths[index]);
        ReplaceImagePaths(paths);
        SelectedVideoSourceIndex = index + delta;
    }

    public void RemoveVideoSource(string path)
    {
        var paths = AllImagePaths.Where(existing => !string.Equals(existing, path, StringComparison.OrdinalIgnoreCase)).ToList();
        ReplaceImagePaths(paths);
        SelectedVideoSourceIndex = Math.Clamp(SelectedVideoSourceIndex, 0, Math.Max(0, paths.Count - 1));
    }

    // ---- The reference video ----

    public MediaAssetViewModel Video { get; } = new();

    /// <summary>The copy of <see cref="Video"/> that is uploaded, once it has been prepared.</summary>
    [ObservableProperty] private ReferenceVideoPreparation.Prepared? _currentPreparedVideo;

    /// <summary>The reference video is being copied and checked; it is not shown until that is done.</summary>
    [ObservableProperty] private bool _videoTimestampRepairDecisionPending;

    /// <summary>Asks the user whether a too-long reference video may be cut to its start.</summary>
    public Func<ReferenceVideoTrimPrompt, Task<bool>>? ReferenceVideoTrimPromptRequested { get; set; }

    public string? VideoThumbnailPath => ReferenceVideos.FirstOrDefault(item => item.IsSelected)?.ThumbnailPath;

    public void SetVideoPath(string? path)
    {
        CurrentPreparedVideo = null;
        Assign(Video, path);
    }

    private void OnVideoAssetChanged()
    {
        OnPropertyChanged(nameof(Video));
        OnPropertyChanged(nameof(VideoWorkflowSeconds));
        OnPropertyChanged(nameof(SelectedAspectRatio));
        RefreshReadiness();
    }

    /// <summary>
    /// Prepares the selected reference video for upload: a video over the limit is cut to its start
    /// once the user agrees (declining drops the video), the form is made acceptable and the
    /// timestamps rewritten. False when it is not ready; <see cref="SubmitError"/> says why.
    /// </summary>
    public async Task<bool> CheckSelectedVideoTimestampAsync()
    {
        var path = Video.Path;
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return false;
        VideoTimestampRepairDecisionPending = true;
        try
        {
            var seconds = (await Task.Run(() => MediaProbe.Probe(path))).DurationSeconds;
            var trim = 0.0;
            if (seconds > ReferenceVideoMaxSeconds + 0.5)
            {
                if (ReferenceVideoTrimPromptRequested is not { } ask || !await ask(new ReferenceVideoTrimPrompt(seconds, ReferenceVideoMaxSeconds)))
                {
                    SetVideoPath(null);
                    return false;
                }
                trim = ReferenceVideoMaxSeconds;
            }
            var prepared = await Task.Run(() => ReferenceVideoPreparation.PrepareAsync(path, ReferenceStagingRoot, trim,
                VideoTimestampRepairMode.Auto, Services.Logger.Write));
            if (Video.Path != path) return false;
            CurrentPreparedVideo = prepared;
            Video.Info = await Task.Run(() => MediaProbe.Probe(prepared.Path));
            return true;
        }
        catch (Exception error) when (error is InvalidOperationException or IOException)
        {
            SubmitError = "参考视频准备失败：" + error.Message;
            return false;
        }
        finally
        {
            VideoTimestampRepairDecisionPending = false;
        }
    }

    /// <summary>Marks the selected reference video as unusable when it is longer than a generation follows.</summary>
    public void ValidateSelectedReferenceVideo()
    {
        if (Video.Path is not { } path || !File.Exists(path)) return;
        var info = MediaProbe.Probe(path);
        Video.Info = info;
        Video.Errors = info.DurationSeconds > ReferenceVideoMaxSeconds + 0.5
            ? $"参考视频 {info.DurationSeconds:0.#} 秒，超过 {ReferenceVideoMaxSeconds:0} 秒，请重新选择并截取前 {ReferenceVideoMaxSeconds:0} 秒。"
            : "";
    }

    /// <summary>Keeps a single-outfit video from a workflow that only a standard single video supports.</summary>
    public void EnsureSingleVideoConfigurationAllowed()
    {
        if (IsImageMode || !IsVideoSingle || IsVideoCollection || IsProductVideo || IsLiveVideo)
            throw new InvalidOperationException("原创和讲解只支持单套视频，请先切到「单套展示」并退出批量。");
    }

    // ---- The compilation list of reference videos ----

    public ObservableCollection<ReferenceVideoItem> ReferenceVideos { get; } = [];
    [ObservableProperty] private bool _isPreparingReferenceVideos;
    private CancellationTokenSource? _referenceListSubmission;

    /// <summary>Adds the videos the list does not hold yet, up to its limit; returns how many were added.</summary>
    public int AddReferenceVideos(IEnumerable<ReferenceVideoItem> items)
    {
        var added = 0;
        foreach (var item in items)
        {
            if (ReferenceVideos.Count >= ReferenceVideoListLimit) break;
            if (ReferenceVideos.Any(existing => string.Equals(existing.SourcePath, item.SourcePath, StringComparison.OrdinalIgnoreCase))) continue;
            ReferenceVideos.Add(item);
            added++;
        }
        RenumberReferenceVideos();
        if (added > 0 && !ReferenceVideos.Any(item => item.IsSelected)) SelectReferenceVideo(ReferenceVideos[0]);
        return added;
    }

    /// <summary>Makes <paramref name="item"/> the reference video the page shows and the next video follows.</summary>
    public void SelectReferenceVideo(ReferenceVideoItem item)
    {
        foreach (var video in ReferenceVideos) video.IsSelected = video == item;
        Assign(Video, item.Path);
        CurrentPreparedVideo = item.Prepared;
        OnPropertyChanged(nameof(VideoThumbnailPath));
    }

    public void RemoveReferenceVideo(ReferenceVideoItem item)
    {
        var wasSelected = item.IsSelected;
        ReferenceVideos.Remove(item);
        RenumberReferenceVideos();
        if (!wasSelected) return;
        if (ReferenceVideos.FirstOrDefault() is { } next) SelectReferenceVideo(next);
        else SetVideoPath(null);
    }

    public void ClearReferenceVideos()
    {
        ReferenceVideos.Clear();
        SetVideoPath(null);
    }

    /// <summary>Puts the selected video's new prepared copy in its place, or adds it when nothing is selected.</summary>
    public void ReplaceSelectedReferenceVideo(ReferenceVideoPreparation.Prepared prepared, string sourcePath, bool trimmed)
    {
        var item = new ReferenceVideoItem(sourcePath, prepared, trimmed);
        var index = ReferenceVideos.ToList().FindIndex(video => video.IsSelected);
        if (index < 0) ReferenceVideos.Add(item);
        else ReferenceVideos[index] = item;
        RenumberReferenceVideos();
        SelectReferenceVideo(item);
    }

    /// <summary>Makes sure the prepared single reference video is in the list, so switching to the list keeps it.</summary>
    public void EnsureReferenceVideo(ReferenceVideoPreparation.Prepared prepared)
    {
        var existing = ReferenceVideos.FirstOrDefault(item => string.Equals(item.Path, prepared.Path, StringComparison.OrdinalIgnoreCase));
        if (existing is null)
        {
            if (ReferenceVideos.Count >= ReferenceVideoListLimit) return;
            existing = new ReferenceVideoItem(Video.Path ?? prepared.Path, prepared, false);
            ReferenceVideos.Add(existing);
            RenumberReferenceVideos();
        }
        SelectReferenceVideo(existing);
    }

    /// <summary>Stops queueing the rest of the list; videos already queued go on.</summary>
    public void StopReferenceVideoListSubmission() => _referenceListSubmission?.Cancel();

    private void RenumberReferenceVideos()
    {
        for (var index = 0; index < ReferenceVideos.Count; index++) ReferenceVideos[index].Index = index + 1;
    }

    // ---- Scene and workflow ----

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSceneEdit), nameof(SceneEditPreview), nameof(HasOriginalBadge), nameof(OriginalBadgeText),
        nameof(VideoRerunWorkflowMode))]
    private VideoSceneEdit? _selectedSceneEdit;

    private JsonElement? _appliedWorkflow;
    private string? _appliedWorkflowMode;
    private string? _appliedSpeechAssetToken;

    public bool HasSceneEdit => SelectedSceneEdit is not null;
    public string SceneEditPreview => SelectedSceneEdit is { } edit ? VideoSceneEdit.Injection(edit) : "";
    public bool HasOriginalBadge => HasSceneEdit || _appliedWorkflow is not null;

    public string OriginalBadgeText => SelectedSceneEdit is { } edit ? "原创 · " + (edit.Title.Length > 0 ? edit.Title : "换场景")
        : _appliedWorkflow is not null ? "原创 · 讲解"
        : "";

    /// <summary>The workflow mode the workflow dialog opens in: the applied scene's, or the applied workflow's.</summary>
    public string? VideoRerunWorkflowMode => SelectedSceneEdit?.Mode is { Length: > 0 } mode ? mode : _appliedWorkflowMode;

    public void ApplySceneEdit(VideoSceneEdit edit) => SelectedSceneEdit = edit.Snapshot();

    public void ClearSceneEdit() => SelectedSceneEdit = null;

    /// <summary>
    /// Uses a confirmed talking workflow for the next video; <paramref name="mode"/> is "original"
    /// (a new video from the workflow) or "native" (the reference video re-voiced).
    /// </summary>
    public void ApplyVideoWorkflow(JsonElement workflow, string mode, int variant, string? speechAssetToken)
    {
        _appliedWorkflow = workflow.Clone();
        _appliedWorkflowMode = mode;
        _appliedSpeechAssetToken = speechAssetToken;
        OnPropertyChanged(nameof(HasOriginalBadge));
        OnPropertyChanged(nameof(OriginalBadgeText));
        OnPropertyChanged(nameof(VideoRerunWorkflowMode));
    }

    [ObservableProperty] private string? _selectedOwnVoiceId;
    [ObservableProperty] private string? _selectedOwnVoiceLabel;

    /// <summary>The user's own voice used for a workflow's narration; null ids go back to the default voice.</summary>
    public void SelectOwnVoice(string? voiceId, string? label)
    {
        SelectedOwnVoiceId = string.IsNullOrWhiteSpace(voiceId) ? null : voiceId;
        SelectedOwnVoiceLabel = SelectedOwnVoiceId is null ? null : label;
    }

    // ---- Accessories taken off the reference person ----

    private List<VideoAccessory> _removedAccessories = [.. Services.Settings.RemovedVideoAccessories];
    private List<string> _removedAccessoriesCustom = [.. Services.Settings.RemovedVideoAccessoriesCustom];

    /// <summary>Accessory removal applies where the video follows the reference person's look.</summary>
    public bool ShowVideoAccessoryRemoval => IsVideoTask && VideoCaptureIndex is 0 or 1 && !IsProductVideo && !IsLiveVideo;

    public IReadOnlyList<VideoAccessory> CaptureVideoAccessoryRemoval() => _removedAccessories.ToList();
    public IReadOnlyList<string> CaptureVideoAccessoryRemovalCustom() => _removedAccessoriesCustom.ToList();

    /// <summary>The dialog's choice: <paramref name="custom"/> is the user's own items, separated by commas or lines.</summary>
    public void ApplyVideoAccessoryRemoval(IEnumerable<VideoAccessory> accessories, string custom)
    {
        // Saved, so the next time the composer opens it starts from this choice; the composer takes it only once saved.
        var settings = Services.CloneCurrentSettings();
        settings.RemovedVideoAccessories = [.. accessories];
        settings.RemovedVideoAccessoriesCustom = [.. VideoAccessoryRemoval.ParseCustom(custom)];
        Services.SaveSettings(settings);
        RestoreVideoAccessoryRemoval(settings.RemovedVideoAccessories, settings.RemovedVideoAccessoriesCustom);
    }

    /// <summary>Sets the removal; nulls go back to what the settings keep.</summary>
    public void RestoreVideoAccessoryRemoval(IEnumerable<VideoAccessory>? accessories, IEnumerable<string>? custom)
    {
        _removedAccessories = [.. accessories ?? Settings.RemovedVideoAccessories];
        _removedAccessoriesCustom = [.. custom ?? Settings.RemovedVideoAccessoriesCustom];
    }

    // ---- The video job ----

    private void FillVideoJob(JobRecord job)
    {
        var prepared = CurrentPreparedVideo;
        job.VideoPath = prepared?.Path ?? (Video.HasFile ? Video.Path : null);
        job.ReferenceSeconds = prepared?.DurationSeconds ?? 0;
        job.SendReferenceVideo = job.VideoPath is not null;
        job.VideoExecutionSeconds = IsSelfDirectedVideo || job.VideoPath is null ? SelfDirectedSeconds : null;
        job.AspectRatioOverride = SelectedAspectRatio ?? "9:16";
        job.ServiceId = Settings.ActiveProviderId;
        job.Method = VideoPresentationIndex switch { 1 => "collection", 2 => "group", _ => "single" };
        job.Mode = _appliedWorkflowMode ?? VideoCaptureIndex switch { 1 => "edit", 2 => "self-directed", 3 => "original", _ => "reshoot" };
        job.GenerationMode = VideoCaptureIndex == 0 && job.VideoPath is not null ? GenerationMode.VideoReplication : GenerationMode.Standard;
        job.AppearanceImagePath = VideoUsesSpecifiedModel && AppearanceImage.IsValid ? AppearanceImage.Path : null;
        job.PreserveVideoIdentity = VideoPreservesReferenceIdentity;
        job.PreserveReferenceOutfit = PreserveReferenceOutfit;
        job.RemovedVideoAccessories = CaptureVideoAccessoryRemoval().ToList();
        job.RemovedVideoAccessoriesCustom = CaptureVideoAccessoryRemovalCustom().ToList();
        job.ReplacementScope = ReplacementScope;
        job.ReplacementScopeOther = ReplacementScopeOther;
        job.SceneEdit = SelectedSceneEdit?.Snapshot();
        if (_appliedWorkflow is { } workflow && (workflow.TryGetProperty("workflowId", out var id)
                || workflow.TryGetProperty(nameof(WorkflowTemplateSnapshot.TemplateId), out id))) job.TemplateId = id.ToString();
        job.SpeechAssetToken = _appliedSpeechAssetToken;
        // Each image of a group video is one of the people shown together.
        if (IsVideoGroup)
            job.Subjects = AllImagePaths.Select((path, index) => new JobSubject
            {
                Kind = JobSubjectKinds.Person,
                Label = $"人物 {index + 1}",
                ImagePaths = [path],
            }).ToList();
    }
}
