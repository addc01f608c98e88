using System.Collections.ObjectModel;
using System.Text.Json;
using AIVideoStudio.App.Pages;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.ViewModels;

// Who appears in a video when the outfit images show no face, and the video batch: a folder of
// outfits, each made into one video per reference video, priced and queued one after another.
public partial class ComposerViewModel
{
    /// <summary>Asks the page for an identity image the video's single-identity slot requires.</summary>
    public Func<VideoIdentityRequest, Task<VideoIdentityAnswer>>? VideoIdentityHeadRequested { get; set; }

    /// <summary>Asks the page for the person of a video whose outfit images show none; null when cancelled.</summary>
    public Func<VideoIdentityRequest, Task<VideoIdentityAnswer?>>? VideoIdentityRequested { get; set; }

    /// <summary>
    /// Settles who appears before a single video is submitted. When the outfit images' person is
    /// asked for but the first image shows no face, the page is asked for a model or to keep the
    /// reference video's person; false when the user gives neither.
    /// </summary>
    public async Task<bool> EnsureVideoIdentityForSubmitAsync()
    {
        if (!VideoIdentityIsSingle || IsProductVideo || IsLiveVideo || VideoPreservesReferenceIdentity) return true;
        if (VideoUsesSpecifiedModel)
        {
            if (AppearanceImage.IsValid) return true;
            SubmitError = "请先选择出镜模特。";
            return false;
        }
        var first = AllImagePaths.FirstOrDefault();
        if (first is null || ShowsFace(first)) return true;
        var answer = await AskIdentityAsync(new VideoIdentityRequest
        {
            Names = [Path.GetFileNameWithoutExtension(first)],
            SlotName = "出镜人物",
            SlotPurpose = "video-identity",
            CurrentPath = first,
        });
        if (answer is null) return false;
        if (answer.KeepFromReference) VideoIdentityIndex = 2;
        else
        {
            SetAppearanceImagePath(answer.ImagePath, answer.ModelName);
            VideoIdentityIndex = 1;
        }
        return true;
    }

    /// <summary>Makes a picked library image the video's person, after checking it is a usable image.</summary>
    public async Task<VideoIdentityAnswer> AssignVideoSingleIdentityHeadAsync(string path, string? modelName, string slotPurpose)
    {
        var screening = await Task.Run(() => ScreenImagePaths([path]));
        if (screening.Accepted.Count == 0 || !IsReadableImage(path))
        {
            SubmitError = "身份图无法使用：" + (screening.ProblemText.Length > 0 ? screening.ProblemText : Path.GetFileName(path));
            return new VideoIdentityAnswer(null, null, false);
        }
        SetAppearanceImagePath(path, modelName);
        VideoIdentityIndex = 1;
        Services.Logger.Write($"视频出镜人物（{slotPurpose}）：{modelName ?? Path.GetFileName(path)}");
        return new VideoIdentityAnswer(path, modelName, false);
    }

    /// <summary>
    /// Settles who appears in each video of a batch before it is priced: the picked model for all,
    /// or each unit's own person; units whose images show no face get the model the page supplies,
    /// or the reference videos' people. Null when the user gives neither.
    /// </summary>
    public async Task<VideoBatchIdentity?> ResolveVideoBatchIdentityAsync(IReadOnlyList<SingleVideoBatchItem> plan,
        CancellationToken cancellationToken = default)
    {
        var appearance = new Dictionary<int, string>();
        var keepVideoPerson = VideoPreservesReferenceIdentity;
        if (VideoUsesSpecifiedModel)
        {
            if (!AppearanceImage.IsValid)
            {
                SubmitError = "请先选择出镜模特。";
                return null;
            }
            foreach (var item in plan) appearance[item.UnitIndex] = AppearanceImage.Path!;
        }
        else if (!keepVideoPerson)
        {
            var faceless = await Task.Run(() => plan.GroupBy(item => item.UnitIndex)
                .Where(unit => unit.First().Unit.Paths.FirstOrDefault() is not { } first || !ShowsFace(first))
                .Select(unit => unit.First()).ToList(), cancellationToken);
            if (faceless.Count > 0)
            {
                var answer = await AskIdentityAsync(new VideoIdentityRequest
                {
                    Batch = true,
                    Names = faceless.Select(item => item.Unit.Name).ToList(),
                    SlotName = "出镜人物",
                    SlotPurpose = "video-batch-identity",
                });
                if (answer is null) return null;
                if (answer.KeepFromReference) keepVideoPerson = true;
                else foreach (var item in faceless) appearance[item.UnitIndex] = answer.ImagePath!;
            }
        }
        cancellationToken.ThrowIfCancellationRequested();
        return new VideoBatchIdentity(appearance, keepVideoPerson, () => $"{VideoIdentityIndex}|{AppearanceImage.Path}");
    }

