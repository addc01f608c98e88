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
        var plan = LongVideoIntentPlan.Parse("""{"segments":[{"start":6,"end":12,"look":"look2"},{"start":0,"end":6,"look":"look1"}]}""");
        var analysis = Path.Combine(_folder, "analysis");
        var service = new LongVideoGenerationService();

        async Task<LongVideoSegmentGeneration> GenerateAsync(LongVideoIntentSegment segment)
        {
            var clip = Path.Combine(_folder, $"segment-{segment.Index:000}.mp4");
            await BundledFfmpeg.RunAsync(BundledFfmpeg.Locate()!, ["-y", "-ss", $"{segment.Start}", "-i", reference, "-t", $"{segment.End - segment.Start}", clip], CancellationToken.None);
            var submission = await service.GenerateAsync(clip, "保持动作", "session-" + segment.Index, Path.Combine(_folder, "render"),
                GenerateWithReferenceAudio: true, PrepareReferenceVideo: true, WaitForCompletion: true, CancellationToken: CancellationToken.None);
            Assert.Equal("succeeded", submission.Status);
            Assert.Equal(segment.End - segment.Start, submission.LocalSegmentSeconds, 0);
            return new LongVideoSegmentGeneration
            {
                Index = segment.Index, Look = segment.Look, JobId = submission.LastRequestId, OutputPath = submission.OutputPath,
                Status = "完成", Start = segment.Start, End = segment.End, GenerateSeconds = segment.GenerateSeconds,
            };
        }

        var state = new LongVideoGenerationState();
        foreach (var segment in plan.Segments) state.Segments.Add(await GenerateAsync(segment));
        LongVideoGenerationStore.Save(analysis, state);

        var saved = LongVideoGenerationStore.Load(analysis);
        Assert.Equal(["look1", "look2"], saved.Segments.Select(segment => segment.Look));
        Assert.All(saved.Segments, segment => Assert.Equal(6, MediaProbe.Probe(segment.OutputPath!).DurationSeconds, 0));

        var first = saved.Segments[1].JobId;
        saved.Segments[1] = await GenerateAsync(plan.Segments[1]);
        LongVideoGenerationStore.Save(analysis, saved);
        var again = LongVideoGenerationStore.Load(analysis);
        Assert.NotEqual(first, again.Segments[1].JobId);
        Assert.NotEqual(state.Segments[1].OutputPath, again.Segments[1].OutputPath);
        Assert.Equal(state.Segments[0].OutputPath, again.Segments[0].OutputPath);
        Assert.Empty(LongVideoGenerationStore.Load(Path.Combine(_folder, "none")).Segments);
    }

    [Fact]
    public void PlanIsReadFromTheAnalysisAnswer()
    {
        var plan = LongVideoIntentPlan.Parse("""
            分析如下：
            ```json
            {"summary":"两段","identity":{"image":1,"hair":"短发"},
             "images":[{"image":2,"role":"complete_look","look":"A","position":"full_body"},{"image":3,"role":"product_front","look":"a"},{"image":4,"role":"unused"}],
             "subjects":[{"label":"小狗","images":[5],"segments":[2,2]}],
             "segments":[{"start":20,"end":40,"look":"a"},{"start":0,"end":20,"look":"A","generateSeconds":8},{"start":5,"end":5}]}
            ```
            """);

        Assert.Equal(40, plan.DurationSeconds);
        Assert.Equal(1, plan.IdentityImageNumber);
        Assert.Contains("短发", plan.IdentityJson);
        // Segments come in time order, numbered from 1; an empty range is dropped and a call makes at most 15 s.
        Assert.Equal([(1, 0d, 8d), (2, 20d, 15d)], plan.Segments.Select(segment => (segment.Index, segment.Start, segment.GenerateSeconds)));
        // Looks are matched without regard to case.
        Assert.Equal([2], plan.LookImages["a"]);
        Assert.Equal([3], plan.LookProductImages["A"]);
        Assert.Equal("full_body", plan.ImagePositions[2]);
        Assert.Equal("unused", plan.ImageRoles[4]);
        var subject = Assert.Single(plan.Subjects);
        Assert.Equal((1, "小狗"), (subject.Slot, subject.Label));
        Assert.Equal([2], subject.SegmentIndexes);
        Assert.Throws<InvalidOperationException>(() => LongVideoIntentPlan.Parse("""{"segments":[]}"""));
    }
}
