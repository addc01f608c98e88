using System.Net.Http.Json;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Video;

[Collection("DataFolder")]
public sealed class LongVideoTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-long-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// Each segment is submitted and followed to its video as the composer does, its result kept in
    /// the analysis folder's generation store; generating one segment again continues its request
    /// chain and replaces only that segment's video.
    /// </summary>
    [Fact]
    public async Task SegmentsAreGeneratedRecordedAndOneIsGeneratedAgain()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var settings = SettingsStore.Load();
        settings.CloudBaseUrl = standIn.BaseUrl;
        settings.CloudAccountToken = "token-a";
        SettingsStore.Save(settings);
        var reference = await TestMedia.VideoAsync(_folder, 12);
        // The segments are given out of time order. The plan returns them sorted, so index 1 is
        // 0–6 s with look1 and index 2 is 6–12 s with look2, which is the order checked after
        // reload.
        var plan = LongVideoIntentPlan.Parse("""{"segments":[{"start":6,"end":12,"look":"look2"},{"start":0,"end":6,"look":"look1"}]}""");
        var analysis = Path.Combine(_folder, "analysis");
        var service = new LongVideoGenerationService();

        async Task<LongVideoSegmentGeneration> GenerateAsync(LongVideoIntentSegment segment)
        {
            // The clip is named from the zero-padded index, so segment 1 gives segment-001.mp4.
            var clip = Path.Combine(_folder, $"segment-{segment.Index:000}.mp4");
            // ffmpeg seeks to the segment start and copies its length. For segment 2 this is -ss 6
            // -t 6.
            await BundledFfmpeg.RunAsync(BundledFfmpeg.Locate()!, ["-y", "-ss", $"{segment.Start}", "-i", reference, "-t", $"{segment.End - segment.Start}", clip], CancellationToken.None);
            // WaitForCompletion makes the call return only after the video is ready, so Status and
            // OutputPath can be checked at once.
            var submission = await service.GenerateAsync(clip, "保持动作", "session-" + segment.Index, Path.Combine(_folder, "render"),
                GenerateWithReferenceAudio: true, PrepareReferenceVideo: true, WaitForCompletion: true, CancellationToken: CancellationToken.None);
            Assert.Equal("succeeded", submission.Status);
            // A precision of 0 compares the rounded seconds, so the cut clip only has to be about
            // 6 s long.
            Assert.Equal(segment.End - segment.Start, submission.LocalSegmentSeconds, 0);
            return new LongVideoSegmentGeneration
            {
                Index = segment.Index, Look = segment.Look, JobId = submission.LastRequestId, OutputPath = submission.OutputPath,
                Status = "完成", Start = segment.Start, End = segment.End, GenerateSeconds = segment.GenerateSeconds,
            };
        }

        // The pet is routed only to segment 2, which the two ActiveForSegment checks below confirm
        // after the store round-trip.
        var pet = new JobSubject { Kind = "pet", Label = "小狗", ImagePaths = [reference], SegmentIndexes = [2] };
        var state = new LongVideoGenerationState { Subjects = [pet] };
        foreach (var segment in plan.Segments) state.Segments.Add(await GenerateAsync(segment));
        LongVideoGenerationStore.Save(analysis, state);

        var saved = LongVideoGenerationStore.Load(analysis);
        Assert.Equal(["look1", "look2"], saved.Segments.Select(segment => segment.Look));
        Assert.Empty(LongVideoSubjectRouting.ActiveForSegment(saved.Subjects, 1));
        Assert.Equal("小狗", Assert.Single(LongVideoSubjectRouting.ActiveForSegment(saved.Subjects, 2)).Label);
        Assert.All(saved.Segments, segment => Assert.Equal(6, MediaProbe.Probe(segment.OutputPath!).DurationSeconds, 0));

        // Index 1 of the list is the second segment (6–12 s, look2), the same one as
        // plan.Segments[1] regenerated below.
        var first = saved.Segments[1].JobId;
        saved.Segments[1] = await GenerateAsync(plan.Segments[1]);
        LongVideoGenerationStore.Save(analysis, saved);
        var again = LongVideoGenerationStore.Load(analysis);
        Assert.NotEqual(first, again.Segments[1].JobId);
        // state still holds the objects from before the reload, so its second output path is the
        // old video.
        Assert.NotEqual(state.Segments[1].OutputPath, again.Segments[1].OutputPath);
        Assert.Equal(state.Segments[0].OutputPath, again.Segments[0].OutputPath);
        // A folder with no saved state loads as an empty state instead of failing.
        Assert.Empty(LongVideoGenerationStore.Load(Path.Combine(_folder, "none")).Segments);
    }

    /// <summary>
    /// The reference video and its numbered images go to the paid whole-video analysis; its plan is
    /// kept in the analysis folder with the inputs, and the newest analysis of the video is restored.
    /// </summary>
    [Fact]
    public async Task ReferenceVideoIsAnalysedIntoAPlanThatIsSavedAndRestored()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var signIn = await Account.AccountTests.RegisterAsync(standIn, "long@example.com");
        var settings = SettingsStore.Load();
        settings.CloudBaseUrl = standIn.BaseUrl;
        CloudIdentity.ApplyMainAccount(settings, signIn.Token, "long@example.com");
        SettingsStore.Save(settings);
        using var http = new HttpClient();
        (await http.PostAsync(standIn.BaseUrl + "api/test/balance", JsonContent.Create(new { email = "long@example.com", balanceCent = 1000 }))).EnsureSuccessStatusCode();
        var reference = await TestMedia.VideoAsync(_folder, 12);
        var images = new[] { "identity.jpg", "look-a.jpg", "look-b.jpg" }.Select(name => Path.Combine(_folder, name)).ToList();
        foreach (var image in images)
            await BundledFfmpeg.RunAsync(BundledFfmpeg.Locate()!, ["-y", "-f", "lavfi", "-i", "color=c=gray:s=64x96", "-frames:v", "1", image], CancellationToken.None);
        // Roles line up with the images by position. The first is the identity portrait, and the
        // other two are left for the analysis to classify.
        string[] roles = ["explicit identity portrait; face and hair only; not a look", "supplied reference image; role unknown; classify by content", "supplied reference image; role unknown; classify by content"];
        // The settings are read through a closure, so the account applied above is what billing
        // uses.
        var billing = new CloudBillingClient(http, () => settings, null);
        var preparation = new JointVideoPreparation(http, billing, new FfmpegVideoFrameSource(BundledFfmpeg.Locate()!), null);
        // Saved where the composer's analysis puts it, and found where its "load last analysis" looks.
        var root = AppPaths.LongVideoAnalysesDirectory();
        // The folder is named by local time under the app root, and the restore from root below
        // finds it there.
        var directory = Path.Combine(AppPaths.RootDirectory, "long-video-analysis", DateTime.Now.ToString("yyyyMMdd-HHmmss"));

        var option = (await billing.GetAnalysisOptionsAsync(CancellationToken.None)).ResolveWholeVideo()!;
        // Builds the prompt for three images with identity included, plus a hat accessory and one
        // extra item. The checks show that images 2 and 3 are called supplied and that both items
        // appear joined in the text.
        var prompt = LongVideoIntentPrompt.Build(3, true, [VideoAccessory.Hat], ["胸针"], 0, []);
        Assert.Contains("@Image2 to @Image3 are supplied", prompt);
        Assert.Contains("帽子、胸针", prompt);
        var result = await preparation.PrepareAsync(reference, option, images, roles, prompt, directory, CancellationToken.None);
        var plan = LongVideoIntentPlan.Parse(result.Plan.RawJson);
        // The 12 s reference is charged at 20 cents a second here, giving 12 × 20 = 240 cents.
        Assert.Equal(12 * 20, result.ChargedCent);
        Assert.Equal([(0d, 6d, "look1"), (6d, 12d, "look2")], plan.Segments.Select(segment => (segment.Start, segment.End, segment.Look)));
        Assert.Equal(1, plan.IdentityImageNumber);
        Assert.Equal([2], plan.LookImages["look1"]);
        Assert.Equal("identity", plan.ImageRoles[1]);

        // The identity portrait is stored apart from the look images, so the project's ImagePaths
        // holds only images[1..].
        LongVideoAnalysisStore.SaveProject(directory, new LongVideoAnalysisProject { ReferenceVideoPath = reference, IdentityImagePath = images[0], IdentityIncluded = true, ImagePaths = images[1..] });
        // A trailing separator and a change of case still count as the same analysis folder.
        Assert.True(LongVideoAnalysisStore.SameAnalysisDirectory(directory + Path.DirectorySeparatorChar, directory.ToUpperInvariant()));
        var restored = LongVideoAnalysisStore.TryRestoreAnalysis(root, reference);
        Assert.NotNull(restored);
        Assert.Equal(directory, restored.Directory);
        Assert.Equal(images[1..], restored.Project.ImagePaths);
        Assert.Equal(2, restored.Plan.Segments.Count);
        // Restoring is keyed by the reference video, so a different path finds nothing.
        Assert.Null(LongVideoAnalysisStore.TryRestoreAnalysis(root, Path.Combine(_folder, "other.mp4")));
        // This folder lies under the app's data root, not _folder, so Dispose would not remove it.
        Directory.Delete(directory, true);
    }

    [Fact]
    public void PlanIsReadFromTheAnalysisAnswer()
    {
        // The answer has prose and a fenced json block around the object, and Parse still reads
        // the plan from it.
        var plan = LongVideoIntentPlan.Parse("""
            分析如下：
            ```json
            {"summary":"两段","identity":{"image":1,"hair":"短发"},
             "images":[{"image":2,"role":"complete_look","look":"A","position":"full_body"},{"image":3,"role":"product_front","look":"a"},{"image":4,"role":"unused"}],
             "subjects":[{"label":"小狗","images":[5],"segments":[2,2]}],
             "segments":[{"start":20,"end":40,"look":"a"},{"start":0,"end":20,"look":"A","generateSeconds":8},{"start":5,"end":5}]}
            ```
            """);

        // Duration is the latest segment end, 40. For the call lengths, 0–20 keeps its own 8 s,
        // 20–40 is 20 s and is cut to 15, and the 5–5 range is empty and dropped.
        Assert.Equal(40, plan.DurationSeconds);
        Assert.Equal(1, plan.IdentityImageNumber);
        Assert.Contains("短发", plan.IdentityJson);
        // Segments come in time order, numbered from 1; an empty range is dropped and a call makes at most 15 s.
        Assert.Equal([(1, 0d, 8d), (2, 20d, 15d)], plan.Segments.Select(segment => (segment.Index, segment.Start, segment.GenerateSeconds)));
        // Looks are matched without regard to case.
        Assert.Equal([2], plan.LookImages["a"]);
        // The product image belongs to look "a" but is found under "A".
        Assert.Equal([3], plan.LookProductImages["A"]);
        Assert.Equal("full_body", plan.ImagePositions[2]);
        Assert.Equal("unused", plan.ImageRoles[4]);
        var subject = Assert.Single(plan.Subjects);
        // The subject gets slot 1, and its duplicated segment 2 is kept once.
        Assert.Equal((1, "小狗"), (subject.Slot, subject.Label));
        Assert.Equal([2], subject.SegmentIndexes);
        // A plan with no segments is rejected with InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => LongVideoIntentPlan.Parse("""{"segments":[]}"""));
    }
}