    private async Task<VideoIdentityAnswer?> AskIdentityAsync(VideoIdentityRequest request)
    {
        if (VideoIdentityRequested is not { } ask)
        {
            SubmitError = "素材里没有识别到人脸，请先指定出镜模特。";
            return null;
        }
        var answer = await ask(request);
        if (answer is { Accepted: true }) return answer;
        SubmitNotice = "已取消：没有选择出镜人物。";
        return null;
    }

    /// <summary>Whether the image shows a face; without a face locator (not on Windows) it is taken to.</summary>
    private static bool ShowsFace(string path) => HeadCrop.Faces is not { } faces || faces.Locate(path).Count > 0;

    // ---- Video batch ----

    public ObservableCollection<PhotoBatchSelection> VideoBatchItems { get; } = [];
    /// <summary>The reference videos every picked unit is made after, unless the unit has its own.</summary>
    public ObservableCollection<string> VideoBatchVideos { get; } = [];
    /// <summary>The page's batch submission (person, quote, confirmation, one job per planned video).</summary>
    public Action? VideoBatchSubmitRequested { get; set; }
    private CancellationTokenSource? _videoBatchSubmission;

    public bool IsVideoBatch => VideoBatchItems.Count > 0;
    public bool VideoBatchInputsReady => VideoBatchItems.Any(item => item.IsSelected && !item.Submitted)
        && (!RequiresVideoReference || VideoBatchItems.Where(item => item.IsSelected && !item.Submitted)
            .All(item => item.ReferenceVideoPath is not null || VideoBatchVideos.Count > 0));

    public void SetVideoBatch(IEnumerable<PhotoBatchUnit> units)
    {
        VideoBatchItems.Clear();
        VideoBatchVideos.Clear();
        foreach (var unit in units)
            AddBatchItem(VideoBatchItems, new PhotoBatchSelection(unit) { VideoReferenceRequired = RequiresVideoReference });
        OnPhotoBatchChanged();
    }

    public void ClearVideoBatch()
    {
        if (VideoBatchItems.Count == 0) return;
        VideoBatchItems.Clear();
        VideoBatchVideos.Clear();
        OnPhotoBatchChanged();
    }

    public void SelectVideoBatch(bool selected)
    {
        foreach (var item in VideoBatchItems.Where(item => item.CanSelect)) item.IsSelected = selected;
    }

    public void MoveVideoBatchItem(PhotoBatchSelection item, int delta)
    {
        var index = VideoBatchItems.IndexOf(item);
        if (index >= 0 && index + delta >= 0 && index + delta < VideoBatchItems.Count) VideoBatchItems.Move(index, index + delta);
    }

    public void MoveVideoBatchVideo(string path, int delta)
    {
        var index = VideoBatchVideos.IndexOf(path);
        if (index >= 0 && index + delta >= 0 && index + delta < VideoBatchVideos.Count) VideoBatchVideos.Move(index, index + delta);
    }

    public void RemoveVideoBatchVideo(string path)
    {
        VideoBatchVideos.Remove(path);
        OnPhotoBatchChanged();
    }

    /// <summary>
    /// The reference video of one unit, or with a null <paramref name="item"/> the one every picked
    /// unit shares; a null <paramref name="path"/> clears it.
    /// </summary>
    public void SetVideoBatchReference(PhotoBatchSelection? item, string? path = null)
    {
        if (item is not null) item.ReferenceVideoPath = path;
        else if (path is null) VideoBatchVideos.Clear();
        else if (!VideoBatchVideos.Contains(path)) VideoBatchVideos.Add(path);
        OnPhotoBatchChanged();
    }

    /// <summary>Lets the batch be stopped while its videos are being prepared; null when it ends.</summary>
    public void SetVideoBatchSubmission(CancellationTokenSource? submission) => _videoBatchSubmission = submission;

