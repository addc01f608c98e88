using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Catalog;

public sealed class BlankImportTests : CatalogTestSite
{
    [Fact]
    public async Task AFolderImportSessionGoesFromScanThroughAnalysisToImport()
    {
        File("T1/T1_正面.png");
        File("T1/T1_背面.png");
        File("T2/T2_正面.png");
        var session = BlankImportSession.Shared;
        session.Clear();

        var plan = await BlankImportWorkflow.SelectFolderAsync(Folder);
        Assert.Equal(BlankImportPhase.Scanned, session.Phase);
        Assert.Same(plan, session.Plan);
        plan.Styles.Single(s => s.StyleNo == "T2").Selected = false;
        var selected = BlankImportWorkflow.SelectedStyles(plan).ToArray();
        session.SetSelection(selected);
        var updates = new List<BlankImportProgress>();
        await session.StartAsync(BlankImportPhase.Analyzing, BlankImportPhase.Ready, async ct =>
        {
            for (var index = 0; index < selected.Length; index++)
                await SupplierImportRunner.AnalyzeWithProgressAsync(Client, selected[index], p =>
                {
                    var update = new BlankImportProgress(selected[index].StyleNo, index + 1, selected.Length, p.Current, p.Total, p.CurrentFile, p.Message);
                    updates.Add(update);
                    session.Update(update);
                }, () => { }, ct, index + 1, selected.Length, false);
        });

        Assert.Equal((BlankImportPhase.Ready, "T1"), (session.Phase, Assert.Single(session.SelectedStyles).StyleNo));
        Assert.Equal(updates.Last(), session.Progress);
        var variant = Assert.Single(BlankImportWorkflow.ColorVariants(selected[0]));
        Assert.Equal(("T1_正面.png", "T1_背面.png"), (variant.Front.FileName, variant.Back?.FileName));

        var message = await session.BeginImportAsync(["Amazon"], _ => Task.FromResult("批量导入完成"));
        Assert.Equal(("批量导入完成", BlankImportPhase.Complete, BlankImportPhase.Importing), (message, session.Phase, session.LastRunPhase));
        session.Clear();
        Assert.Equal(BlankImportPhase.Idle, session.Phase);
        Assert.Null(session.Plan);
    }

    [Fact]
    public async Task ASessionFromAPlanEndsAFailedOrStoppedUploadInItsOwnPhases()
    {
        var session = new BlankImportSession(new SupplierImportPlan());
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            session.StartAsync(BlankImportPhase.Uploading, BlankImportPhase.Completed, _ => throw new InvalidOperationException("上传失败")));
        Assert.Equal((BlankImportPhase.PrintFailed, "上传失败", BlankImportPhase.Uploading), (session.Phase, session.Error, session.LastRunPhase));

        var run = session.StartAsync(BlankImportPhase.Uploading, BlankImportPhase.Completed, ct => Task.Delay(Timeout.Infinite, ct));
        Assert.True(session.Running);
        session.Stop();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => run);
        Assert.Equal((BlankImportPhase.Stopped, false), (session.Phase, session.Running));

        var backOnly = new SupplierImportStyle { StyleNo = "T9", Images = [new SupplierImportImage { Path = "b.png", View = "BACK", Color = "白色" }] };
        Assert.Throws<InvalidOperationException>(() => BlankImportWorkflow.ColorVariants(backOnly));
    }
}
