/*
 * Holds the state behind the long-video workspace: the material pool (images, subjects, identity
 * image, reference video), the segment plan from analysis, per-segment generation progress,
 * narration and background music, and the final output, all exposed as bindable properties that
 * raise change notifications by hand. An analysis result enters through ApplyPlan, which builds
 * segment items, maps plan subjects onto the user's subjects, then calls RestoreGenerationState to
 * overlay what was saved under the analysis directory. Segment edits are allowed only while no
 * segment is submitted or generated; each edit marks the plan edited and writes state back through
 * SaveGenerationState. Generation is driven from outside through BeginGeneration, the per-segment
 * Mark/Set calls and CompleteGeneration or FailGeneration. Analysis image numbers follow one fixed
 * order: the identity image if included, then existing subject image files, then the pool.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.ComponentModel;
using LongVideoIntentSegment = AIVideoStudio.Core.Services.LongVideoIntentSegment;
using LongVideoIntentPlan = AIVideoStudio.Core.Services.LongVideoIntentPlan;
using LongVideoIntentSubject = AIVideoStudio.Core.Services.LongVideoIntentSubject;

namespace AIVideoStudio.App.Controls;

public sealed partial class LongVideoWorkspaceViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Pool images in upload order; a tile's position maps to its analysis image number through
    /// AnalysisPoolImageNumber, so reordering this collection changes which number each tile
    /// answers to.
    /// </summary>
    public ObservableCollection<LongVideoImageTile> Images { get; } = new();
    /// <summary>
    /// The current plan. Segment lookups from generation callbacks go by each item's Index rather
    /// than by position, and every structural edit renumbers Index to 1-based order.
    /// </summary>
    public ObservableCollection<LongVideoSegmentItem> Segments { get; } = new();
    public ObservableCollection<LongVideoSubjectItem> Subjects { get; } = new();

    /// <summary>
    /// Set by every manual segment edit and cleared by ApplyPlan and ResetForNewProject; it is
    /// persisted, and on restore it decides whether saved segments replace the freshly analysed
    /// ones.
    /// </summary>
    private bool _segmentsEdited;
    /// <summary>
    /// Captured from the plan when it is applied; zero or less means the plan named no identity
    /// image.
    /// </summary>
    private int _analysisIdentityNumber;
    private bool _analysisIdentityIncluded;
    /// <summary>
    /// The identity file the analysis actually used; IdentityWarningText compares it with the
    /// current identity to detect drift after analysis.
    /// </summary>
    private string? _analysisIdentityPath;

    private LongVideoImageTile? _selectedImage;
    public LongVideoImageTile? SelectedImage
    {
        get => _selectedImage;
        set
        {
            // Reference equality keeps reselecting the same tile from raising notifications;
            // moving the IsSelected flag from old to new keeps at most one tile flagged through
            // this setter.
            if (ReferenceEquals(_selectedImage, value))
            {
                return;
            }

            if (_selectedImage is not null)
            {
                _selectedImage.IsSelected = false;
            }
            _selectedImage = value;
            if (_selectedImage is not null)
            {
                _selectedImage.IsSelected = true;
            }
            // Path, selection and role are derived from the tile, so each is raised alongside the
            // property itself.
            OnPropertyChanged();
            OnPropertyChanged(nameof(SelectedImagePath));
            OnPropertyChanged(nameof(HasSelection));
            OnPropertyChanged(nameof(SelectedImageRole));
        }
    }

    public string? SelectedImagePath => _selectedImage?.Path;
    public bool HasSelection => _selectedImage is not null;
    public string SelectedImageRole => _selectedImage?.Role ?? "";
    public bool HasImages => Images.Count > 0;
    public string ImageCountLabel => $"{Images.Count} 张";
    public string SegmentCountLabel => $"分段 {Segments.Count}";
    public bool HasPlan => Segments.Count > 0;
    /// <summary>
    /// Sums planned generation seconds and formats them with one optional decimal; three segments
    /// of 5, 4.5 and 6 seconds read as 15.5.
    /// </summary>
    public string PlanSummary => HasPlan
        ? $"{Segments.Count} 段 · {Segments.Sum(s => s.GenerateSeconds):0.#} 秒"
        : "还没有分段计划";

    /// <summary>
    /// Counts distinct real looks case-insensitively, skipping the structural names rejected by
    /// IsLookId; looks A, a, intro and B count as 2.
    /// </summary>
    public int TotalLookCount => Segments.Where(s => IsLookId(s.Look)).Select(s => s.Look)
        .Distinct(StringComparer.OrdinalIgnoreCase).Count();

    /// <summary>
    /// A look counts as supplied if any one of its segments has a supplied image, even when other
    /// segments of the same look have none.
    /// </summary>
    public int SuppliedLookCount => Segments.Where(s => IsLookId(s.Look) && s.HasSuppliedLook).Select(s => s.Look)
        .Distinct(StringComparer.OrdinalIgnoreCase).Count();

    public bool HasMissingLook => HasPlan && SuppliedLookCount < TotalLookCount;

    /// <summary>
    /// The number in the warning is total looks minus supplied looks, so it names how many looks
    /// still lack images.
    /// </summary>
    public string LookWarningText => HasMissingLook
        ? $"本次有 {TotalLookCount - SuppliedLookCount} 个 look 没有绑定供给图，生成时会保留参考原穿搭。给这些 look 补充完整 look 图或对应商品图后重新分析才能换装。"
        : "";

    public string PromptStatusLabel => HasPlan
        ? $"提示词 0/{Segments.Count}：分析阶段只出分段计划，逐段提示词编译器还没接。"
        : "";

    /// <summary>
    /// Plan subjects as returned by the last analysis, kept separate from the user-edited Subjects
    /// collection.
    /// </summary>
    public IReadOnlyList<LongVideoIntentSubject> AnalysisSubjects => _analysisSubjects;
    private IReadOnlyList<LongVideoIntentSubject> _analysisSubjects = Array.Empty<LongVideoIntentSubject>();

    public bool AnalysisIdentityIncluded => _analysisIdentityIncluded;

    public string? AnalysisIdentityPath => _analysisIdentityPath;

    /// <summary>
    /// Builds the identity line from the plan's identity number. The source text names the cast
    /// image when the identity was sent as image 1, a reference-image number when a pool exists, or
    /// the raw tag otherwise; the analysis number is shown unchanged, not converted to a pool
    /// position.
    /// </summary>
    public string AnalysisIdentityLabel
    {
        get
        {
            if (!HasPlan)
            {
                return "";
            }

            // Zero or a negative number means the plan did not name an identity image.
            if (_analysisIdentityNumber <= 0)
            {
                return "分析身份：未指定（可能保留参考人物）";
            }

            var source = _analysisIdentityIncluded ? "出镜人物" : HasImages ? $"参考图 {_analysisIdentityNumber}" : $"@Image{_analysisIdentityNumber}";
            // Only the file name is shown; a blank analysis path drops the trailing file-name part
            // entirely.
            var fileName = string.IsNullOrWhiteSpace(_analysisIdentityPath) ? "" : System.IO.Path.GetFileName(_analysisIdentityPath);
            return $"分析身份：@Image{_analysisIdentityNumber}（{source}）" + (fileName.Length > 0 ? " · " + fileName : "");
        }
    }

    /// <summary>
    /// Checks in a fixed order: no identity on either side, identity used by analysis but none now,
    /// identity now but none at analysis, and finally a path mismatch. An empty result means the
    /// current identity matches what analysis used; order matters because later checks assume both
    /// paths are non-blank.
    /// </summary>
    public string IdentityWarningText
    {
        get
        {
            if (!HasPlan)
            {
                return "";
            }

            var currentIdentity = IdentityImagePath;
            if (string.IsNullOrWhiteSpace(_analysisIdentityPath) && string.IsNullOrWhiteSpace(currentIdentity))
            {
                return "本次分析没有身份图，生成时可能保留参考人物。建议指定出镜人物后重新分析。";
            }

            if (string.IsNullOrWhiteSpace(currentIdentity))
            {
                // Reuses the identity label with its prefix stripped so the warning names the
                // exact image that was used.
                return $"本次分析使用 {AnalysisIdentityLabel.Replace("分析身份：", "")} 作为身份；当前未指定出镜人物。若要换成指定人物，请重新分析。";
            }

            if (string.IsNullOrWhiteSpace(_analysisIdentityPath))
            {
                return "本次分析没有身份图，当前出镜人物不会被带入；请重新分析，确保全片统一。";
            }

            if (!SamePath(currentIdentity, _analysisIdentityPath))
            {
                return "当前出镜人物与本次分析使用的身份不一致；开始生成前请重新分析，确保全片统一。";
            }

            return "";
        }
    }

    /// <summary>
    /// Rebuilds the whole warning text on each read; cheap, but it calls SamePath and so can touch
    /// path resolution.
    /// </summary>
    public bool HasIdentityWarning => IdentityWarningText.Length > 0;

    /// <summary>
    /// Compares two paths case-insensitively after resolving them to full paths, so a relative and
    /// an absolute form of the same file match. A blank side is never equal to anything.
    /// </summary>
    private static bool SamePath(string left, string right)
    {
        if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right))
        {
            return false;
        }

        try
        {
            return string.Equals(System.IO.Path.GetFullPath(left), System.IO.Path.GetFullPath(right), StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            // GetFullPath throws on malformed paths; falling back to a plain case-insensitive
            // comparison keeps the warning logic from failing.
            return string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Raised whenever the current identity or the stored analysis identity changes, since the
    /// label and both warning properties depend on both.
    /// </summary>
    private void RaiseAnalysisIdentity()
    {
        OnPropertyChanged(nameof(AnalysisIdentityLabel));
        OnPropertyChanged(nameof(IdentityWarningText));
        OnPropertyChanged(nameof(HasIdentityWarning));
    }

    /// <summary>
    /// A look name counts as a real look only if it is non-blank after trimming and is not one of
    /// the structural names; the comparison ignores case, so " Intro " is excluded.
    /// </summary>
    private static bool IsLookId(string look)
    {
        var value = look.Trim();
        return value.Length > 0
            && !value.Equals("intro", StringComparison.OrdinalIgnoreCase)
            && !value.Equals("prologue", StringComparison.OrdinalIgnoreCase)
            && !value.Equals("outro", StringComparison.OrdinalIgnoreCase)
            && !value.Equals("bridge", StringComparison.OrdinalIgnoreCase);
    }

    private bool _isAnalyzing;
    /// <summary>
    /// Private setter: changes come only from BeginAnalysis, FailAnalysis, ApplyPlan and the reset
    /// methods. AnalysisBadgeText is raised too because its getter overrides the stored badge while
    /// this flag is on.
    /// </summary>
    public bool IsAnalyzing
    {
        get => _isAnalyzing;
        private set
        {
            if (_isAnalyzing == value)
            {
                return;
            }

            _isAnalyzing = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(CanAnalyze));
            OnPropertyChanged(nameof(AnalyzeButtonText));
            OnPropertyChanged(nameof(AnalysisBadgeText));
            OnPropertyChanged(nameof(IsBusy));
        }
    }

    /// <summary>
    /// Analysis needs a reference video plus at least one source of people or outfits (pool images,
    /// an identity or subjects), and no analysis, generation or submission may be running.
    /// </summary>
    public bool CanAnalyze => HasReferenceVideo && (Images.Count > 0 || HasIdentity || HasSubjects) && !IsAnalyzing && !IsGenerating && !IsSubmittingSegments;

    public string AnalyzeButtonText => IsAnalyzing ? "分析中…" : "开始分析";

    private bool _isSubmittingSegments;
    /// <summary>
    /// True while segment jobs are being handed off; it blocks both analysis and further generation
    /// until cleared.
    /// </summary>
    public bool IsSubmittingSegments
    {
        get => _isSubmittingSegments;
        private set
        {
            if (_isSubmittingSegments == value)
            {
                return;
            }

            _isSubmittingSegments = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(CanAnalyze));
            OnPropertyChanged(nameof(CanGenerate));
            OnPropertyChanged(nameof(GenerateButtonText));
            OnPropertyChanged(nameof(IsBusy));
        }
    }
    /// <summary>
    /// Generating alone does not count as busy, so long-running generation leaves the rest of the
    /// workspace usable.
    /// </summary>
    public bool IsBusy => IsAnalyzing || IsSubmittingSegments;
    /// <summary>
    /// These two calls only flip a flag: there is no nesting count, so one EndSegmentSubmission
    /// clears the flag no matter how many Begin calls came before.
    /// </summary>
    public void BeginSegmentSubmission() => IsSubmittingSegments = true;
    public void EndSegmentSubmission() => IsSubmittingSegments = false;

    private bool _isGenerating;
    /// <summary>
    /// Generating does not block CanGenerate, so more selected segments can be submitted while
    /// earlier ones are still running.
    /// </summary>
    public bool IsGenerating
    {
        get => _isGenerating;
        private set
        {
            if (_isGenerating == value)
            {
                return;
            }

            _isGenerating = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(CanAnalyze));
            OnPropertyChanged(nameof(CanGenerate));
            OnPropertyChanged(nameof(GenerateButtonText));
        }
    }

    /// <summary>
    /// Price fields stay unset until SetVideoPrice is called; until then the cost estimate is 0 and
    /// no price appears on the button.
    /// </summary>
    private bool _hasVideoPrice;
    private bool _videoPricePerCall;
    private int _videoPricePerSecondCent;
    private int _videoPricePerCallCent;

    /// <summary>
    /// Enabled only with a plan, no analysis or submission in progress, and at least one segment
    /// that is selected and not yet submitted.
    /// </summary>
    public bool CanGenerate => HasPlan && !IsAnalyzing && !IsSubmittingSegments && Segments.Any(segment => segment.IsSelected && !segment.IsSubmitted);

    /// <summary>
    /// The checks run in priority order: submitting, then analysing, then idle (start text with
    /// cost), then generating, which offers to submit the newly selected segments or shows progress
    /// when none are pending. A cost of 1250 cents reads as ¥12.50; a cost of 0 omits the price.
    /// </summary>
    public string GenerateButtonText
    {
        get
        {
            var cost = EstimatedGenerationCent;
            var costLabel = cost > 0 ? $" · ¥{cost / 100d:0.00}" : "";
            if (IsSubmittingSegments)
            {
                return "提交中…";
            }

            if (IsAnalyzing)
            {
                return "分析中…";
            }
            if (!IsGenerating)
            {
                return "开始生成" + costLabel;
            }
            return CanGenerate ? "提交选中分段" + costLabel : "生成中…";
        }
    }

    private string _generationStatus = "";
    public string GenerationStatus
    {
        get => _generationStatus;
        private set
        {
            if (_generationStatus == value)
            {
                return;
            }
            _generationStatus = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Stores either a per-call or a per-second rate and raises the estimate and button text so the
    /// new price shows at once.
    /// </summary>
    public void SetVideoPrice(AIVideoStudio.Core.Services.UnitPrice price)
    {
        _hasVideoPrice = true;
        _videoPricePerCall = price.IsPerCall;
        _videoPricePerSecondCent = price.PricePerSecondCent;
        _videoPricePerCallCent = price.PricePerCallCent;
        OnPropertyChanged(nameof(EstimatedGenerationCent));
        OnPropertyChanged(nameof(GenerateButtonText));
    }

    /// <summary>
    /// Prices only segments that are selected and not yet submitted, matching what the next
    /// submission would send.
    /// </summary>
    public int EstimatedGenerationCent
    {
        get
        {
            if (!_hasVideoPrice)
            {
                return 0;
            }

            var selected = Segments.Where(segment => segment.IsSelected && !segment.IsSubmitted).ToList();
            if (selected.Count == 0)
            {
                return 0;
            }

            // Per call, the count is the number of pending segments. Per second, the seconds of
            // all pending segments are summed, with negatives treated as 0, then rounded up once:
            // 4.2 + 5.5 = 9.7 gives 10 seconds, so at 30 cents per second the estimate is 300
            // cents.
            var count = _videoPricePerCall ? selected.Count : (int)Math.Ceiling(selected.Sum(segment => Math.Max(0, segment.GenerateSeconds)));
            return _videoPricePerCall ? _videoPricePerCallCent * count : _videoPricePerSecondCent * count;
        }
    }

    /// <summary>
    /// Sets both the submitting and generating flags and labels each pending segment as waiting.
    /// The submitting flag stays set until EndSegmentSubmission, CompleteGeneration or
    /// FailGeneration clears it.
    /// </summary>
    public void BeginGeneration()
    {
        IsSubmittingSegments = true;
        IsGenerating = true;
        GenerationStatus = "准备分段任务…";
        foreach (var segment in Segments.Where(segment => segment.IsSelected && !segment.IsSubmitted))
        {
            segment.Status = "待提交";
        }
        // The flag setters raise these only when a value changes; the explicit raise refreshes the
        // button when generation was already running.
        OnPropertyChanged(nameof(CanGenerate));
        OnPropertyChanged(nameof(GenerateButtonText));
    }

    /// <summary>
    /// Blank text is ignored, so a status line is never wiped by an empty progress message.
    /// </summary>
    public void SetGenerationStatus(string text)
    {
        if (!string.IsNullOrWhiteSpace(text))
        {
            GenerationStatus = text;
        }
    }

    /// <summary>
    /// Clears both flags so analysis and editing become possible again; blank text falls back to a
    /// generic failure label.
    /// </summary>
    public void FailGeneration(string text)
    {
        IsSubmittingSegments = false;
        IsGenerating = false;
        GenerationStatus = string.IsNullOrWhiteSpace(text) ? "生成失败" : text;
        OnPropertyChanged(nameof(CanGenerate));
        OnPropertyChanged(nameof(GenerateButtonText));
    }

    /// <summary>
    /// Unlike FailGeneration, the text is stored as given, even if blank.
    /// </summary>
    public void CompleteGeneration(string text)
    {
        IsSubmittingSegments = false;
        IsGenerating = false;
        GenerationStatus = text;
        OnPropertyChanged(nameof(CanGenerate));
        OnPropertyChanged(nameof(GenerateButtonText));
    }

    /// <summary>
    /// Looks up by Index rather than position; an unknown index is silently ignored.
    /// </summary>
    public void SetSegmentStatus(int index, string status)
    {
        var item = Segments.FirstOrDefault(item => item.Index == index);
        if (item is not null)
        {
            item.Status = status;
        }
    }

    /// <summary>
    /// Only a segment that was marked submitted is deselected and returned to unsubmitted, so it
    /// counts as pending again once the user reselects it. A segment that was never submitted only
    /// gets the new status. Nothing is saved here.
    /// </summary>
    public void MarkSegmentFailed(int index, string status)
    {
        var item = Segments.FirstOrDefault(item => item.Index == index);
        if (item is null)
        {
            return;
        }

        item.Status = status;
        if (item.IsSubmitted)
        {
            item.IsSelected = false;
            item.IsSubmitted = false;
        }
    }

    /// <summary>
    /// Deselects and marks the segment submitted; a blank job id keeps any id already stored. State
    /// is saved at once so a reopened analysis can reconnect the segment to its job.
    /// </summary>
    public void MarkSegmentSubmitted(int index, string? jobId = null)
    {
        var item = Segments.FirstOrDefault(item => item.Index == index);
        if (item is null)
        {
            return;
        }

        item.IsSelected = false;
        item.IsSubmitted = true;
        if (!string.IsNullOrWhiteSpace(jobId))
        {
            item.JobId = jobId;
        }
        item.Status = "已提交";
        RaiseGenerationState();
        SaveGenerationState();
    }

    /// <summary>
    /// Records a finished or updated output for the segment found by Index; unknown indexes are
    /// ignored and a blank job id keeps the stored one.
    /// </summary>
    public void SetGeneratedOutput(int index, string jobId, string outputPath, string status)
    {
        var item = Segments.FirstOrDefault(item => item.Index == index);
        if (item is null)
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(jobId))
        {
            item.JobId = jobId;
        }

        // Paths are compared case-insensitively. When a different non-blank output arrives, the
        // trim points are reset to 0 because they were set against the previous file.
        var outputChanged = !string.Equals(item.GeneratedOutputPath, outputPath, StringComparison.OrdinalIgnoreCase);
        item.GeneratedOutputPath = outputPath;
        if (outputChanged && !string.IsNullOrWhiteSpace(outputPath))
        {
            item.EditStartSeconds = 0;
            item.EditEndSeconds = 0;
        }
        item.Status = status;
        // A blank output path updates only the status and leaves the submitted and selected flags
        // unchanged.
        if (!string.IsNullOrWhiteSpace(outputPath))
        {
            item.IsSubmitted = true;
            item.IsSelected = false;
        }
        RaiseGenerationState();
        SaveGenerationState();
    }

    /// <summary>
    /// Overlays saved generation state onto a freshly applied plan, in order: narration,
    /// background, subjects, possibly rebuilt segments, then per-segment job data or, failing that,
    /// recovery from job history. ApplyPlan calls it after building segments, so the plan's own
    /// segments are the baseline.
    /// </summary>
    private void RestoreGenerationState()
    {
        // Read before loading so an empty saved subject list can be told apart from having no
        // saved analysis at all.
        var hasAnalysisState = AIVideoStudio.Core.Services.LongVideoAnalysisStore.Exists(AnalysisDirectory);
        var state = AIVideoStudio.Core.Services.LongVideoGenerationStore.Load(AnalysisDirectory);
        if (state.Narration is not null)
        {
            ApplyNarrationState(state.Narration);
        }
        if (!string.IsNullOrWhiteSpace(state.BackgroundImagePath))
        {
            ApplyBackground(state.BackgroundImagePath);
        }
        // Saved subjects win. The older form that stored only pet image paths is turned into a
        // single pet subject. If generation state was saved holding neither form, subjects are
        // cleared instead of keeping ones from before the load.
        if (state.Subjects.Count > 0)
        {
            ApplySubjects(state.Subjects, invalidateSegments: false);
        }
        else if (state.PetImagePaths.Count > 0)
        {
            // 兼容旧版分析：只有宠物，没有人物口径。
            ApplySubjects(new[]
            {
                new AIVideoStudio.Core.Models.JobSubject
                {
                    Kind = "pet",
                    Label = "宠物",
                    ImagePaths = state.PetImagePaths.ToList()
                }
            }, invalidateSegments: false);
        }
        else if (hasAnalysisState)
        {
            ApplySubjects(Array.Empty<AIVideoStudio.Core.Models.JobSubject>(), invalidateSegments: false);
        }
        // Saved segments replace the analysed ones only when the user had edited them or merged
        // any; otherwise the analysed segments stay and saved data is overlaid by index below.
        _segmentsEdited = state.SegmentsEdited;
        if (state.Segments.Count > 0 && (state.SegmentsEdited || state.Segments.Any(segment => segment.IsMerged)))
        {
            RebuildSegmentsFromState(state.Segments);
        }

        // Saved entries are used only when the segment counts line up. An entry is kept when its
        // job is not found in the job list or belongs to this analysis directory, so jobs from
        // another analysis are dropped.
        var restoredJobs = new List<(AIVideoStudio.Core.Services.LongVideoSegmentGeneration Saved, AIVideoStudio.Core.Models.JobRecord? Record)>();
        if (state.Segments.Count == Segments.Count)
        {
            foreach (var saved in state.Segments)
            {
                var record = App.ViewModel?.Jobs.FirstOrDefault(item => item.Record.Id == saved.JobId)?.Record;
                if (record is null || AIVideoStudio.Core.Services.LongVideoAnalysisStore.JobBelongsToAnalysis(record, AnalysisDirectory))
                {
                    restoredJobs.Add((saved, record));
                }
            }
        }

        // When saved segments exist but none could be used, the saved final output is ignored as
        // well, and segment outputs are instead recovered from job history.
        var shouldRecoverFromHistory = state.Segments.Count > 0 && restoredJobs.Count == 0;
        ApplyFinalOutput(shouldRecoverFromHistory ? null : state.FinalOutputPath);

        if (restoredJobs.Count > 0)
        {
            foreach (var (saved, record) in restoredJobs)
            {
                var item = Segments.FirstOrDefault(item => item.Index == saved.Index);
                if (item is null)
                {
                    continue;
                }

                // A saved range is applied only if it is longer than 0.01 seconds; a saved
                // generation length of 0 is passed as null.
                if (saved.End > saved.Start + 0.01)
                {
                    item.SetRange(saved.Start, saved.End, saved.GenerateSeconds > 0 ? saved.GenerateSeconds : null);
                }
                // Supplied images are replaced only when the saved entry has some, so an empty
                // saved list keeps the images chosen by analysis.
                if (saved.SuppliedImageNumbers.Count > 0 || saved.SuppliedImagePaths.Count > 0)
                {
                    item.SetSuppliedImages(saved.SuppliedImageNumbers, saved.SuppliedImagePaths, saved.IsProductOnly);
                }
                item.IsMerged = saved.IsMerged;
                // Only merged segments carry a combined look name worth restoring; for other
                // segments the analysed look stands.
                if (saved.IsMerged && !string.IsNullOrWhiteSpace(saved.Look))
                {
                    item.Look = saved.Look;
                }
                if (!string.IsNullOrWhiteSpace(saved.PlanPrompt))
                {
                    item.PlanPrompt = saved.PlanPrompt;
                }
                item.IsPlanEdited = saved.PlanEdited;
                item.AnalyzedPrompt = saved.AnalyzedPrompt;
                item.AnalyzedSignature = saved.AnalyzedSignature;
                if (!string.IsNullOrWhiteSpace(saved.PlanInventoryJson))
                {
                    item.PlanInventoryJson = saved.PlanInventoryJson;
                }

                item.JobId = saved.JobId;
                item.EditStartSeconds = saved.EditStartSeconds;
                item.EditEndSeconds = saved.EditEndSeconds;
                // A succeeded job whose output file still exists wins over whatever status was
                // saved.
                if (record?.Status == AIVideoStudio.Core.Models.JobStatus.Succeeded && File.Exists(record.OutputVideoPath))
                {
                    item.GeneratedOutputPath = record.OutputVideoPath;
                    item.Status = "完成";
                    item.IsSelected = false;
                    item.IsSubmitted = true;
                    continue;
                }

                // A failed or cancelled job clears the output; otherwise the saved output is kept
                // only if its file still exists.
                var failed = record?.Status is AIVideoStudio.Core.Models.JobStatus.Failed or AIVideoStudio.Core.Models.JobStatus.Cancelled;
                var hasTask = !string.IsNullOrWhiteSpace(saved.JobId) || !string.IsNullOrWhiteSpace(saved.OutputPath) || record is not null;
                item.GeneratedOutputPath = failed ? null : File.Exists(saved.OutputPath) ? saved.OutputPath : null;
                // Live job states map to their display labels; when there is no record or its
                // state is not listed, the saved status is used, or the submitted label if that is
                // blank.
                item.Status = failed ? "失败" : record?.Status switch
                {
                    AIVideoStudio.Core.Models.JobStatus.Running or AIVideoStudio.Core.Models.JobStatus.Submitting or AIVideoStudio.Core.Models.JobStatus.Generating => "生成中",
                    AIVideoStudio.Core.Models.JobStatus.Queued => "排队中",
                    AIVideoStudio.Core.Models.JobStatus.Uploading => "上传中",
                    AIVideoStudio.Core.Models.JobStatus.Analyzing => "分析中",
                    _ => string.IsNullOrWhiteSpace(saved.Status) ? "已提交" : saved.Status
                };
                // A segment counts as submitted only if it did not fail and there is some trace of
                // a task (a job id, an output path or a job record).
                item.IsSubmitted = !failed && hasTask;
                item.IsSelected = false;
            }
            // Notifications are raised once after the loop, and the early return skips history
            // recovery.
            RaiseGenerationState();
            return;
        }

        RecoverGenerationFromHistory();
    }

    /// <summary>
    /// Builds new items in saved Index order. Each one takes its sub-looks from current segments
    /// that overlap the saved range, or a single sub-look made from the saved data when none
    /// overlap, and its type and fallback prompt from the first overlapping segment. Example:
    /// current A 0–5 and B 5–10 with a saved merged 0–10 gives one item carrying both sub-looks and
    /// A's type.
    /// </summary>
    private void RebuildSegmentsFromState(IReadOnlyList<AIVideoStudio.Core.Services.LongVideoSegmentGeneration> savedSegments)
    {
        var current = Segments.ToList();
        var rebuilt = new List<LongVideoSegmentItem>();
        foreach (var saved in savedSegments.OrderBy(segment => segment.Index))
        {
            // The 0.01-second tolerance means segments that only touch do not count: current 5–10
            // against saved 0–5 fails because 5 is not below 4.99.
            var covered = current.Where(segment => segment.Start < saved.End - 0.01 && segment.End > saved.Start + 0.01).ToList();
            var subLooks = covered.SelectMany(segment => segment.SubLooks)
                .Where(subLook => subLook.End > saved.Start + 0.01 && subLook.Start < saved.End - 0.01)
                .ToList();
            if (subLooks.Count == 0)
            {
                subLooks.Add(new LongVideoSubLook
                {
                    Look = saved.Look,
                    Start = saved.Start,
                    End = saved.End,
                    ImageNumbers = saved.SuppliedImageNumbers,
                    ImagePaths = saved.SuppliedImagePaths,
                    IsProductOnly = saved.IsProductOnly
                });
            }

            var item = new LongVideoSegmentItem(new AIVideoStudio.Core.Services.LongVideoIntentSegment
            {
                Index = saved.Index,
                Start = saved.Start,
                End = saved.End,
                Look = saved.Look,
                Type = covered.FirstOrDefault()?.Type ?? "look",
                GenerateSeconds = saved.GenerateSeconds > 0 ? saved.GenerateSeconds : Math.Max(0.5, saved.End - saved.Start),
                Reason = ""
            }, saved.SuppliedImageNumbers, saved.SuppliedImagePaths, saved.IsProductOnly, _analysisIdentityPath, subLooks, planInventoryJson: saved.PlanInventoryJson)
            {
                IsMerged = saved.IsMerged,
                PlanPrompt = !string.IsNullOrWhiteSpace(saved.PlanPrompt) ? saved.PlanPrompt : covered.FirstOrDefault()?.PlanPrompt ?? "",
                IsPlanEdited = saved.PlanEdited,
                AnalyzedPrompt = saved.AnalyzedPrompt,
                AnalyzedSignature = saved.AnalyzedSignature
            };
            // Rebuilt items need the change handler so selection and status edits refresh the
            // generation properties.
            item.PropertyChanged += OnSegmentChanged;
            rebuilt.Add(item);
        }
        // The collection is cleared and refilled only after every item is built, so lookups above
        // still see the old segments.
        Segments.Clear();
        foreach (var item in rebuilt)
        {
            Segments.Add(item);
        }
    }

    /// <summary>
    /// For each segment, takes the newest succeeded job of this analysis whose title is exactly the
    /// one built from the three-digit index and look (index 7 gives 007) and whose output file
    /// exists. Matched segments become done and submitted; selection is left untouched. State is
    /// saved only if something was recovered.
    /// </summary>
    private void RecoverGenerationFromHistory()
    {
        var jobs = App.ViewModel?.Jobs;
        if (jobs is null)
        {
            return;
        }

        var recovered = false;
        foreach (var segment in Segments)
        {
            var record = jobs
                .Where(item => AIVideoStudio.Core.Services.LongVideoAnalysisStore.JobBelongsToAnalysis(item.Record, AnalysisDirectory))
                .Where(item => string.Equals(item.Record.Title, $"长视频 {segment.Index:000} · {segment.Look}", StringComparison.Ordinal))
                .Where(item => item.Record.Status == AIVideoStudio.Core.Models.JobStatus.Succeeded
                    && !string.IsNullOrWhiteSpace(item.Record.OutputVideoPath)
                    && File.Exists(item.Record.OutputVideoPath))
                .OrderByDescending(item => item.Record.CompletedAt ?? item.Record.CreatedAt)
                .FirstOrDefault();
            if (record is null)
            {
                continue;
            }

            segment.JobId = record.Record.Id;
            segment.GeneratedOutputPath = record.Record.OutputVideoPath;
            segment.Status = "完成";
            segment.IsSubmitted = true;
            recovered = true;
        }

        if (recovered)
        {
            RaiseGenerationState();
            SaveGenerationState();
        }
    }

    /// <summary>
    /// Structural edits are allowed only while nothing is generating and no segment has been
    /// submitted or has a generated video, because edits would orphan existing outputs.
    /// </summary>
    public bool CanEditSegments => HasPlan && !IsGenerating && Segments.All(segment => !segment.IsSubmitted && !segment.HasGeneratedVideo);

    /// <summary>
    /// Validates every range before changing anything, so a rejected call leaves the plan as it
    /// was. The rules: same count as Segments, start not below -0.01, length of at least 0.5 and at
    /// most 15 seconds (with 0.001 tolerance), end within the reference length plus 0.05, and each
    /// start no earlier than the previous end minus 0.05. Gaps between segments are allowed.
    /// </summary>
    public bool SetSegmentRanges(IReadOnlyList<(double Start, double End)> ranges, out string error)
    {
        error = "";
        if (!CanEditSegments)
        {
            error = "已有提交或生成结果，不能直接改分段；请先重新分析，或在新的项目里调整。";
            return false;
        }

        if (ranges.Count != Segments.Count)
        {
            error = "分段数量不一致，请重试。";
            return false;
        }

        // Without a known reference duration the last range's end is used as the limit, so only
        // earlier ranges running past it are caught.
        var total = ReferenceDuration.TotalSeconds > 0 ? ReferenceDuration.TotalSeconds : ranges.Count > 0 ? ranges[^1].End : 0;
        for (var i = 0; i < ranges.Count; i++)
        {
            var (start, end) = ranges[i];
            if (start < -0.01 || end <= start + 0.01)
            {
                error = $"第 {i + 1} 段的开始/结束时间无效。";
                return false;
            }
            if (end - start < 0.5)
            {
                error = $"第 {i + 1} 段只有 {end - start:0.##} 秒，至少需要 0.5 秒。";
                return false;
            }
            if (end - start > 15.001)
            {
                error = $"第 {i + 1} 段 {end - start:0.##} 秒，单段最长 {15:0.#} 秒。";
                return false;
            }
            if (total > 0 && end > total + 0.05)
            {
                error = $"第 {i + 1} 段超过了参考视频时长（{total:0.##} 秒）。";
                return false;
            }
            // With the 0.05 tolerance, (0,5) then (4.97,9) passes, while (0,5) then (4.9,9) is
            // rejected as overlapping.
            if (i > 0 && start < ranges[i - 1].End - 0.05)
            {
                error = $"分段不能重叠：第 {i + 1} 段必须从上一段结束（{ranges[i - 1].End:0.##} 秒）之后开始。";
                return false;
            }
        }

        for (var i = 0; i < ranges.Count; i++)
        {
            var segment = Segments[i];
            // Segments whose bounds moved by more than 0.01 seconds lose their analysis; unchanged
            // ones keep it, though every segment gets its range and generation length reapplied.
            var changed = Math.Abs(segment.Start - ranges[i].Start) > 0.01 || Math.Abs(segment.End - ranges[i].End) > 0.01;
            segment.SetRange(ranges[i].Start, ranges[i].End, generateSeconds: Math.Min(15, ranges[i].End - ranges[i].Start));
            if (changed)
            {
                segment.InvalidateAnalysis(promoteManual: true);
            }
        }

        _segmentsEdited = true;
        NotifyPlanChanged();
        SaveGenerationState();
        return true;
    }

    /// <summary>
    /// After segments are merged, split or deleted, re-points each subject's segment indexes by
    /// overlap: old indexes become ranges from the snapshot, then every current segment overlapping
    /// one of them by more than 0.01 seconds is kept. Example: a subject on old segment 2 (5–10)
    /// ends up on new segment 1 after 0–5 and 5–10 merge into 0–10.
    /// </summary>
    private void RemapSubjectSegments(IReadOnlyList<(int Index, double Start, double End)> oldSegments)
    {
        foreach (var subject in Subjects)
        {
            if (subject.SegmentIndexes.Count == 0)
            {
                continue;
            }

            // An index missing from the snapshot yields a default tuple with End equal to Start,
            // which the filter drops.
            var oldRanges = subject.SegmentIndexes.Select(index => oldSegments.FirstOrDefault(segment => segment.Index == index))
                .Where(range => range.End > range.Start)
                .ToArray();
            if (oldRanges.Length == 0)
            {
                continue;
            }

            var mapped = Segments.Where(segment => oldRanges.Any(range => segment.Start < range.End - 0.01 && segment.End > range.Start + 0.01))
                .Select(segment => segment.Index)
                .Distinct()
                .ToList();
            // -1 keeps the list non-empty when nothing overlaps, since an empty list is skipped by
            // this method as having nothing to remap.
            subject.SegmentIndexes = mapped.Count > 0 ? mapped : new List<int> { -1 };
        }
    }

    /// <summary>
    /// Taken before any edit so RemapSubjectSegments can compare old ranges with new ones.
    /// </summary>
    private List<(int Index, double Start, double End)> SegmentRangesSnapshot() =>
        Segments.Select(segment => (segment.Index, segment.Start, segment.End)).ToList();

    /// <summary>
    /// Collapses each run of adjacent segments with the same look (ignoring case) into the run's
    /// first segment. Any gap over 0.05 seconds inside a run, or a merged length over 15 seconds,
    /// aborts the whole operation before anything changes. Example: A 0–5, A 5–9, B 9–12, A 12–15
    /// becomes A 0–9, B 9–12, A 12–15; the last A is not adjacent to the first run.
    /// </summary>
    public bool MergeSameLookSegments(out string error)
    {
        error = "";
        if (!CanEditSegments)
        {
            error = "已有提交或生成结果，不能直接合并分段。";
            return false;
        }

        var oldRanges = SegmentRangesSnapshot();
        var result = new List<LongVideoSegmentItem>();
        var merges = new List<(LongVideoSegmentItem First, LongVideoSegmentItem Second)>();
        var previousEnd = 0.0;
        foreach (var segment in Segments)
        {
            var last = result.LastOrDefault();
            // last is the run's first segment with its look still unchanged, since merging is
            // deferred, so the comparison uses the original look name.
            if (last is not null && string.Equals(last.Look, segment.Look, StringComparison.OrdinalIgnoreCase))
            {
                if (Math.Abs(segment.Start - previousEnd) > 0.05)
                {
                    error = $"「{segment.Look}」中间有已删除的间隔，不能合并这两段。";
                    return false;
                }
                // Measured from the run's start, so a third segment of a run is checked against
                // the whole run's length.
                if (segment.End - last.Start > 15.001)
                {
                    error = $"合并「{segment.Look}」后会超过单段 {15:0.#} 秒，不能合并。";
                    return false;
                }
                // The run's first segment is widened (MergeInto) only after every run has passed,
                // so the next segment of the run is checked against the previous segment's end.
                merges.Add((last, segment));
            }
            else
            {
                result.Add(segment);
            }
            previousEnd = segment.End;
        }

        // No segment was absorbed, so there was no same-look neighbour to merge.
        if (result.Count == Segments.Count)
        {
            error = "没有可合并的同 look 相邻段。";
            return false;
        }

        // Merges are applied in order; each one widens the run's first segment to the next
        // segment's end, so a run of three accumulates step by step.
        foreach (var (first, second) in merges)
        {
            MergeInto(first, second);
        }
        Segments.Clear();
        for (var i = 0; i < result.Count; i++)
        {
            // Surviving segments are renumbered 1..n so Index again matches position.
            result[i].Index = i + 1;
            Segments.Add(result[i]);
        }
        RemapSubjectSegments(oldRanges);
        _segmentsEdited = true;
        NotifyPlanChanged();
        SaveGenerationState();
        return true;
    }

    /// <summary>
    /// Boundary k sits between positions k-1 and k, so valid values run from 1 to Count-1. Both
    /// neighbours are moved to the new time and SetSegmentRanges does all validation; with 0–5 and
    /// 5–10, boundary 1 at 6 seconds gives 0–6 and 6–10.
    /// </summary>
    public bool MoveSegmentBoundary(int boundaryIndex, double seconds, out string error)
    {
        error = "";
        if (!CanEditSegments)
        {
            error = "已有提交或生成结果，不能直接改分段。";
            return false;
        }

        if (boundaryIndex < 1 || boundaryIndex >= Segments.Count)
        {
            error = "分段边界无效。";
            return false;
        }

        var ranges = Segments.Select(segment => (Start: segment.Start, End: segment.End)).ToList();
        ranges[boundaryIndex - 1] = (ranges[boundaryIndex - 1].Start, seconds);
        ranges[boundaryIndex] = (seconds, ranges[boundaryIndex].End);
        return SetSegmentRanges(ranges, out error);
    }

    /// <summary>
    /// index is a 0-based position and the segment is merged with the one after it; a gap over 0.05
    /// seconds or a result over 15 seconds is refused before anything changes.
    /// </summary>
    public bool MergeAdjacentSegments(int index, out string error)
    {
        error = "";
        if (!CanEditSegments)
        {
            error = "已有提交或生成结果，不能直接合并分段。";
            return false;
        }

        if (index < 0 || index + 1 >= Segments.Count)
        {
            error = "没有可合并的下一段。";
            return false;
        }

        var first = Segments[index];
        var second = Segments[index + 1];
        if (Math.Abs(second.Start - first.End) > 0.05)
        {
            error = "两段之间有已删除的间隔，不能合并。";
            return false;
        }
        if (second.End - first.Start > 15.001)
        {
            error = $"合并后会变成 {second.End - first.Start:0.##} 秒，超过单段 {15:0.#} 秒，不能合并。";
            return false;
        }

        var oldRanges = SegmentRangesSnapshot();
        MergeInto(first, second);
        Segments.RemoveAt(index + 1);
        for (var i = 0; i < Segments.Count; i++)
        {
            Segments[i].Index = i + 1;
        }
        RemapSubjectSegments(oldRanges);

        _segmentsEdited = true;
        NotifyPlanChanged();
        SaveGenerationState();
        return true;
    }

    /// <summary>
    /// Removing a segment leaves a gap in the timeline, which later merges across that gap will
    /// refuse; at least one segment must remain.
    /// </summary>
    public bool DeleteSegment(int index, out string error)
    {
        error = "";
        if (!CanEditSegments)
        {
            error = "已有提交或生成结果，不能删除分段。";
            return false;
        }
        if (index < 0 || index >= Segments.Count)
        {
            error = "分段不存在。";
            return false;
        }
        if (Segments.Count <= 1)
        {
            error = "至少要保留一段，不能删掉最后一段。";
            return false;
        }

        var oldRanges = SegmentRangesSnapshot();
        Segments.RemoveAt(index);
        for (var i = 0; i < Segments.Count; i++)
        {
            Segments[i].Index = i + 1;
        }
        RemapSubjectSegments(oldRanges);
        _segmentsEdited = true;
        NotifyPlanChanged();
        SaveGenerationState();
        return true;
    }

    /// <summary>
    /// Needs a segment of at least 1 second. A cut that is NaN or closer than 0.5 seconds to either
    /// end is replaced by the midpoint: for 10–14, a cut at 13.8 becomes 12.
    /// </summary>
    public bool SplitSegment(int index, double cutSeconds, out string error)
    {
        error = "";
        if (!CanEditSegments)
        {
            error = "已有提交或生成结果，不能拆分分段。";
            return false;
        }
        if (index < 0 || index >= Segments.Count)
        {
            error = "分段不存在。";
            return false;
        }

        var old = Segments[index];
        var oldStart = old.Start;
        var oldEnd = old.End;
        if (oldEnd - oldStart < 1)
        {
            error = $"这一段只有 {oldEnd - oldStart:0.##} 秒，至少要 1 秒才能拆成两段。";
            return false;
        }

        var cut = cutSeconds;
        if (double.IsNaN(cut) || cut < oldStart + 0.5 || cut > oldEnd - 0.5)
        {
            cut = (oldStart + oldEnd) / 2;
        }

        var oldRanges = SegmentRangesSnapshot();
        // The new second half copies images, identity, merged flag and every sub-look of the
        // original, and starts with an empty inventory.
        var second = new LongVideoSegmentItem(new AIVideoStudio.Core.Services.LongVideoIntentSegment
        {
            Index = index + 2,
            Start = cut,
            End = oldEnd,
            Look = old.Look,
            Type = old.Type,
            GenerateSeconds = Math.Min(15, oldEnd - cut),
            Reason = old.Reason
        }, old.SuppliedImageNumbers, old.SuppliedImagePaths, old.IsProductOnly, old.IdentityImagePath, old.SubLooks, "")
        {
            IsMerged = old.IsMerged
        };
        old.SetRange(oldStart, cut, Math.Min(15, cut - oldStart));
        // The second half takes the original prompt and is marked as edited; the first half loses
        // its analysis.
        second.PlanPrompt = old.PlanPrompt;
        second.IsPlanEdited = true;
        second.PropertyChanged += OnSegmentChanged;
        old.InvalidateAnalysis(promoteManual: true);
        Segments.Insert(index + 1, second);
        for (var i = 0; i < Segments.Count; i++)
        {
            Segments[i].Index = i + 1;
        }
        RemapSubjectSegments(oldRanges);
        _segmentsEdited = true;
        NotifyPlanChanged();
        SaveGenerationState();
        return true;
    }

    /// <summary>
    /// Folds second into first: looks are joined with " + ", then split and deduplicated ignoring
    /// case, so "A + B" merged with "b" stays "A + B". Image numbers and paths are unioned,
    /// product-only holds only if both were, and sub-looks are deduplicated on exact look and
    /// bounds.
    /// </summary>
    private static void MergeInto(LongVideoSegmentItem first, LongVideoSegmentItem second)
    {
        var looks = (first.Look + " + " + second.Look)
            .Split(" + ", StringSplitOptions.RemoveEmptyEntries)
            .Select(value => value.Trim())
            .Where(value => value.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
        if (looks.Length > 0)
        {
            first.Look = string.Join(" + ", looks);
        }

        var numbers = first.SuppliedImageNumbers.Concat(second.SuppliedImageNumbers).Distinct().ToArray();
        var paths = first.SuppliedImagePaths.Concat(second.SuppliedImagePaths).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        first.SetSuppliedImages(numbers, paths, first.IsProductOnly && second.IsProductOnly);
        first.SetSubLooks(first.SubLooks
            .Concat(second.SubLooks)
            .GroupBy(item => (item.Look, item.Start, item.End))
            .Select(group => group.First())
            .ToList());
        // The range extends to second's end, with the generation length capped at 15 seconds.
        first.SetRange(first.Start, second.End, generateSeconds: Math.Min(15, second.End - first.Start));
        first.IsMerged = true;
        first.InvalidateAnalysis(promoteManual: true);
        // A merge that includes any look segment becomes a look segment.
        if (first.Type != "look" && second.Type == "look")
        {
            first.Type = "look";
        }
    }

    /// <summary>
    /// Raises every value derived from the segment list; called after each structural edit.
    /// </summary>
    private void NotifyPlanChanged()
    {
        OnPropertyChanged(nameof(SegmentCountLabel));
        OnPropertyChanged(nameof(PlanSummary));
        OnPropertyChanged(nameof(TotalLookCount));
        OnPropertyChanged(nameof(SuppliedLookCount));
        OnPropertyChanged(nameof(HasMissingLook));
        OnPropertyChanged(nameof(LookWarningText));
        OnPropertyChanged(nameof(CanGenerate));
        OnPropertyChanged(nameof(EstimatedGenerationCent));
        OnPropertyChanged(nameof(GenerateButtonText));
    }

    /// <summary>
    /// Snapshots everything that persists per analysis: flags, final output, background, subjects,
    /// narration and each segment's range, images, job, outputs, trims and prompts. Null paths are
    /// written as empty strings.
    /// </summary>
    private AIVideoStudio.Core.Services.LongVideoGenerationState BuildGenerationState()
    {
        var state = new AIVideoStudio.Core.Services.LongVideoGenerationState
        {
            SegmentsEdited = _segmentsEdited,
            FinalOutputPath = _finalOutputPath ?? "",
            BackgroundImagePath = _backgroundImagePath ?? "",
            Subjects = Subjects.Select(subject => subject.ToModel()).ToList(),
            Narration = new AIVideoStudio.Core.Services.LongVideoNarrationState
            {
                Text = _narrationText,
                LinesJson = _narrationLinesJson,
                VoiceId = _narrationVoiceId,
                VoiceLabel = _narrationVoiceLabel,
                AudioPath = _narrationAudioPath,
                DurationSeconds = _narrationDurationSeconds,
                Signature = _narrationSignature,
                Status = _narrationStatus,
                BgmPath = _bgmPath,
                BgmVolume = _bgmVolume,
                BgmStatus = _bgmStatus
            }
        };
        foreach (var segment in Segments)
        {
            state.Segments.Add(new AIVideoStudio.Core.Services.LongVideoSegmentGeneration
            {
                Index = segment.Index,
                Look = segment.Look,
                JobId = segment.JobId,
                OutputPath = segment.GeneratedOutputPath ?? "",
                Status = segment.Status,
                Start = segment.Start,
                End = segment.End,
                GenerateSeconds = segment.GenerateSeconds,
                SuppliedImageNumbers = segment.SuppliedImageNumbers.ToList(),
                SuppliedImagePaths = segment.SuppliedImagePaths.ToList(),
                IsProductOnly = segment.IsProductOnly,
                IsMerged = segment.IsMerged,
                EditStartSeconds = segment.EditStartSeconds,
                EditEndSeconds = segment.EditEndSeconds,
                PlanPrompt = segment.PlanPrompt,
                PlanEdited = segment.IsPlanEdited,
                AnalyzedPrompt = segment.AnalyzedPrompt,
                AnalyzedSignature = segment.AnalyzedSignature,
                PlanInventoryJson = segment.PlanInventoryJson
            });
        }
        return state;
    }

    /// <summary>
    /// The final output of the whole video; existence is checked again on every read of
    /// HasFinalOutput.
    /// </summary>
    private string? _finalOutputPath;
    public string? FinalOutputPath => _finalOutputPath;
    public bool HasFinalOutput => !string.IsNullOrWhiteSpace(_finalOutputPath) && File.Exists(_finalOutputPath);
    public bool CanPlayFinalOutput => HasFinalOutput;
    public string FinalOutputLabel => HasFinalOutput ? Path.GetFileName(_finalOutputPath!) : "";

    /// <summary>
    /// A path whose file does not exist is stored as null, so a stale saved path never shows as an
    /// output.
    /// </summary>
    private void ApplyFinalOutput(string? path)
    {
        _finalOutputPath = !string.IsNullOrWhiteSpace(path) && File.Exists(path) ? path : null;
        OnPropertyChanged(nameof(FinalOutputPath));
        OnPropertyChanged(nameof(HasFinalOutput));
        OnPropertyChanged(nameof(CanPlayFinalOutput));
        OnPropertyChanged(nameof(FinalOutputLabel));
    }

    /// <summary>
    /// The narration setters only notify; nothing is persisted until a Set, Clear or Invalidate
    /// method calls SaveGenerationState.
    /// </summary>
    private string _narrationText = "";
    public string NarrationText
    {
        get => _narrationText;
        set
        {
            if (_narrationText == value)
            {
                return;
            }

            _narrationText = value ?? "";
            OnPropertyChanged();
        }
    }

    private string _narrationLinesJson = "";
    public string NarrationLinesJson
    {
        get => _narrationLinesJson;
        set
        {
            if (_narrationLinesJson == value)
            {
                return;
            }

            _narrationLinesJson = value ?? "";
            OnPropertyChanged();
        }
    }

    private string _narrationVoiceId = "";
    public string NarrationVoiceId
    {
        get => _narrationVoiceId;
        set
        {
            if (_narrationVoiceId == value)
            {
                return;
            }

            _narrationVoiceId = value ?? "";
            OnPropertyChanged();
            OnPropertyChanged(nameof(NarrationSummary));
        }
    }

    private string _narrationVoiceLabel = "";
    public string NarrationVoiceLabel
    {
        get => _narrationVoiceLabel;
        set
        {
            if (_narrationVoiceLabel == value)
            {
                return;
            }

            _narrationVoiceLabel = value ?? "";
            OnPropertyChanged();
            OnPropertyChanged(nameof(NarrationSummary));
        }
    }

    private string _narrationAudioPath = "";
    public string NarrationAudioPath => _narrationAudioPath;

    private double _narrationDurationSeconds;
    public double NarrationDurationSeconds => _narrationDurationSeconds;

    private string _narrationSignature = "";
    public string NarrationSignature => _narrationSignature;

    private string _narrationStatus = "";
    public string NarrationStatus
    {
        get => _narrationStatus;
        set
        {
            if (_narrationStatus == value)
            {
                return;
            }

            _narrationStatus = value ?? "";
            OnPropertyChanged();
            OnPropertyChanged(nameof(NarrationSummary));
        }
    }

    private string _bgmPath = "";
    public string BgmPath => _bgmPath;

    /// <summary>
    /// Default background-music volume, also used whenever a non-positive volume is given.
    /// </summary>
    private double _bgmVolume = 0.18;
    public double BgmVolume => _bgmVolume;

    private string _bgmStatus = "";
    public string BgmStatus => _bgmStatus;

    /// <summary>
    /// Narration counts as present only while its audio file exists on disk.
    /// </summary>
    public bool HasNarration => !string.IsNullOrWhiteSpace(_narrationAudioPath) && File.Exists(_narrationAudioPath);
    /// <summary>
    /// Stale when the signature stored with the audio no longer matches one computed from the
    /// current segments.
    /// </summary>
    public bool NarrationIsStale => HasNarration && !string.Equals(_narrationSignature, BuildNarrationSignature(), StringComparison.Ordinal);
    /// <summary>
    /// Precedence: stale audio, then ready audio with its length, then the stored status, then a
    /// placeholder.
    /// </summary>
    public string NarrationSummary => HasNarration
        ? NarrationIsStale
            ? "分段已改动，请重新生成口播"
            : $"口播已就绪 · {_narrationDurationSeconds:0.0}s"
        : string.IsNullOrWhiteSpace(_narrationStatus) ? "未生成口播" : _narrationStatus;

    /// <summary>
    /// Narration can be edited only once every segment has a generated video.
    /// </summary>
    public bool CanEditNarration => HasPlan && Segments.Count > 0 && Segments.All(segment => segment.HasGeneratedVideo);

    /// <summary>
    /// Hashes each segment's index, timing, trim points and output path, in Index order, with times
    /// at three decimals, so a change smaller than 0.0005 seconds does not mark the narration
    /// stale. The result is lowercase hex SHA-256.
    /// </summary>
    public string BuildNarrationSignature()
    {
        var payload = string.Join("\n", Segments
            .OrderBy(segment => segment.Index)
            .Select(segment => $"{segment.Index}|{segment.Start:0.###}|{segment.End:0.###}|{segment.GenerateSeconds:0.###}|{segment.EditStartSeconds:0.###}|{segment.EditEndSeconds:0.###}|{segment.GeneratedOutputPath ?? ""}"));
        return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(payload))).ToLowerInvariant();
    }

    /// <summary>
    /// Loads persisted narration without saving it back; audio and music paths whose files are
    /// missing become empty, and a non-positive volume falls back to 0.18.
    /// </summary>
    public void ApplyNarrationState(AIVideoStudio.Core.Services.LongVideoNarrationState state)
    {
        _narrationText = state.Text ?? "";
        _narrationLinesJson = state.LinesJson ?? "";
        _narrationVoiceId = state.VoiceId ?? "";
        _narrationVoiceLabel = state.VoiceLabel ?? "";
        _narrationAudioPath = !string.IsNullOrWhiteSpace(state.AudioPath) && File.Exists(state.AudioPath) ? state.AudioPath : "";
        _narrationDurationSeconds = state.DurationSeconds;
        _narrationSignature = state.Signature ?? "";
        _narrationStatus = state.Status ?? "";
        _bgmPath = !string.IsNullOrWhiteSpace(state.BgmPath) && File.Exists(state.BgmPath) ? state.BgmPath : "";
        _bgmVolume = state.BgmVolume > 0 ? Math.Clamp(state.BgmVolume, 0, 1) : 0.18;
        _bgmStatus = state.BgmStatus ?? "";
        RaiseNarrationState();
    }

    /// <summary>
    /// The signature is taken from the segments as they are now, which is what NarrationIsStale
    /// later compares against. The audio path is stored without an existence check; HasNarration
    /// checks it on read.
    /// </summary>
    public void SetNarration(string text, string linesJson, string voiceId, string voiceLabel, string audioPath, double durationSeconds, string status = "")
    {
        _narrationText = text ?? "";
        _narrationLinesJson = linesJson ?? "";
        _narrationVoiceId = voiceId ?? "";
        _narrationVoiceLabel = voiceLabel ?? "";
        _narrationAudioPath = audioPath ?? "";
        _narrationDurationSeconds = durationSeconds;
        _narrationSignature = BuildNarrationSignature();
        _narrationStatus = status ?? "";
        RaiseNarrationState();
        SaveGenerationState();
    }

    /// <summary>
    /// Status only, and not saved.
    /// </summary>
    public void SetNarrationStatus(string status)
    {
        _narrationStatus = status ?? "";
        OnPropertyChanged(nameof(NarrationStatus));
        OnPropertyChanged(nameof(NarrationSummary));
    }

    public void SetBgm(string path, double volume, string status = "")
    {
        _bgmPath = path ?? "";
        // A volume of 0 becomes 0.18 and 1.5 is clamped to 1.
        _bgmVolume = volume <= 0 ? 0.18 : Math.Clamp(volume, 0, 1);
        _bgmStatus = status ?? "";
        RaiseNarrationState();
        SaveGenerationState();
    }

    /// <summary>
    /// Keeps the chosen volume so the next track reuses it.
    /// </summary>
    public void ClearBgm()
    {
        _bgmPath = "";
        _bgmStatus = "";
        RaiseNarrationState();
        SaveGenerationState();
    }

    public void ClearNarration()
    {
        _narrationText = "";
        _narrationLinesJson = "";
        _narrationVoiceId = "";
        _narrationVoiceLabel = "";
        _narrationAudioPath = "";
        _narrationDurationSeconds = 0;
        _narrationSignature = "";
        _narrationStatus = "";
        RaiseNarrationState();
        SaveGenerationState();
    }

    /// <summary>
    /// Drops the audio, its length and its signature but keeps the text and voice, so narration can
    /// be regenerated from them.
    /// </summary>
    public void InvalidateNarrationAudio(string status = "文案或音色已修改，请重新生成配音")
    {
        _narrationAudioPath = "";
        _narrationDurationSeconds = 0;
        _narrationSignature = "";
        _narrationStatus = status;
        RaiseNarrationState();
        SaveGenerationState();
    }

    /// <summary>
    /// Raises every narration and music property together, plus the derived summary and edit flags.
    /// </summary>
    private void RaiseNarrationState()
    {
        OnPropertyChanged(nameof(NarrationText));
        OnPropertyChanged(nameof(NarrationLinesJson));
        OnPropertyChanged(nameof(NarrationVoiceId));
        OnPropertyChanged(nameof(NarrationVoiceLabel));
        OnPropertyChanged(nameof(NarrationAudioPath));
        OnPropertyChanged(nameof(NarrationDurationSeconds));
        OnPropertyChanged(nameof(NarrationSignature));
        OnPropertyChanged(nameof(NarrationStatus));
        OnPropertyChanged(nameof(BgmPath));
        OnPropertyChanged(nameof(BgmVolume));
        OnPropertyChanged(nameof(BgmStatus));
        OnPropertyChanged(nameof(HasNarration));
        OnPropertyChanged(nameof(NarrationIsStale));
        OnPropertyChanged(nameof(NarrationSummary));
        OnPropertyChanged(nameof(CanEditNarration));
    }

    public void SetFinalOutput(string path)
    {
        ApplyFinalOutput(path);
        SaveGenerationState();
    }

    /// <summary>
    /// Without an analysis directory there is nowhere to save, so state changed before any analysis
    /// is not persisted.
    /// </summary>
    public void SaveGenerationState()
    {
        if (string.IsNullOrWhiteSpace(AnalysisDirectory))
        {
            return;
        }

        AIVideoStudio.Core.Services.LongVideoGenerationStore.Save(AnalysisDirectory, BuildGenerationState());
    }

    /// <summary>
    /// Only selection, submission and status changes affect the cost, button and narration
    /// properties; other segment changes are ignored.
    /// </summary>
    private void OnSegmentChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(LongVideoSegmentItem.IsSelected) or nameof(LongVideoSegmentItem.IsSubmitted) or nameof(LongVideoSegmentItem.Status))
        {
            RaiseGenerationState();
        }
    }

    private void RaiseGenerationState()
    {
        OnPropertyChanged(nameof(CanGenerate));
        OnPropertyChanged(nameof(EstimatedGenerationCent));
        OnPropertyChanged(nameof(GenerateButtonText));
        OnPropertyChanged(nameof(CanEditNarration));
        OnPropertyChanged(nameof(NarrationIsStale));
        OnPropertyChanged(nameof(NarrationSummary));
    }

    private string _analysisBadgeText = "未分析";
    /// <summary>
    /// While analysing, the getter shows the in-progress badge regardless of the stored value,
    /// which reappears once the flag clears.
    /// </summary>
    public string AnalysisBadgeText
    {
        get => IsAnalyzing ? "分析中" : _analysisBadgeText;
        private set
        {
            if (_analysisBadgeText == value)
            {
                return;
            }
            _analysisBadgeText = value;
            OnPropertyChanged();
        }
    }

    private string _analysisSummary = "等待素材";
    public string AnalysisSummary
    {
        get => _analysisSummary;
        private set
        {
            if (_analysisSummary == value)
            {
                return;
            }
            _analysisSummary = value;
            OnPropertyChanged();
        }
    }

    private string? _referenceVideoPath;
    /// <summary>
    /// Paths are compared ignoring case, so a change of case alone raises nothing.
    /// </summary>
    public string? ReferenceVideoPath
    {
        get => _referenceVideoPath;
        private set
        {
            if (string.Equals(_referenceVideoPath, value, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            _referenceVideoPath = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(ReferenceVideoLabel));
            OnPropertyChanged(nameof(HasReferenceVideo));
        }
    }

    public string ReferenceVideoLabel => !string.IsNullOrWhiteSpace(_referenceVideoPath)
        ? Path.GetFileName(_referenceVideoPath)
        : "未选择参考视频";

    public bool HasReferenceVideo => !string.IsNullOrWhiteSpace(_referenceVideoPath);

    private TimeSpan _referenceDuration = TimeSpan.Zero;
    private uint _referenceWidth;
    private uint _referenceHeight;

    public TimeSpan ReferenceDuration => _referenceDuration;

    public string ReferenceVideoDurationLabel => _referenceDuration > TimeSpan.Zero
        ? FormatDuration(_referenceDuration)
        : "--:--";

    /// <summary>
    /// Shows the duration and, only when both are known, the resolution; a zero duration shows the
    /// placeholder instead.
    /// </summary>
    public string ReferenceVideoMetaLabel => _referenceDuration <= TimeSpan.Zero
        ? "选择后显示时长与分辨率"
        : $"{FormatDuration(_referenceDuration)}{(_referenceWidth > 0 && _referenceHeight > 0 ? $" · {_referenceWidth}×{_referenceHeight}" : string.Empty)}";

    private string? _identityImagePath;
    public string? IdentityImagePath
    {
        get => _identityImagePath;
        private set
        {
            if (string.Equals(_identityImagePath, value, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            _identityImagePath = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasIdentity));
        }
    }

    /// <summary>
    /// Default label shown when no identity image is set; SetIdentity restores it whenever the path
    /// is blank.
    /// </summary>
    private string _identityLabel = "未指定（由分析从素材池识别）";
    public string IdentityLabel
    {
        get => _identityLabel;
        private set
        {
            if (string.Equals(_identityLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _identityLabel = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IdentitySummary));
        }
    }

    public bool HasIdentity => !string.IsNullOrWhiteSpace(_identityImagePath);
    public string IdentitySummary => HasIdentity ? IdentityLabel : "未指定 · 由分析识别";
    public string IdentityActionLabel => HasIdentity ? "更换" : "选择";

    public bool HasSubjects => Subjects.Count > 0;

    public string SubjectsSummary => HasSubjects
        ? $"{Subjects.Count} 个角色 · " + string.Join("、", Subjects.Select(subject => subject.DisplayLabel))
        : "未添加 · 只替换出镜人物和穿搭";

    /// <summary>
    /// Adding, refreshing or removing a subject invalidates every segment's analysis through
    /// NotifySubjectsChanged, then saves.
    /// </summary>
    public void AddSubject(LongVideoSubjectItem subject)
    {
        Subjects.Add(subject);
        NotifySubjectsChanged();
        SaveGenerationState();
    }

    public void RefreshSubjects()
    {
        NotifySubjectsChanged();
        SaveGenerationState();
    }

    public void RemoveSubject(LongVideoSubjectItem subject)
    {
        if (Subjects.Remove(subject))
        {
            NotifySubjectsChanged();
            SaveGenerationState();
        }
    }

    /// <summary>
    /// Does nothing, and saves nothing, when there are no subjects.
    /// </summary>
    public void ClearSubjects()
    {
        if (Subjects.Count > 0)
        {
            Subjects.Clear();
            NotifySubjectsChanged();
            SaveGenerationState();
        }
    }

    /// <summary>
    /// Replaces all subjects. Restore passes invalidateSegments false so loading saved subjects
    /// does not discard segment analysis.
    /// </summary>
    public void ApplySubjects(IEnumerable<AIVideoStudio.Core.Models.JobSubject> subjects, bool invalidateSegments = true)
    {
        Subjects.Clear();
        foreach (var subject in subjects)
        {
            Subjects.Add(LongVideoSubjectItem.FromModel(subject));
        }
        NotifySubjectsChanged(invalidateSegments);
    }

    private void NotifySubjectsChanged(bool invalidateSegments = true)
    {
        OnPropertyChanged(nameof(HasSubjects));
        OnPropertyChanged(nameof(SubjectsSummary));
        OnPropertyChanged(nameof(CanAnalyze));
        OnPropertyChanged(nameof(CanGenerate));
        // With segments present, a subject change invalidates every segment's analysis and
        // refreshes the plan-derived values.
        if (invalidateSegments && Segments.Count > 0)
        {
            foreach (var segment in Segments)
            {
                segment.InvalidateAnalysis(promoteManual: true);
            }
            NotifyPlanChanged();
        }
    }

    private string? _backgroundImagePath;
    public string? BackgroundImagePath => _backgroundImagePath;

    public bool HasBackground => !string.IsNullOrWhiteSpace(_backgroundImagePath);

    public string BackgroundSummary => HasBackground
        ? $"自定义背景：{Path.GetFileName(_backgroundImagePath)}"
        : "不换背景 · 保留参考视频场景";

    public string BackgroundActionLabel => HasBackground ? "更换" : "选择";

    public void SetBackground(string? path)
    {
        ApplyBackground(path);
        SaveGenerationState();
    }

    public void ClearBackground() => SetBackground(null);

    /// <summary>
    /// A blank path or a missing file both mean no background; setting the same path again,
    /// ignoring case, raises nothing.
    /// </summary>
    private void ApplyBackground(string? path)
    {
        var normalized = string.IsNullOrWhiteSpace(path) || !File.Exists(path) ? null : path;
        if (string.Equals(_backgroundImagePath, normalized, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        _backgroundImagePath = normalized;
        OnPropertyChanged(nameof(BackgroundImagePath));
        OnPropertyChanged(nameof(HasBackground));
        OnPropertyChanged(nameof(BackgroundSummary));
        OnPropertyChanged(nameof(BackgroundActionLabel));
    }

    private string _accessoriesLabel = "保留原片配饰";
    public string AccessoriesLabel
    {
        get => _accessoriesLabel;
        private set
        {
            if (string.Equals(_accessoriesLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _accessoriesLabel = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Skips blank paths and paths already in the pool or earlier in the batch, ignoring case. The
    /// first tile is selected if nothing was, and when nothing was added the method returns without
    /// notifying.
    /// </summary>
    public void AddImages(IEnumerable<string> paths)
    {
        var existing = Images.Select(image => image.Path).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var added = 0;
        foreach (var path in paths.Where(path => !string.IsNullOrWhiteSpace(path)))
        {
            if (!existing.Add(path))
            {
                continue;
            }
            Images.Add(new LongVideoImageTile(path));
            added++;
        }
        if (added == 0)
        {
            return;
        }
        if (SelectedImage is null)
        {
            SelectedImage = Images[0];
        }
        OnPropertyChanged(nameof(HasImages));
        OnPropertyChanged(nameof(ImageCountLabel));
        OnPropertyChanged(nameof(CanAnalyze));
    }

    /// <summary>
    /// When the selected tile is removed, selection moves to the first remaining tile, or to none.
    /// </summary>
    public void RemoveImage(LongVideoImageTile tile)
    {
        if (!Images.Remove(tile))
        {
            return;
        }
        if (ReferenceEquals(SelectedImage, tile))
        {
            SelectedImage = Images.FirstOrDefault();
        }
        OnPropertyChanged(nameof(HasImages));
        OnPropertyChanged(nameof(ImageCountLabel));
        OnPropertyChanged(nameof(CanAnalyze));
    }

    /// <summary>
    /// A new path resets duration and resolution to zero until SetReferenceDuration supplies them;
    /// the plan is not touched here.
    /// </summary>
    public void SetReferenceVideo(string path)
    {
        ReferenceVideoPath = path;
        SetReferenceDuration(TimeSpan.Zero, 0, 0);
        OnPropertyChanged(nameof(CanAnalyze));
    }

    public void ClearReferenceVideo()
    {
        ReferenceVideoPath = null;
        SetReferenceDuration(TimeSpan.Zero, 0, 0);
        OnPropertyChanged(nameof(CanAnalyze));
    }

    /// <summary>
    /// Maps an analysis image number to a file. Number 1 is the identity image when it was
    /// included; subject image files that exist come next in order, then the pool. Example:
    /// identity included, one subject with 2 existing files and 3 pool images gives 1 identity, 2–3
    /// subject, 4–6 pool, so 5 returns Images[1]. Numbering is recomputed from the disk on each
    /// call.
    /// </summary>
    public string? AnalysisPathForNumber(int imageNumber, bool identityIncluded)
    {
        if (imageNumber <= 0)
        {
            return null;
        }

        var offset = 1;
        if (identityIncluded)
        {
            if (imageNumber == 1)
            {
                return IdentityImagePath;
            }
            offset = 2;
        }

        foreach (var subject in Subjects)
        {
            foreach (var path in subject.ImagePaths)
            {
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                {
                    continue;
                }

                if (offset == imageNumber)
                {
                    return path;
                }
                offset++;
            }
        }

        var index = imageNumber - offset;
        // Numbers beyond the pool, and numbers that fall on a missing subject file, yield null.
        return index >= 0 && index < Images.Count ? Images[index].Path : null;
    }

    /// <summary>
    /// The inverse of the pool branch above: with the same setup, pool index 1 gives 1 + 1 + 1 + 2
    /// = 5.
    /// </summary>
    public int AnalysisPoolImageNumber(int poolIndex, bool identityIncluded)
    {
        var number = poolIndex + 1 + (identityIncluded ? 1 : 0);
        foreach (var subject in Subjects)
        {
            number += subject.ImagePaths.Count(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path));
        }
        return number;
    }

    /// <summary>
    /// Uses the same numbering as AnalysisPathForNumber and returns the subject whose existing
    /// files cover the number; the identity number and pool numbers give null.
    /// </summary>
    public LongVideoSubjectItem? SubjectForAnalysisNumber(int imageNumber, bool identityIncluded)
    {
        if (imageNumber <= 0)
        {
            return null;
        }

        var offset = identityIncluded ? 2 : 1;
        foreach (var subject in Subjects)
        {
            var count = subject.ImagePaths.Count(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path));
            if (count > 0 && imageNumber >= offset && imageNumber < offset + count)
            {
                return subject;
            }
            offset += count;
        }
        return null;
    }

    /// <summary>
    /// Clears everything tied to the previous analysis but keeps the reference video and its
    /// duration. The selection is cleared through the field so the removed tile's flag is reset
    /// without the setter's checks.
    /// </summary>
    public void ResetForLoadedAnalysis()
    {
        ApplyFinalOutput(null);
        ApplyBackground(null);
        Subjects.Clear();
        NotifySubjectsChanged(invalidateSegments: false);
        Images.Clear();
        if (_selectedImage is not null)
        {
            _selectedImage.IsSelected = false;
        }
        _selectedImage = null;
        OnPropertyChanged(nameof(SelectedImage));
        OnPropertyChanged(nameof(SelectedImagePath));
        OnPropertyChanged(nameof(HasSelection));
        OnPropertyChanged(nameof(SelectedImageRole));
        SetIdentity(null, string.Empty);
        Segments.Clear();
        IsAnalyzing = false;
        AnalysisBadgeText = "未分析";
        AnalysisSummary = "等待素材";
        _analysisIdentityNumber = 0;
        _analysisSubjects = Array.Empty<LongVideoIntentSubject>();
        _analysisIdentityIncluded = false;
        _analysisIdentityPath = null;
        AnalysisDirectory = null;
        OnPropertyChanged(nameof(HasImages));
        OnPropertyChanged(nameof(ImageCountLabel));
        OnPropertyChanged(nameof(HasPlan));
        OnPropertyChanged(nameof(SegmentCountLabel));
        OnPropertyChanged(nameof(PlanSummary));
        OnPropertyChanged(nameof(TotalLookCount));
        OnPropertyChanged(nameof(SuppliedLookCount));
        OnPropertyChanged(nameof(HasMissingLook));
        OnPropertyChanged(nameof(LookWarningText));
        OnPropertyChanged(nameof(PromptStatusLabel));
        OnPropertyChanged(nameof(CanGenerate));
        OnPropertyChanged(nameof(GenerateButtonText));
        OnPropertyChanged(nameof(GenerationStatus));
        RaiseAnalysisIdentity();
        OnPropertyChanged(nameof(CanAnalyze));
    }

    /// <summary>
    /// A full reset: unlike the loaded-analysis reset, it also clears the reference video, the
    /// generating flag, the status and the edited flag.
    /// </summary>
    public void ResetForNewProject()
    {
        ApplyFinalOutput(null);
        ApplyBackground(null);
        Subjects.Clear();
        NotifySubjectsChanged(invalidateSegments: false);
        Images.Clear();
        if (_selectedImage is not null)
        {
            _selectedImage.IsSelected = false;
        }
        _selectedImage = null;
        SetIdentity(null, string.Empty);
        Segments.Clear();
        ClearReferenceVideo();
        IsAnalyzing = false;
        IsGenerating = false;
        GenerationStatus = "";
        AnalysisBadgeText = "未分析";
        AnalysisSummary = "等待素材";
        _analysisIdentityNumber = 0;
        _analysisSubjects = Array.Empty<LongVideoIntentSubject>();
        _analysisIdentityIncluded = false;
        _analysisIdentityPath = null;
        AnalysisDirectory = null;
        _segmentsEdited = false;
        OnPropertyChanged(nameof(SelectedImage));
        OnPropertyChanged(nameof(SelectedImagePath));
        OnPropertyChanged(nameof(HasSelection));
        OnPropertyChanged(nameof(SelectedImageRole));
        OnPropertyChanged(nameof(HasImages));
        OnPropertyChanged(nameof(ImageCountLabel));
        OnPropertyChanged(nameof(HasPlan));
        OnPropertyChanged(nameof(SegmentCountLabel));
        OnPropertyChanged(nameof(PlanSummary));
        OnPropertyChanged(nameof(TotalLookCount));
        OnPropertyChanged(nameof(SuppliedLookCount));
        OnPropertyChanged(nameof(HasMissingLook));
        OnPropertyChanged(nameof(LookWarningText));
        OnPropertyChanged(nameof(PromptStatusLabel));
        OnPropertyChanged(nameof(CanGenerate));
        OnPropertyChanged(nameof(GenerateButtonText));
        OnPropertyChanged(nameof(GenerationStatus));
        RaiseAnalysisIdentity();
        OnPropertyChanged(nameof(CanAnalyze));
    }

    /// <summary>
    /// Drops the plan, final output and background but keeps pool images, subjects and identity,
    /// since those do not depend on the reference video.
    /// </summary>
    public void ResetForReferenceVideoChange()
    {
        Segments.Clear();
        ApplyFinalOutput(null);
        ApplyBackground(null);
        IsAnalyzing = false;
        IsGenerating = false;
        GenerationStatus = "";
        AnalysisBadgeText = "未分析";
        AnalysisSummary = "等待素材";
        _analysisIdentityNumber = 0;
        _analysisSubjects = Array.Empty<LongVideoIntentSubject>();
        _analysisIdentityIncluded = false;
        _analysisIdentityPath = null;
        AnalysisDirectory = null;
        OnPropertyChanged(nameof(HasPlan));
        OnPropertyChanged(nameof(SegmentCountLabel));
        OnPropertyChanged(nameof(PlanSummary));
        OnPropertyChanged(nameof(TotalLookCount));
        OnPropertyChanged(nameof(SuppliedLookCount));
        OnPropertyChanged(nameof(HasMissingLook));
        OnPropertyChanged(nameof(LookWarningText));
        OnPropertyChanged(nameof(PromptStatusLabel));
        OnPropertyChanged(nameof(CanGenerate));
        OnPropertyChanged(nameof(GenerateButtonText));
        OnPropertyChanged(nameof(GenerationStatus));
        RaiseAnalysisIdentity();
        OnPropertyChanged(nameof(CanAnalyze));
    }

    /// <summary>
    /// Builds the inventory JSON for a segment: each supplied number takes the plan's position for
    /// that image if it has one, otherwise full_body when the number is a complete-look image, and
    /// is skipped otherwise. Example: supplied [4, 7], positions {7: top}, looks [4] gives entries
    /// full_body→4 and top→7, each with mode replace. No entries yields an empty string.
    /// </summary>
    private static string BuildPlanInventory(
        AIVideoStudio.Core.Services.LongVideoIntentPlan plan,
        IReadOnlyList<int> suppliedNumbers,
        IReadOnlyList<int> completeLooks)
    {
        var items = new List<object>();
        foreach (var number in suppliedNumbers)
        {
            var role = plan.ImagePositions.TryGetValue(number, out var planned) && !string.IsNullOrWhiteSpace(planned)
                ? planned.Trim()
                : completeLooks.Contains(number) ? "full_body" : "";
            if (role.Length == 0)
            {
                continue;
            }
            items.Add(new
            {
                position = role,
                mode = "replace",
                sourceImages = new[] { number }
            });
        }
        return items.Count == 0 ? "" : System.Text.Json.JsonSerializer.Serialize(items);
    }

    /// <summary>
    /// Raises only the duration-based labels; CanAnalyze does not depend on duration.
    /// </summary>
    public void SetReferenceDuration(TimeSpan duration, uint width, uint height)
    {
        _referenceDuration = duration;
        _referenceWidth = width;
        _referenceHeight = height;
        OnPropertyChanged(nameof(ReferenceDuration));
        OnPropertyChanged(nameof(ReferenceVideoDurationLabel));
        OnPropertyChanged(nameof(ReferenceVideoMetaLabel));
    }

    /// <summary>
    /// A blank path resets the label to its default whatever label was passed in, and the analysis
    /// identity warnings are recomputed.
    /// </summary>
    public void SetIdentity(string? path, string label)
    {
        IdentityImagePath = path;
        IdentityLabel = string.IsNullOrWhiteSpace(path) ? "未指定（由分析从素材池识别）" : label;
        OnPropertyChanged(nameof(HasIdentity));
        OnPropertyChanged(nameof(IdentitySummary));
        OnPropertyChanged(nameof(IdentityActionLabel));
        OnPropertyChanged(nameof(CanAnalyze));
        RaiseAnalysisIdentity();
    }

    public void ClearIdentity()
    {
        SetIdentity(null, string.Empty);
    }

    /// <summary>
    /// Setting IsAnalyzing already disables analysis and generation through the raised properties.
    /// </summary>
    public void BeginAnalysis()
    {
        IsAnalyzing = true;
        AnalysisBadgeText = "分析中";
        AnalysisSummary = "正在读取参考片结构…";
    }

    public void SetAnalysisStatus(string text)
    {
        if (!string.IsNullOrWhiteSpace(text))
        {
            AnalysisSummary = text;
        }
    }

    /// <summary>
    /// CanAnalyze is raised again in case the flag was already off and its setter raised nothing.
    /// </summary>
    public void FailAnalysis(string message)
    {
        IsAnalyzing = false;
        AnalysisBadgeText = "分析失败";
        AnalysisSummary = string.IsNullOrWhiteSpace(message) ? "分析失败，请重试。" : message;
        OnPropertyChanged(nameof(CanAnalyze));
    }

    /// <summary>
    /// Set only by ApplyPlan and cleared by the resets; it keys both persistence and which history
    /// jobs count as belonging to this analysis.
    /// </summary>
    public string? AnalysisDirectory { get; private set; }
    public string? IdentityDescriptionJson { get; private set; }

    /// <summary>
    /// Matches each plan subject to a user subject, first through the subject owning one of its
    /// analysis image numbers, then through its 1-based slot position. Each user subject is matched
    /// at most once and unmatched plan subjects are ignored. Matched ones take the plan's segment
    /// indexes and fill in description and label only where blank.
    /// </summary>
    private void ApplyPlanSubjects(IReadOnlyList<LongVideoIntentSubject> planSubjects)
    {
        var mapped = new HashSet<LongVideoSubjectItem>();
        foreach (var planSubject in planSubjects)
        {
            var item = planSubject.ImageNumbers
                .Select(number => SubjectForAnalysisNumber(number, _analysisIdentityIncluded))
                .FirstOrDefault(candidate => candidate is not null && !mapped.Contains(candidate));
            if (item is null)
            {
                var index = planSubject.Slot - 1;
                if (index >= 0 && index < Subjects.Count && !mapped.Contains(Subjects[index]))
                {
                    item = Subjects[index];
                }
            }
            if (item is not null)
            {
                mapped.Add(item);
                item.SegmentIndexes = planSubject.SegmentIndexes.ToList();
                if (string.IsNullOrWhiteSpace(item.Description) && !string.IsNullOrWhiteSpace(planSubject.Description))
                {
                    item.Description = planSubject.Description;
                }
                if (string.IsNullOrWhiteSpace(item.Label) && !string.IsNullOrWhiteSpace(planSubject.Label))
                {
                    item.Label = planSubject.Label;
                }
            }
        }
        OnPropertyChanged(nameof(AnalysisSubjects));
    }

    /// <summary>
    /// Order matters here: the identity-included flag must be set before subject mapping and path
    /// lookups, which number images from it, and segments must exist before RestoreGenerationState
    /// overlays saved state on them.
    /// </summary>
    public void ApplyPlan(LongVideoIntentPlan plan, bool identityIncludedAtAnalysis = false, string? analysisIdentityPath = null, string? analysisDirectory = null)
    {
        IsAnalyzing = false;
        AnalysisDirectory = analysisDirectory;
        IdentityDescriptionJson = plan.IdentityJson;
        _segmentsEdited = false;
        ApplyFinalOutput(null);
        _analysisIdentityNumber = plan.IdentityImageNumber;
        _analysisIdentityIncluded = identityIncludedAtAnalysis;
        _analysisSubjects = plan.Subjects;
        ApplyPlanSubjects(plan.Subjects);
        // When the identity was sent with the analysis the caller's path is used; otherwise the
        // plan's number is resolved through the pool, for example number 5 to Images[1] in the
        // numbering shown at AnalysisPathForNumber.
        _analysisIdentityPath = identityIncludedAtAnalysis ? analysisIdentityPath : AnalysisPathForNumber(plan.IdentityImageNumber, identityIncludedAtAnalysis);
        // If the user had no identity and the analysis picked one from the pool, that image
        // becomes the current identity, labelled with its number.
        if (!identityIncludedAtAnalysis && string.IsNullOrWhiteSpace(IdentityImagePath) && !string.IsNullOrWhiteSpace(_analysisIdentityPath))
        {
            SetIdentity(_analysisIdentityPath, $"分析自动选择（@Image{plan.IdentityImageNumber}）");
        }
        Segments.Clear();
        foreach (var segment in plan.Segments)
        {
            var lookNumbers = plan.LookImages.TryGetValue(segment.Look, out var value) ? value : Array.Empty<int>();
            var productNumbers = plan.LookProductImages.TryGetValue(segment.Look, out var productValue) ? productValue : Array.Empty<int>();
            // Supplied images are complete-look images plus product images without duplicates;
            // paths that cannot be resolved are dropped while their numbers stay.
            var suppliedNumbers = lookNumbers.Concat(productNumbers).Distinct().ToList();
            var suppliedPaths = suppliedNumbers
                .Select(number => AnalysisPathForNumber(number, identityIncludedAtAnalysis))
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .Select(path => path!)
                .ToList();
            // Product-only means the look has product images but no complete-look image.
            var productOnly = lookNumbers.Count == 0 && productNumbers.Count > 0;
            var subLook = new LongVideoSubLook
            {
                Look = segment.Look,
                Start = segment.Start,
                End = segment.End,
                ImageNumbers = suppliedNumbers,
                ImagePaths = suppliedPaths,
                IsProductOnly = productOnly
            };
            var item = new LongVideoSegmentItem(
                segment,
                suppliedNumbers,
                suppliedPaths,
                productOnly,
                _analysisIdentityPath,
                new[] { subLook },
                BuildPlanInventory(plan, suppliedNumbers, lookNumbers));
            item.PropertyChanged += OnSegmentChanged;
            Segments.Add(item);
        }
        RestoreGenerationState();
        for (var i = 0; i < Images.Count; i++)
        {
            var number = AnalysisPoolImageNumber(i, identityIncludedAtAnalysis);
            // Tiles are labelled from the plan's image roles by analysis number; a tile the plan
            // did not mention gets the pending label.
            Images[i].Role = plan.ImageRoles.TryGetValue(number, out var role) ? LongVideoSegmentItem.RoleLabel(role) : "待分析";
        }
        IsGenerating = false;
        GenerationStatus = "";
        AnalysisBadgeText = "已分析";
        AnalysisSummary = plan.Summary;
        OnPropertyChanged(nameof(SelectedImageRole));
        OnPropertyChanged(nameof(HasPlan));
        OnPropertyChanged(nameof(SegmentCountLabel));
        OnPropertyChanged(nameof(PlanSummary));
        OnPropertyChanged(nameof(TotalLookCount));
        OnPropertyChanged(nameof(SuppliedLookCount));
        OnPropertyChanged(nameof(HasMissingLook));
        OnPropertyChanged(nameof(LookWarningText));
        OnPropertyChanged(nameof(PromptStatusLabel));
        OnPropertyChanged(nameof(CanGenerate));
        OnPropertyChanged(nameof(GenerateButtonText));
        OnPropertyChanged(nameof(GenerationStatus));
        RaiseAnalysisIdentity();
        OnPropertyChanged(nameof(CanAnalyze));
        // Saved after restore so the merged result of fresh plan and saved state is written back
        // at once.
        SaveGenerationState();
    }

    public void SetAccessoriesSummary(string label) => AccessoriesLabel = label;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Minutes are total minutes, so 75 seconds gives 01:15 and 3725 seconds gives 62:05.
    /// </summary>
    private static string FormatDuration(TimeSpan value) => $"{(int)value.TotalMinutes:00}:{value.Seconds:00}";

    /// <summary>
    /// The caller's member name is filled in when no name is passed, which is how the setters raise
    /// their own property.
    /// </summary>
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
