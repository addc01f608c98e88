/*
 * Connects the long-video workspace control to the composer page. It subscribes to the control's
 * events, quotes a video price and routes image picks into the workspace project. It also tears
 * down analysis and generation state when the reference video is replaced or the project is
 * cleared, and it starts retries and final stitching. The remaining static helpers decide whether
 * an analyzed prompt still matches a segment's inputs, and they renumber plan image references to
 * the order in which images were submitted for a job. Fields shared across these methods hold the
 * pending price request, the active image sink, the analysis version and cancellation, and the
 * current generation session.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    /// <summary>
    /// Each handler is removed before it is added, so calling this hook more than once leaves
    /// exactly one subscription per event instead of firing handlers twice.
    /// </summary>
    private void HookLongVideoWorkspace()
    {
        LongVideoWorkspaceControl.Settings = ShootingSettings;
        LongVideoWorkspaceControl.ResolutionChanged -= OnLongVideoResolutionChanged;
        LongVideoWorkspaceControl.ResolutionChanged += OnLongVideoResolutionChanged;
        // Fire-and-forget: the price arrives later and is applied only if no newer refresh has
        // replaced it.
        _ = RefreshLongVideoPriceAsync();
        LongVideoWorkspaceControl.ConfigureAccessoriesRequested -= OnLongVideoConfigureAccessories;
        LongVideoWorkspaceControl.ConfigureAccessoriesRequested += OnLongVideoConfigureAccessories;
        LongVideoWorkspaceControl.CatalogImagesRequested -= OnLongVideoCatalogImages;
        LongVideoWorkspaceControl.CatalogImagesRequested += OnLongVideoCatalogImages;
        LongVideoWorkspaceControl.AccessoryCenterRequested -= OnLongVideoAccessoryCenter;
        LongVideoWorkspaceControl.AccessoryCenterRequested += OnLongVideoAccessoryCenter;
        LongVideoWorkspaceControl.AnalyzeRequested -= OnLongVideoAnalyze;
        LongVideoWorkspaceControl.AnalyzeRequested += OnLongVideoAnalyze;
        LongVideoWorkspaceControl.LoadLastAnalysisRequested -= OnLongVideoLoadLastAnalysis;
        LongVideoWorkspaceControl.LoadLastAnalysisRequested += OnLongVideoLoadLastAnalysis;
        LongVideoWorkspaceControl.GenerateRequested -= OnLongVideoGenerate;
        LongVideoWorkspaceControl.GenerateRequested += OnLongVideoGenerate;
        LongVideoWorkspaceControl.RetrySegmentRequested -= OnLongVideoRetrySegment;
        LongVideoWorkspaceControl.RetrySegmentRequested += OnLongVideoRetrySegment;
        LongVideoWorkspaceControl.ReferenceVideoReplacing -= OnLongVideoReferenceVideoReplacing;
        LongVideoWorkspaceControl.ReferenceVideoReplacing += OnLongVideoReferenceVideoReplacing;
        LongVideoWorkspaceControl.ProjectClearing -= OnLongVideoProjectClearing;
        LongVideoWorkspaceControl.ProjectClearing += OnLongVideoProjectClearing;
        LongVideoWorkspaceControl.RebuildFinalRequested -= OnLongVideoRebuildFinal;
        LongVideoWorkspaceControl.RebuildFinalRequested += OnLongVideoRebuildFinal;
        LongVideoWorkspaceControl.NarrationRequested -= OnLongVideoNarration;
        LongVideoWorkspaceControl.NarrationRequested += OnLongVideoNarration;
        LongVideoWorkspaceControl.RegenerateSegmentRequested -= OnLongVideoRegenerateSegment;
        LongVideoWorkspaceControl.RegenerateSegmentRequested += OnLongVideoRegenerateSegment;
        UpdateLongVideoAccessoriesSummary();
    }
    private void OnLongVideoResolutionChanged(object? sender, EventArgs e)
        => _ = RefreshLongVideoPriceAsync();

    private async Task RefreshLongVideoPriceAsync()
    {
        // Cancelling the previous request means a slow older quote cannot overwrite a newer one;
        // the new source also times out on its own after 15 seconds.
        _longVideoPriceCts?.Cancel();
        var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
        _longVideoPriceCts = cts;
        try
        {
            var settings = Services.Settings;
            var resolution = QualityTiers.NormalizeVideo(settings.DefaultVideoResolution);
            // Priced as the composer's video batch is, by the cloud's video quote (here of one second
            // of output), for the provider and resolution the segments are queued with.
            var quote = await new CloudVideoWorkflowClient(Services.HttpClient, () => Services.Settings, t => Services.Logger.Write(t))
                .SendAsync(HttpMethod.Post, "quote", new { outputSeconds = 1, providerId = settings.ActiveProviderId, resolution }, cts.Token);
            // Only the integer "videoCent" of the response is kept, and a missing provider id
            // becomes an empty string.
            var price = new UnitPrice(settings.ActiveProviderId ?? "", "", false, 0, quote.GetProperty("videoCent").GetInt32());
            // A refresh started after this one has cancelled this token, so its stale quote is
            // dropped here even if the request itself finished.
            if (!cts.IsCancellationRequested)
                LongVideoWorkspaceControl.Project.SetVideoPrice(price);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Services.Logger.Write("长视频查价失败：" + ex.Message); }
    }

    private void OnLongVideoConfigureAccessories(object? sender, EventArgs e)
        => _ = ConfigureLongVideoAccessoriesAsync();

    private void OnLongVideoCatalogImages(object? sender, EventArgs e)
        => _ = PickLongVideoCatalogAsync();

    private void OnLongVideoAccessoryCenter(object? sender, EventArgs e)
        => _ = PickLongVideoAccessoryCenterAsync();
    private async Task PickLongVideoCatalogAsync()
    {
        // The non-null sink doubles as a busy flag shared with the accessory-center pick, so a
        // second click while either picker is open is ignored.
        if (_longVideoImageSink is not null) return;
        _longVideoImageSink = paths => LongVideoWorkspaceControl.Project.AddImages(paths);
        // The finally clears the sink even when the picker throws, otherwise every later pick
        // would return at the guard above.
        try { await PickCatalogImagesAsync(false, false); }
        finally { _longVideoImageSink = null; }
    }

    private async Task PickLongVideoAccessoryCenterAsync()
    {
        if (_longVideoImageSink is not null) return;
        _longVideoImageSink = paths => LongVideoWorkspaceControl.Project.AddImages(paths);
        try { await PickMyAccessoriesAsync(); }
        finally { _longVideoImageSink = null; }
    }

    private void OnLongVideoLoadLastAnalysis(object? sender, EventArgs e) => _ = LoadLongVideoLastAnalysisAsync();

    /// <summary>
    /// Builds one history row for a saved analysis and stores the snapshot in Tag so a selected row
    /// can be mapped back to it.
    /// </summary>
    private static ListViewItem BuildAnalysisRow(LongVideoAnalysisSnapshot snapshot)
    {
        var state = LongVideoGenerationStore.Load(snapshot.Directory);
        // A segment counts as done only if its recorded output file still exists on disk, so
        // deleted clips lower the count.
        var completed = state.Segments.Count(segment =>
            !string.IsNullOrWhiteSpace(segment.OutputPath) && File.Exists(segment.OutputPath!));
        var referenceName = string.IsNullOrWhiteSpace(snapshot.Project.ReferenceVideoPath)
            ? "参考视频未记录" : Path.GetFileName(snapshot.Project.ReferenceVideoPath);
        // Negative plan durations are clamped to zero; e.g. 125 seconds renders as 02:05 in the
        // header line.
        var duration = TimeSpan.FromSeconds(Math.Max(0, snapshot.Plan.DurationSeconds));
        var panel = new StackPanel { Spacing = 2 };
        panel.Children.Add(new TextBlock
        {
            Text = $"{snapshot.CreatedAt:MM-dd HH:mm} · {snapshot.Plan.Segments.Count} 段 · {(int)duration.TotalMinutes:00}:{duration.Seconds:00}",
            FontSize = 13,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
        });
        panel.Children.Add(new TextBlock
        {
            Text = referenceName + " · 已生成 " + completed + "/" + snapshot.Plan.Segments.Count + " 段" +
                (!string.IsNullOrWhiteSpace(state.FinalOutputPath) && File.Exists(state.FinalOutputPath) ? " · 已有成片" : ""),
            FontSize = 11,
            Opacity = 0.7,
            TextTrimming = TextTrimming.CharacterEllipsis
        });
        return new ListViewItem { Content = panel, Tag = snapshot, Padding = new Thickness(10, 6, 10, 6) };
    }

    private void OnLongVideoAnalyze(object? sender, EventArgs e) => _ = AnalyzeLongVideoAsync();

    /// <summary>
    /// Unlike clearing the project, replacing the reference video keeps the accessory settings and
    /// only stops the running analysis and generation session.
    /// </summary>
    private void OnLongVideoReferenceVideoReplacing(object? sender, EventArgs e)
    {
        // The version counter is bumped before cancelling, giving the pending analysis a newer
        // number than the one it was started with.
        _longVideoAnalysisVersion++;
        // Cancel is wrapped because it throws ObjectDisposedException on a source that was already
        // disposed.
        try { _longVideoAnalysisCts?.Cancel(); } catch { }
        _longVideoAnalysisCts = null;
        var generation = _longVideoGeneration;
        if (generation is not null)
        {
            generation.Timer?.Stop();
            // The session is flagged completed and dropped after its timer stops, so ticks already
            // queued find it finished.
            generation.Completed = true;
            _longVideoGeneration = null;
        }
    }

    private void OnLongVideoProjectClearing(object? sender, EventArgs e)
    {
        _longVideoAnalysisVersion++;
        try { _longVideoAnalysisCts?.Cancel(); } catch { }
        _longVideoAnalysisCts = null;
        DetachLongVideoGenerationWatch();
        // Passing nulls resets both the built-in and the custom accessory removal before the
        // summary is redrawn.
        ViewModel.RestoreVideoAccessoryRemoval(null, null);
        UpdateLongVideoAccessoriesSummary();
    }

    private async Task ConfigureLongVideoAccessoriesAsync()
    {
        await ConfigureAccessoryRemovalAsync();
        UpdateLongVideoAccessoriesSummary();
    }

    private void UpdateLongVideoAccessoriesSummary()
    {
        var removed = ViewModel.CaptureVideoAccessoryRemoval();
        var custom = ViewModel.CaptureVideoAccessoryRemovalCustom();
        // Known accessories get display labels and any other enum value falls back to its name;
        // custom names follow. E.g. Hat plus custom "watch" gives "移除：帽子、watch".
        var names = removed.Select(kind => kind switch
        {
            VideoAccessory.Hat => "帽子",
            VideoAccessory.Glasses => "眼镜",
            VideoAccessory.Earrings => "耳饰",
            VideoAccessory.Necklace => "项链",
            VideoAccessory.Scarf => "围巾",
            VideoAccessory.Bag => "包",
            _ => kind.ToString()
        }).Concat(custom).ToArray();
        LongVideoWorkspaceControl.SetAccessoriesSummary(names.Length == 0
            ? "保留原片配饰"
            : "移除：" + string.Join("、", names));
    }

    private void OnLongVideoGenerate(object? sender, EventArgs e)
        => _ = StartLongVideoGenerationAsync();

    private void OnLongVideoRebuildFinal(object? sender, EventArgs e)
    {
        var project = LongVideoWorkspaceControl.Project;
        // Stitching needs at least one segment and a local clip for every segment.
        if (project.Segments.Count == 0 || project.Segments.Any(segment => !segment.HasGeneratedVideo))
        {
            _ = ShowLongVideoMessageAsync("重新拼接", "还有分段没有本地成片，不能拼接。");
            return;
        }
        var session = _longVideoGeneration;
        // A session that is already assembling blocks a second stitch of the same output.
        if (session is { Assembling: true }) return;
        if (string.IsNullOrWhiteSpace(project.ReferenceVideoPath) || !File.Exists(project.ReferenceVideoPath)) return;
        // The rebuild gets its own session named by local time, independent of any live generation
        // session.
        var generated = new LongVideoGenerationSession
        {
            Id = "rebuild-" + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture),
            Directory = project.AnalysisDirectory ?? "",
            AnalysisDirectory = project.AnalysisDirectory ?? "",
            ReferenceVideoPath = project.ReferenceVideoPath
        };
        FillSessionPlan(generated, project);
        // Assembling is set before the stitch starts so a repeat click sees it through the check
        // above only when this session is stored as current.
        generated.Assembling = true;
        _ = StitchLongVideoAsync(project, generated, true);
    }

    /// <summary>
    /// Async void because it is an event handler; exceptions from the awaited dialog are not
    /// observed by a caller.
    /// </summary>
    private async void OnLongVideoRetrySegment(object? sender, int index)
    {
        var project = LongVideoWorkspaceControl.Project;
        if (project.IsSubmittingSegments)
        {
            await ShowLongVideoMessageAsync("重试这一段", "正在准备/提交选中分段，请等这一轮结束再操作。");
            return;
        }
        // Segments are matched by their Index property, not by list position.
        var target = project.Segments.FirstOrDefault(item => item.Index == index);
        if (target is null || !target.CanRetry) return;
        var session = _longVideoGeneration;
        // Old jobs for this index are dropped from a still-running session before the segment is
        // submitted again.
        if (session is not null && !session.Completed)
            session.Jobs.RemoveAll(job => job.Index == index);
        // Exactly the target segment is left selected when generation starts.
        foreach (var segment in project.Segments)
            segment.IsSelected = ReferenceEquals(segment, target);
        _ = StartLongVideoGenerationAsync();
    }

    /// <summary>
    /// Returns the prompt to reuse and whether it came from the plan. An analyzed prompt wins only
    /// while its stored signature equals the current one. Otherwise an unedited plan prompt is
    /// used, and if neither applies the result is (null, false).
    /// </summary>
    private static System.ValueTuple<string, bool> ResolveSegmentAuthoredPrompt(AIVideoStudio.App.Controls.LongVideoSegmentItem segment, string signature)
    {
        if (!string.IsNullOrWhiteSpace(segment.AnalyzedPrompt) &&
            string.Equals(segment.AnalyzedSignature, signature, StringComparison.Ordinal))
            return (segment.AnalyzedPrompt, false);
        if (!segment.IsPlanEdited && !string.IsNullOrWhiteSpace(segment.PlanPrompt))
            return (segment.PlanPrompt, true);
        return (null, false);
    }

    /// <summary>
    /// Maps plan image numbers to 1-based positions in the job's submitted image list; plan numbers
    /// whose image was not submitted are left out.
    /// </summary>
    private static Dictionary<int, int> PlanToExecutionImageMap(
        LongVideoSegmentItem segment, LongVideoWorkspaceViewModel project, JobRecord record)
    {
        var submitted = ReviewedVideoExecution.SubmittedImages(record, null).ToList();
        var map = new Dictionary<int, int>();
        // The identity image is plan image 1 when the analysis included it.
        if (project.AnalysisIdentityIncluded && !string.IsNullOrWhiteSpace(project.IdentityImagePath))
        {
            var number = numberOf(project.IdentityImagePath);
            if (number > 0) map[1] = number;
        }
        foreach (var subject in project.AnalysisSubjects)
            foreach (var number in subject.ImageNumbers)
            {
                var mapped = numberOf(project.AnalysisPathForNumber(number, project.AnalysisIdentityIncluded));
                if (mapped > 0) map[number] = mapped;
            }
        var planNumbers = segment.SuppliedImageNumbers;
        var planPaths = segment.SuppliedImagePaths;
        // Pairs numbers and paths up to the shorter list; these entries run last and overwrite
        // earlier mappings for the same number. E.g. submitted [a, b, c] and supplied 4 → c give
        // map[4] = 3.
        for (var i = 0; i < planNumbers.Count && i < planPaths.Count; i++)
        {
            var mapped = numberOf(planPaths[i]);
            if (mapped > 0) map[planNumbers[i]] = mapped;
        }
        return map;

        // FindIndex returns -1 when absent, so this yields 0 for a missing path, which every
        // caller skips.
        int numberOf(string path) => submitted.FindIndex(item => SameFullPath(item, path)) + 1;
    }

    /// <summary>
    /// Blank paths never match; otherwise full paths are compared ignoring case.
    /// </summary>
    private static bool SameFullPath(string left, string right)
    {
        if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right)) return false;
        try { return string.Equals(Path.GetFullPath(left), Path.GetFullPath(right), StringComparison.OrdinalIgnoreCase); }
        catch { return string.Equals(left, right, StringComparison.OrdinalIgnoreCase); }
    }

    private static string RemapImageReferences(string text, IReadOnlyDictionary<int, int> map)
        => Regex.Replace(text, @"@Image\s*(\d+)", match =>
            int.TryParse(match.Groups[1].Value, out var number) && map.TryGetValue(number, out var mapped)
                ? "@Image" + mapped : match.Value);

    /// <summary>
    /// Rewrites the inventory's source image numbers through the map. Anything that is not a JSON
    /// array, or cannot be parsed, yields an empty string.
    /// </summary>
    private static string RemapSegmentInventory(string json, IReadOnlyDictionary<int, int> map)
    {
        if (string.IsNullOrWhiteSpace(json)) return "";
        try
        {
            using var document = JsonDocument.Parse(json);
            if (document.RootElement.ValueKind != JsonValueKind.Array) return "";
            var entries = new List<object>();
            foreach (var item in document.RootElement.EnumerateArray())
            {
                if (item.ValueKind != JsonValueKind.Object) continue;
                var position = item.TryGetProperty("position", out var positionElement)
                    && positionElement.ValueKind == JsonValueKind.String
                    ? positionElement.GetString() ?? "" : "";
                // A missing or non-string mode defaults to "replace".
                var mode = item.TryGetProperty("mode", out var modeElement)
                    && modeElement.ValueKind == JsonValueKind.String
                    ? modeElement.GetString() ?? "replace" : "replace";
                var numbers = new List<int>();
                if (item.TryGetProperty("source_images", out var sourceElement)
                    && sourceElement.ValueKind == JsonValueKind.Array)
                    foreach (var number in sourceElement.EnumerateArray())
                    {
                        // Numbers without a mapping are dropped, as are duplicates after mapping,
                        // e.g. [2, 5, 2] with {2: 1} gives [1].
                        if (number.TryGetInt32(out var original) && map.TryGetValue(original, out var mapped)
                            && !numbers.Contains(mapped))
                            numbers.Add(mapped);
                    }
                // An entry survives only with a non-empty position and at least one mapped image.
                if (position.Length > 0 && numbers.Count > 0)
                    entries.Add(new
                    {
                        position,
                        source_images = numbers,
                        mode
                    });
            }
            // The anonymous type serializes as position, source_images, mode; an empty result is
            // "" rather than "[]".
            return entries.Count == 0 ? "" : JsonSerializer.Serialize(entries);
        }
        catch (JsonException) { return ""; }
    }

    /// <summary>
    /// Hashes every input that shapes a segment's prompt, so any change yields a different
    /// signature and invalidates the analyzed prompt in ResolveSegmentAuthoredPrompt.
    /// </summary>
    private string LongVideoSegmentSignature(
        LongVideoSegmentItem segment, LongVideoWorkspaceViewModel project)
    {
        var text = new StringBuilder();
        // Invariant culture keeps the text identical across locales. "0.###" rounds to three
        // decimals, e.g. 1.23456 becomes "1.235", so smaller changes leave the signature
        // unchanged.
        text.Append(segment.Look).Append('|')
            .Append(segment.Start.ToString("0.###", CultureInfo.InvariantCulture)).Append('|')
            .Append(segment.End.ToString("0.###", CultureInfo.InvariantCulture)).Append('|')
            .Append(segment.GenerateSeconds.ToString("0.###", CultureInfo.InvariantCulture)).Append('|')
            .Append(segment.IsProductOnly ? 'p' : 'c').Append(segment.IsMerged ? 'm' : 's').Append('|')
            .Append(string.Join(",", segment.SuppliedImageNumbers)).Append('|')
            .Append(string.Join(";", segment.SuppliedImagePaths)).Append('|')
            .Append(project.IdentityImagePath ?? "").Append('|')
            .Append(string.Join(";", project.Subjects.Select(subject =>
                $"{subject.Id}:{subject.Kind}:{subject.Label}:{string.Join(",", subject.ImagePaths)}:{string.Join(",", subject.SegmentIndexes)}")))
            .Append('|').Append(project.BackgroundImagePath ?? "")
            .Append('|').Append(string.Join(",", ViewModel.CaptureVideoAccessoryRemoval()))
            .Append('|').Append(string.Join(",", ViewModel.CaptureVideoAccessoryRemovalCustom()));
        // SHA-256 rendered as 64 lowercase hex characters.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text.ToString()))).ToLowerInvariant();
    }

    /// <summary>
    /// Converts every workspace subject to its model and lets the routing helper choose those that
    /// apply to this segment's Index.
    /// </summary>
    private static IReadOnlyList<JobSubject> ActiveSubjects(LongVideoWorkspaceViewModel project, LongVideoSegmentItem segment)
        => LongVideoSubjectRouting.ActiveForSegment(project.Subjects.Select(subject => subject.ToModel()), segment.Index);
}
