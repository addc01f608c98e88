using AIVideoStudio.App.Platform;

namespace AIVideoStudio.Tests.Ootd;

public class OotdMusicPlannerTests
{
    [Fact]
    public void PlanCutsSnapsToHalfBeatsAndLeavesTheClosingShot()
    {
        var cuts = OotdMusicPlanner.PlanCuts(bpm: 120, seconds: 10, shotCount: 4);

        Assert.Equal(new[] { 3.0, 5.75, 8.5 }, cuts);
    }
}
