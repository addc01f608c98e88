namespace AIVideoStudio.Core.Services;

// Outfit boards (搭配板): the user's own and the public ones.
public partial class CloudStyleLibraryClient
{
    public Task<List<StyleLibraryBoard>> BoardsAsync(CancellationToken cancellationToken) =>
        SendAsync<List<StyleLibraryBoard>>(HttpMethod.Get, "boards", null, cancellationToken);

    public Task<List<StyleLibraryBoard>> PublicBoardsAsync(CancellationToken cancellationToken) =>
        SendAsync<List<StyleLibraryBoard>>(HttpMethod.Get, "public/boards", null, cancellationToken);

    /// <summary>Saves the composed board image at <paramref name="imagePath"/> with its items.</summary>
    public Task<StyleLibraryBoard> CreateBoardAsync(string imagePath, string name, IReadOnlyList<StyleLibraryBoardItem> items,
        CancellationToken cancellationToken) =>
        UploadAsync<StyleLibraryBoard>(HttpMethod.Post, "boards", new { name, items }, [("image", imagePath)], cancellationToken);

    public Task<StyleLibraryBoard> RenameBoardAsync(string boardId, string name, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryBoard>(HttpMethod.Patch, "boards/" + Id(boardId), new { name }, cancellationToken);

    /// <summary>Deletes the board for good; returns it as it was.</summary>
    public Task<StyleLibraryBoard> DeleteBoardAsync(string boardId, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryBoard>(HttpMethod.Delete, "boards/" + Id(boardId), null, cancellationToken);

    /// <summary>Shows the board to every account (<paramref name="isPublic"/>) or only to its owner.</summary>
    public Task<StyleLibraryBoard> SetBoardPublicAsync(string boardId, bool isPublic, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryBoard>(HttpMethod.Put, $"boards/{Id(boardId)}/public", new { @public = isPublic }, cancellationToken);

    /// <summary>The board image; <paramref name="selfie"/> asks for its small card version.</summary>
    public Task<string> BoardPhotoAsync(StyleLibraryBoard board, bool selfie, CancellationToken cancellationToken) =>
        DownloadAsync($"boards/{Id(board.BoardId)}/image{Query(selfie)}",
            CacheName("boards", board.Sha256, board.BoardId, selfie, null), cancellationToken);

    /// <summary>Counts a view of someone else's public board.</summary>
    public Task RecordAccessAsync(string boardId, CancellationToken cancellationToken = default) =>
        SendAsync(HttpMethod.Post, $"boards/{Id(boardId)}/access", null, cancellationToken);

    /// <summary>Freezes the board's images as a reusable reference of the same outfit.</summary>
    public Task<StyleLibraryBoard> ConfirmAsync(string boardId, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryBoard>(HttpMethod.Post, $"boards/{Id(boardId)}/confirm", null, cancellationToken);
}