    public void CancelVideoBatchSubmission() => _videoBatchSubmission?.Cancel();

    /// <summary>The picked units, each with its own reference video or with the shared ones, in list order.</summary>
    public IReadOnlyList<SingleVideoBatchItem> CaptureVideoBatchPlan()
    {
        var selected = VideoBatchItems.Where(item => item.IsSelected && !item.Submitted).ToList();
        return selected.SelectMany((item, index) =>
                SingleVideoBatchPlanner.Create([item.Unit], item.ReferenceVideoPath is { } own ? [own] : VideoBatchVideos.ToList())
                    .Select(planned => planned with { UnitIndex = index }))
            .ToList();
    }

    /// <summary>The job every video of the batch starts from: the current settings with no images of its own.</summary>
    public JobRecord CaptureVideoBatchTemplate(int imageCount)
    {
        var template = BuildJobRecord();
        template.ImagePath = null;
        template.ExtraImagePaths = [];
        template.VideoPath = null;
        template.ImageGenerationCount = Math.Max(1, imageCount);
        return template;
    }

    /// <summary>What a batch costs (analysis and video per item, at the cloud's quote) against the account's balance.</summary>
    public sealed record VideoBatchQuote(int TotalCent, int BalanceCent)
    {
        public bool BalanceSufficient => BalanceCent >= TotalCent;
        public int ShortfallCent => Math.Max(0, TotalCent - BalanceCent);
    }

    public async Task<VideoBatchQuote> QuoteVideoBatchAsync(IReadOnlyList<SingleVideoBatchItem> plan, CancellationToken cancellationToken)
    {
        var settings = Settings;
        var client = new CloudVideoWorkflowClient(Services.HttpClient, () => Services.Settings, Services.Logger.Write);
        var total = 0;
        foreach (var item in plan)
        {
            // Priced at the prepared copy's length, which the run is made and charged at; it reuses the copy.
            var seconds = item.VideoPath is { } video && File.Exists(video)
                ? (await Task.Run(() => ReferenceVideoPreparation.PrepareAsync(video, ReferenceStagingRoot, ReferenceVideoMaxSeconds,
                    VideoTimestampRepairMode.Auto, Services.Logger.Write), cancellationToken)).DurationSeconds
                : SelfDirectedSeconds;
            var quote = await client.SendAsync(HttpMethod.Post, "quote",
                new { outputSeconds = seconds, providerId = settings.ActiveProviderId, resolution = settings.DefaultVideoResolution }, cancellationToken);
            total += Cent(quote, "analysisCent") + Cent(quote, "videoCent");
        }
        var token = settings.CloudSubaccountToken is { Length: > 0 } sub ? sub : settings.CloudAccountToken ?? "";
        var (account, _) = await new CloudAccountClient(Services.HttpClient).MeAsync(client.BaseUrl, token, cancellationToken);
        return new VideoBatchQuote(total, account.BalanceCent);

        static int Cent(JsonElement quote, string name) =>
            quote.TryGetProperty(name, out var value) && value.TryGetInt32(out var cent) ? cent : 0;
    }

    /// <summary>
    /// Finishes one batch job: its reference video prepared as a single video's is, the unit marked
    /// and the job queued; <paramref name="ensureCurrent"/> stops it when the batch's person changed.
    /// </summary>
    public async Task PrepareVideoBatchRecordAsync(JobRecord record, PhotoBatchSelection selection, string? videoPath,
        CancellationToken cancellationToken, Action ensureCurrent)
    {
        if (videoPath is not null)
        {
            var prepared = await Task.Run(() => ReferenceVideoPreparation.PrepareAsync(videoPath, ReferenceStagingRoot,
                ReferenceVideoMaxSeconds, VideoTimestampRepairMode.Auto, Services.Logger.Write), cancellationToken);
            record.VideoPath = prepared.Path;
            record.ReferenceSeconds = prepared.DurationSeconds;
            record.SendReferenceVideo = true;
            // The template had no video, so it carried the self-directed length; this video is made at its reference's.
            record.VideoExecutionSeconds = null;
        }
        else record.VideoExecutionSeconds = SelfDirectedSeconds;
        cancellationToken.ThrowIfCancellationRequested();
        ensureCurrent();
        OnUi(selection.MarkSubmitted);
        _enqueue(record);
    }
}
