using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    // What applying a board's style to a product group (GarmentLibraryPage.GroupStyleSessions.cs) captures when it
    // starts: the source product and board, and the sign-in it must keep running under.
    private sealed partial class GroupStyleApplyScope
    {
        public GarmentLibraryPage page = null!;
        public CloudGarmentClient client = null!;
        public string source = null!;
        public string? board;
        public string originalScope = null!;
        public CancellationToken originalToken;
        public GroupStyleActionGuard identity = null!;
        public GroupStyleBatchJournal journal = null!;

        /// <summary>The page's sign-in must be unchanged and still the one this run started under.</summary>
        public void CheckIdentity()
        {
            page.CheckIdentity();
            identity.Check(page._scope);
        }
    }
}
