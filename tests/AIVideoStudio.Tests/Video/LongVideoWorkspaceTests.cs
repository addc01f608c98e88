using System.Reflection;
using System.Runtime.CompilerServices;
using AIVideoStudio.App;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Pages;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using SkiaSharp;

namespace AIVideoStudio.Tests.Video;

/// <summary>The long-video workspace's project as the composer page drives it, after an analysis.</summary>
[Collection("DataFolder")]
public sealed class LongVideoWorkspaceTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-long-workspace-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private static readonly LongVideoIntentPlan Plan = LongVideoIntentPlan.Parse(
        """{"images":[{"image":2,"role":"complete_look","look":"A"}],"segments":[{"start":0,"end":6,"look":"A"}]}""");

    /// <summary>
    /// The subject sent with a fresh analysis stays, so the pool image keeps the role of its number; a
    /// clip trimmed in the segment editor is saved with the analysis and comes back, with the subject, on the
    /// segment the stitch plan is filled from, also when the job list holds the segment's finished job.
    /// </summary>
    [Fact]
    public async Task AnalysisKeepsTheSubjectsAndAClipTrimComesBack()
    {
        var directory = Path.Combine(_folder, "20260101-120000");
        LongVideoAnalysisStore.SaveProject(directory, new LongVideoAnalysisProject());
        var project = new LongVideoWorkspaceViewModel();
        project.AddImages([Pictures.Png(_folder, "look.png", SKColors.Gray)]);
        project.AddSubject(LongVideoSubjectItem.FromModel(new JobSubject { Kind = "pet", Label = "小狗", ImagePaths = [Pictures.Png(_folder, "dog.png", SKColors.Brown)] }));

        project.ApplyPlan(Plan, analysisDirectory: directory);
        Assert.Equal("小狗", Assert.Single(project.Subjects).Label);
        Assert.Equal(LongVideoSegmentItem.RoleLabel("complete_look"), project.Images[0].Role);

        var video = await TestMedia.VideoAsync(_folder, 6);
        project.SetGeneratedOutput(1, "job-1", video, "完成");
        (project.Segments[0].EditStartSeconds, project.Segments[0].EditEndSeconds) = (1, 4);
        project.SaveGenerationState();
        AIVideoStudio.App.App.ViewModel = new MainViewModel(new ViewModels.TestUi(), NullAssetPicker.Instance, false);
        AIVideoStudio.App.App.ViewModel.Jobs.Add(new JobItemViewModel(new JobRecord
        {
            Id = "job-1", Status = JobStatus.Succeeded, OutputVideoPath = video, LongVideoAnalysisDirectory = directory
        }, false));
        try
        {
            var reopened = new LongVideoWorkspaceViewModel();
            reopened.ApplyPlan(Plan, analysisDirectory: directory);
            Assert.Equal(("完成", 1d, 4d), (reopened.Segments[0].Status, reopened.Segments[0].EditStartSeconds, reopened.Segments[0].EditEndSeconds));
            Assert.Equal("小狗", Assert.Single(reopened.Subjects).Label);
        }
        finally { AIVideoStudio.App.App.ViewModel = null; }
    }

    /// <summary>
    /// The segments are priced by the cloud's video quote (the composer's RefreshLongVideoPriceAsync), and the
    /// generate button shows it.
    /// </summary>
    [Fact]
    public async Task TheGenerateButtonShowsTheQuotedPrice()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var settings = Services.CloneCurrentSettings();
        settings.CloudBaseUrl = standIn.BaseUrl;
        Services.SaveSettings(settings);
        const BindingFlags Own = BindingFlags.NonPublic | BindingFlags.Instance;
        var workspace = RuntimeHelpers.GetUninitializedObject(typeof(LongVideoWorkspace));
        var project = new LongVideoWorkspaceViewModel();
        typeof(LongVideoWorkspace).GetField("<Project>k__BackingField", Own)!.SetValue(workspace, project);
        var composer = RuntimeHelpers.GetUninitializedObject(typeof(ComposerPage));
        typeof(ComposerPage).GetField("LongVideoWorkspaceControl", Own)!.SetValue(composer, workspace);
        project.ApplyPlan(Plan, analysisDirectory: Path.Combine(_folder, "analysis"));
        Assert.Equal("开始生成", project.GenerateButtonText);

        await (Task)typeof(ComposerPage).GetMethod("RefreshLongVideoPriceAsync", Own)!.Invoke(composer, null)!;
        Assert.Equal("开始生成 · ¥1.80", project.GenerateButtonText);
    }

    /// <summary>
    /// 编辑分段's 合并同 look 相邻段 (RangeDialogState.OnMergeClick) folds the neighbours of one look into one
    /// segment of the project, and its save (OnPrimaryButtonClick) refuses a segment over 15 s.
    /// </summary>
    [Fact]
    public void TheSegmentEditorMergesOneLooksNeighboursAndRefusesASegmentOver15Seconds()
    {
        var project = new LongVideoWorkspaceViewModel();
        project.AddImages([Pictures.Png(_folder, "look.png", SKColors.Gray)]);
        project.ApplyPlan(LongVideoIntentPlan.Parse(
            """{"images":[{"image":1,"role":"complete_look","look":"A"}],"segments":[{"start":0,"end":4,"look":"A"},{"start":4,"end":9,"look":"A"},{"start":9,"end":14,"look":"B"}]}"""),
            analysisDirectory: Path.Combine(_folder, "segments"));

        Assert.True(project.MergeSameLookSegments(out _));
        Assert.Equal([(1, 0d, 9d), (2, 9d, 14d)], project.Segments.Select(segment => (segment.Index, segment.Start, segment.End)));
        Assert.False(project.SetSegmentRanges([(0, 9), (9, 25)], out var error));
        Assert.Contains("单段最长 15 秒", error);
        Assert.Equal(14d, project.Segments[1].End);
    }

    /// <summary>
    /// 合并同 look 相邻段 refused for a later look's run (over 15 s) leaves the earlier look's run as it was,
    /// so the dialog still shows the segments as they were and no two ranges overlap.
    /// </summary>
    [Fact]
    public void ARefusedMergeLeavesTheSegmentsAsTheyWere()
    {
        var project = new LongVideoWorkspaceViewModel();
        project.AddImages([Pictures.Png(_folder, "look.png", SKColors.Gray)]);
        project.ApplyPlan(LongVideoIntentPlan.Parse(
            """{"images":[{"image":1,"role":"complete_look","look":"A"}],"segments":[{"start":0,"end":4,"look":"A"},{"start":4,"end":9,"look":"A"},{"start":9,"end":17,"look":"B"},{"start":17,"end":25,"look":"B"}]}"""),
            analysisDirectory: Path.Combine(_folder, "refused"));

        Assert.False(project.MergeSameLookSegments(out var error));
        Assert.Contains("超过单段", error);
        Assert.Equal([(1, 0d, 4d, "A"), (2, 4d, 9d, "A"), (3, 9d, 17d, "B"), (4, 17d, 25d, "B")],
            project.Segments.Select(segment => (segment.Index, segment.Start, segment.End, segment.Look)));
    }
}
