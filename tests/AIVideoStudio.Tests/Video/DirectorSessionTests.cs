using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Video;

public sealed class DirectorSessionTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-director-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// A full-look plan is journaled before it is sent, marked submitted, updated with the cloud's
    /// operation, and after a restart read back and used to open the planned session; one whose
    /// answer was lost is found again by its key.
    /// </summary>
    [Fact]
    public async Task DraftIsSavedBeforeSubmittingAndRestoredToOpenThePlan()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        using var http = new HttpClient();
        var client = new CloudGarmentClient(http, standIn.BaseUrl, await Account.AccountTests.RegisterWithBalanceAsync(standIn, "director@example.com", 20));
        var garment = (await client.CreateAsync("针织开衫", Guid.NewGuid().ToString(), "UPPER", CancellationToken.None)).GetProperty("garment_id").GetString()!;
        // The journal sits under folders that do not exist yet, and Read on it returns an empty
        // list before any write.
        var path = Path.Combine(_folder, "garment-cache", "scope", "director-sessions.json");
        var draft = new DirectorSessionDraft(garment, "style-1", Guid.NewGuid().ToString(), 2, ["photo-1"], "FEMALE",
            new CloudGarmentClient.BoardModelReference("model-1", "abc") { Mode = "persistent" }, ["item-1"],
            DateTimeOffset.UtcNow.ToUnixTimeSeconds(), null, null, null, 2, false);
        var journal = new DirectorSessionJournal(path);
        Assert.Empty(journal.Read());

        // The flag is written before the request goes out, so a crash during the call still leaves
        // a record that this key may already have reached the cloud.
        draft = draft with { RequestSubmitted = true };
        journal.Write([draft]);
        var created = await client.CreateDirectorSessionAsync(draft.Garment, draft.Style, draft.Key, draft.Count, draft.Sources, draft.Gender,
            draft.ModelReference, draft.SavedItemIds, CancellationToken.None);
        // Keeps the draft without Operation or State, as it would be if the create answer never
        // arrived.
        var lost = draft;
        draft = draft with { Operation = created.GetProperty("operation_id").GetString(), State = created.GetProperty("state").GetString() };
        journal.Write([draft]);

        var restored = Assert.Single(new DirectorSessionJournal(path).Read());
        Assert.Equal((draft.Key, draft.Operation, true, "persistent", "abc"),
            (restored.Key, restored.Operation, restored.RequestSubmitted, restored.ModelReference!.Mode, restored.ModelReference.PhotoSha256));
        Assert.Equal(["item-1"], restored.SavedItemIds);
        // Only the restored record is used here, so the operation id must have round-tripped
        // through the file.
        var session = await client.GetDirectorSessionAsync(restored.Garment, restored.Operation!, CancellationToken.None);
        Assert.Equal("PLANNED", session.GetProperty("state").GetString());
        Assert.Equal(2, session.GetProperty("looks").GetArrayLength());
        var found = await client.FindOperationAsync(lost.Garment, lost.Key, CancellationToken.None);
        Assert.Equal(draft.Operation, found?.GetProperty("operation_id").GetString());
    }
}
