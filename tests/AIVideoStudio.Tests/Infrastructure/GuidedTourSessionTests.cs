/*
 * Checks GuidedTourSession stepping through the style tour against observed requirement sets, and
 * checks that GuidedTourProgressStore keeps progress apart for each signed-in identity.
 */
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Infrastructure;

public class GuidedTourSessionTests
{
    [Fact]
    public void AStepMovesOnOnlyOnceItsRequirementIsObservedAndSatisfiedStepsAreSkipped()
    {
        var progress = new GuidedTourProgress();
        var session = new GuidedTourSession(GuidedTours.Find("style")!, progress);

        // Advance with nothing observed stays on the first step, materials, and returns false.
        Assert.False(session.Advance(new HashSet<string>()));
        Assert.Equal("materials", session.CurrentStep!.Id);

        // Requirement keys carry the tour id as a prefix; satisfying two of them skips their steps
        // and lands on styles.
        session.SkipSatisfied(new HashSet<string> { "style.materials", "style.identity" });
        Assert.Equal("styles", session.CurrentStep!.Id);

        session.SkipSatisfied(new HashSet<string> { "style.selected" });
        // With style.selected satisfied, two plain Advance calls finish the tour: progress is
        // completed and no step is current.
        Assert.True(session.Advance(new HashSet<string>()));
        Assert.True(session.Advance(new HashSet<string>()));
        Assert.True(progress.Completed);
        Assert.Null(session.CurrentStep);
    }

    [Fact]
    public void ProgressIsStoredPerSignedInIdentity()
    {
        var path = Path.Combine(Path.GetTempPath(), "aivideo-tours-" + Guid.NewGuid().ToString("N") + ".json");
        var store = new GuidedTourProgressStore(path);
        var main = new AppSettings { CloudAccountToken = "t", CloudMainAccountId = 7 };
        // Both settings share main account 7, but sub adds a subaccount, so ForSettings gives them
        // different scopes.
        var sub = new AppSettings { CloudAccountToken = "t", CloudMainAccountId = 7, CloudSubaccountToken = "s", CloudSubaccountId = 3 };

        store.Save(GuidedTourScope.ForSettings(main), new GuidedTourDocument { InvitationDismissed = true });

        Assert.True(store.Load(GuidedTourScope.ForSettings(main)).InvitationDismissed);
        // Saving under the main scope leaves the subaccount's document at its default, with the
        // invitation not dismissed.
        Assert.False(store.Load(GuidedTourScope.ForSettings(sub)).InvitationDismissed);
        File.Delete(path);
    }
}
