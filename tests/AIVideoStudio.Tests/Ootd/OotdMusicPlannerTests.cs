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

    [Fact]
    public void APushedCutKeepsTheMinimumShotLength()
    {
        // 3.0 + 0.8 s lands between half-beats; the cut goes to the next one, not back to 3.75.
        Assert.Equal(new[] { 3.0, 4.0 }, OotdMusicPlanner.PlanCuts(bpm: 120, seconds: 5, shotCount: 3));
    }
}
