using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Core.Models;

/// <summary>
/// One generation job as it is queued, run and kept in the history: what to make, from which
/// inputs, where the cloud task stands and where the results went. Saved in jobs.json
/// by <see cref="JobStore"/>.
/// </summary>
public sealed partial class JobRecord
{
    public string Id { get; set; } = "";
    /// <summary>The id of the batch plan entry this job was made for (reference batches).</summary>
    public string JobId { get; set; } = "";
    public string Title { get; set; } = "";
    public JobTaskKind TaskKind { get; set; }
    /// <summary>One of <see cref="JobKind"/>, for jobs made outside the composer.</summary>
    public string? Kind { get; set; }
    public JobStatus Status { get; set; }
    public string? StatusDetail { get; set; }
    public string? ErrorMessage { get; set; }
    public string? PreparationProgress { get; set; }
    /// <summary>What the job was for, and why it was cancelled when it was.</summary>
    public string? Usage { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.Now;
    public DateTimeOffset? CompletedAt { get; set; }
    public string WorkDirectory { get; set; } = "";
    /// <summary>The cloud account the job ran under (see CloudOwnerKey); empty for older jobs.</summary>
    public string? CloudOwnerKey { get; set; }

    // Inputs.
    public string? ImagePath { get; set; }
    public List<string> ExtraImagePaths { get; set; } = [];
    public string? AppearanceImagePath { get; set; }
    public List<string> ProductImagePaths { get; set; } = [];
    public string? VideoPath { get; set; }
    public string? SourceImagePath { get; set; }
    public string? InputLabel { get; set; }
    public List<InputRecord> Inputs { get; set; } = [];
    public List<JobSubject> Subjects { get; set; } = [];
    public List<string> PhotoBackgroundPaths { get; set; } = [];
    public string? StyleToneTargetPath { get; set; }
    public string? ReferenceBatchAnchorPath { get; set; }
    public double ReferenceSeconds { get; set; }
    /// <summary>The prepared reference video the job was made from: its hash and frame size.</summary>
    public string? PreparedReferenceVideoSha256 { get; set; }
    public int ReferenceWidth { get; set; }
    public int ReferenceHeight { get; set; }
    public double? VideoExecutionSeconds { get; set; }
    public List<VideoAccessory> RemovedVideoAccessories { get; set; } = [];
    public List<string> RemovedVideoAccessoriesCustom { get; set; } = [];
    public string? VideoIdentityDescriptionJson { get; set; }
    public string? LongVideoAnalysisDirectory { get; set; }
    /// <summary>The scene change the video is made with, if the user applied one.</summary>
    public VideoSceneEdit? SceneEdit { get; set; }
    /// <summary>A LIVE video's reference and product photos, and its clips.</summary>
    public LiveVideoSpec? LiveVideo { get; set; }

    /// <summary>Every input image the job was made from, in order.</summary>
    public IEnumerable<string> AllImagePaths =>
        new[] { ImagePath, AppearanceImagePath }.Concat(ExtraImagePaths).Concat(ProductImagePaths)
            .Concat(Subjects.SelectMany(subject => subject.ImagePaths))
            .Where(path => !string.IsNullOrWhiteSpace(path)).Select(path => path!)
            .Distinct(StringComparer.OrdinalIgnoreCase);

    // How to generate.
    public string? AuthoredPrompt { get; set; }
    public int ImageGenerationCount { get; set; } = 1;
    public string? AspectRatioOverride { get; set; }
    public string? ImageResolution { get; set; }
    public int ImageGenerationContractVersion { get; set; }
    public int ReferenceBatchContractVersion { get; set; }
    public string? PhotoLineSet { get; set; }
    public string PhotoTextCompanions { get; set; } = "";
    public int PhotoShotScript { get; set; }
    public bool ImageReplicatePose { get; set; }
    public PhotoCaptureMode PhotoCaptureMode { get; set; }
    public PhotoStyleReference? PhotoStyleReference { get; set; }
    public PhotoFinishSettings? PhotoFinish { get; set; }
    public ModelPhotoIdentitySource ImageIdentitySource { get; set; }
    public string? ImageAccessorySource { get; set; }
    /// <summary>The framing of each shot, in order.</summary>
    public List<PhotoFraming> ImageFramingPlan { get; set; } = [];
    public GenerationMode GenerationMode { get; set; }
    public string? ImageIdentitySourceKind { get; set; }
    public bool ImageIdentityPerReference { get; set; }
    public int? ImageOutfitIdentityIndex { get; set; }
    public int? ImageOutfitProductIndex { get; set; }
    public string RandomIdentityEnglish { get; set; } = "";
    public string RandomIdentitySummary { get; set; } = "";
    public string RandomIdentityGender { get; set; } = "";
    public string RandomIdentitySeed { get; set; } = "";
    public CatalogGenerationSource? CatalogSource { get; set; }
    public string CatalogProductFacts { get; set; } = "";
    public string CatalogFitEvidence { get; set; } = "";
    public string CatalogFitLock { get; set; } = "";
    public string? ShotContextJson { get; set; }
    public string? TemplateId { get; set; }
    /// <summary>The applied workflow's speech: the cloud's asset token, or the talking replica's synthesized audio.</summary>
    public string? SpeechAssetToken { get; set; }
    public string? ServiceId { get; set; }
    public string? Model { get; set; }
    public string? ModelDisplayName { get; set; }
    public string? Method { get; set; }
    public string? Mode { get; set; }
    public bool SendFirstFrame { get; set; }
    public bool SendKeyframes { get; set; }
    public bool SendSubjectPhotos { get; set; }
    public bool SendReferenceVideo { get; set; }
    public bool OutfitIsCompleteLook { get; set; }
    public bool PreserveReferenceOutfit { get; set; }
    public bool PreserveVideoIdentity { get; set; }
    public bool OverlayReferenceAudio { get; set; }
    /// <summary>One of <see cref="VideoPresentationMode"/>; null for a video shown on its own.</summary>
    public string? VideoPresentation { get; set; }
    public VideoReplacementScope ReplacementScope { get; set; }
    /// <summary>What the user wrote under the scope's "other" (e.g. 兔耳发箍).</summary>
    public string ReplacementScopeOther { get; set; } = "";
    /// <summary>A video made from its images alone, without a reference video.</summary>
    public bool IsSelfDirectedVideo { get; set; }

    /// <summary>The Qianchuan product the job was made for, so its outputs are counted under it.</summary>
    public QianchuanMaterialSource? QianchuanSource { get; set; }

    // Buyer-show batches.
    public string? BuyerShowTemplateId { get; set; }
    public string? BuyerShowSceneMode { get; set; }
    public bool BuyerShowAutoStyle { get; set; }
    public bool BuyerShowReferenceIdentity { get; set; }
    public string? BuyerShowActionMode { get; set; }
    public string? BuyerShowCompanionNames { get; set; }
    public string? BuyerShowGradeProfile { get; set; }
    public string? BuyerShowStylingPlan { get; set; }

    // Client shoots.
    /// <summary>The prepared shots of a client shoot and what they were prepared from.</summary>
    public ClientShootJobSpec? ClientShoot { get; set; }
    /// <summary>The look board of a client board job, and how far its archiving got.</summary>
    public ClientBoardJobSpec? ClientBoard { get; set; }

    // Batches.
    public string? BatchId { get; set; }
    public int BatchIndex { get; set; }
    public List<JobItem> Items { get; set; } = [];
    public int LiveOutputItems { get; set; }

    // The cloud side.
    /// <summary>The cloud task of a single-output job (a video).</summary>
    public string? RemoteTaskId { get; set; }
    public string? RunningHubTaskId { get; set; }
    /// <summary>Whether the runner picks the job up again by itself after a restart.</summary>
    public bool AllowsAutomaticResume { get; set; } = true;
    public string? ImageSubmissionTaskId { get; set; }
    /// <summary>A submission was sent but its answer never arrived, so a task may exist upstream.</summary>
    public bool ImageSubmissionUnconfirmed { get; set; }
    /// <summary>The same for the job's video task.</summary>
    public bool VideoSubmissionUnconfirmed { get; set; }
    /// <summary>The cloud task of each image shot, by shot index.</summary>
    public Dictionary<int, string> ImageShotTaskIds { get; set; } = [];
    public List<JobAttempt> Attempts { get; set; } = [];
    public long? BilledCent { get; set; }

    // Results.
    public string? ImageOutputDirectory { get; set; }
    public string? VideoOutputDirectory { get; set; }
    public string? OutputFolder { get; set; }
    public List<string> ImageOutputPaths { get; set; } = [];
    public string? OutputVideoPath { get; set; }
    public double? OutputDurationSeconds { get; set; }
    public List<string> OotdVideoPaths { get; set; } = [];
    public string? LookCardPath { get; set; }
}

/// <summary>One submission of a job to the cloud: the task it made and the input it was made from.</summary>
public sealed record JobAttempt(string TaskId, string? Input, DateTimeOffset SubmittedAt);
