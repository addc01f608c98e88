/*
 * Drives a blank-garment import session: scanning a folder, ticking what can be analysed, running
 * analysis through the session into print review, and ending a failed or stopped run in the
 * session's own phases. The session keeps the plan, phase, progress, error and running state,
 * while StartAsync runs the supplied work between a running phase and an end phase.
 */
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Catalog;

public sealed class BlankImportTests : CatalogTestSite
{
    [Fact]
    public async Task AFolderImportSessionGoesFromScanThroughAnalysisToReview()
    {
        // Two views of style T1 and one of T2, each in a folder named after its style.
        File("T1/T1_正面.png");
        File("T1/T1_背面.png");
        File("T2/T2_正面.png");
        // The print center's import (ImportBlankBatchAsync and its review) scans, ticks what can be analysed and
        // hands the plan to a session of its own.
        var plan = SupplierImportPlan.ScanLight(Folder, null, CancellationToken.None);
        foreach (var style in plan.Styles)
        {
            // Only analysable images are ticked, and a style is ticked if any of its images is.
            foreach (var image in style.Images) image.Selected = SupplierImportPolicy.IsAnalyzable(image);
            style.Selected = style.Images.Any(image => image.Selected);
        }
        var session = new BlankImportSession(plan);
        // T2 is unticked after the session was built, yet the selection below, read through
        // session.Plan, leaves it out: the session holds this same plan object.
        plan.Styles.Single(s => s.StyleNo == "T2").Selected = false;
        var selected = (session.Plan?.Styles ?? []).Where(style => style.Selected && style.Images.Any(image => image.Selected)).ToArray();
        session.SetSelection(selected);
        var updates = new List<BlankImportProgress>();
        // The work runs while the phase is Analyzing, and once it finishes the phase moves to
        // ReviewingPrint.
        await session.StartAsync(BlankImportPhase.Analyzing, BlankImportPhase.ReviewingPrint, async ct =>
        {
            for (var index = 0; index < selected.Length; index++)
                await SupplierImportRunner.AnalyzeWithProgressAsync(Client, selected[index], p =>
                {
                    // Each update pairs the style's 1-based position among the selected styles
                    // with the file-level progress reported inside that style.
                    var update = new BlankImportProgress(selected[index].StyleNo, index + 1, selected.Length, p.Current, p.Total, p.CurrentFile, p.Message);
                    updates.Add(update);
                    session.Update(update);
                }, () => { }, ct, index + 1, selected.Length, false);
        });

        Assert.Equal((BlankImportPhase.ReviewingPrint, "T1"), (session.Phase, Assert.Single(session.SelectedStyles).StyleNo));
        // The session's Progress is the last update it was given.
        Assert.Equal(updates.Last(), session.Progress);
        // T1's front and back share one colour, so they form a single variant with both sides
        // filled.
        var variant = Assert.Single(BlankImportWorkflow.ColorVariants(selected[0]));
        Assert.Equal(("T1_正面.png", "T1_背面.png"), (variant.Front.FileName, variant.Back?.FileName));
    }

    [Fact]
    public async Task ASessionFromAPlanEndsAFailedOrStoppedUploadInItsOwnPhases()
    {
        var session = new BlankImportSession(new SupplierImportPlan());
        // A throwing job is rethrown to the caller. The session records PrintFailed, the exception
        // message, and Uploading as the phase that was running.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            session.StartAsync(BlankImportPhase.Uploading, BlankImportPhase.Completed, _ => throw new InvalidOperationException("上传失败")));
        Assert.Equal((BlankImportPhase.PrintFailed, "上传失败", BlankImportPhase.Uploading), (session.Phase, session.Error, session.LastRunPhase));

        // The job waits forever until its token is cancelled. Stop cancels it, the await throws
        // OperationCanceledException, and the session is left Stopped and no longer running.
        var run = session.StartAsync(BlankImportPhase.Uploading, BlankImportPhase.Completed, ct => Task.Delay(Timeout.Infinite, ct));
        Assert.True(session.Running);
        session.Stop();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => run);
        Assert.Equal((BlankImportPhase.Stopped, false), (session.Phase, session.Running));

        var backOnly = new SupplierImportStyle { StyleNo = "T9", Images = [new SupplierImportImage { Path = "b.png", View = "BACK", Color = "白色" }] };
        // A style with only a back view has no front to anchor a variant, so ColorVariants throws.
        Assert.Throws<InvalidOperationException>(() => BlankImportWorkflow.ColorVariants(backOnly));
    }
}
