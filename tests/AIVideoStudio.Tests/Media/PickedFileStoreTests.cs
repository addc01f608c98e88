/*
 * Tests PickedFileStore.TryImportStream, which copies a picked stream under the root with a
 * lower-case extension. An extension outside the accepted types and an empty stream are both
 * refused with false and a message.
 */
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Media;

public sealed class PickedFileStoreTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("picked-").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public void CopiesAPickedImageAndRefusesATypeThePickersDoNotOffer()
    {
        byte[] bytes = [0x89, 0x50, 0x4E, 0x47, 1, 2, 3];

        // The extension is passed upper-case but the copy ends in .png, and its bytes match the
        // stream.
        Assert.True(PickedFileStore.TryImportStream(_root, new MemoryStream(bytes), ".PNG", out var copy, out _));
        Assert.StartsWith(_root, copy);
        Assert.Equal(".png", Path.GetExtension(copy));
        Assert.Equal(bytes, File.ReadAllBytes(copy));

        Assert.False(PickedFileStore.TryImportStream(_root, new MemoryStream(bytes), ".exe", out var refused, out var failure));
        Assert.Null(refused);
        // The failure message names the refused extension.
        Assert.Contains(".exe", failure);
    }

    [Fact]
    public void AnEmptyStreamIsRefusedAndLeavesNoFile()
    {
        Assert.False(PickedFileStore.TryImportStream(_root, new MemoryStream(), ".jpg", out _, out var failure));
        Assert.NotEmpty(failure);
        // Searching subfolders too shows that no partial file was left anywhere under the root.
        Assert.Empty(Directory.EnumerateFiles(_root, "*", SearchOption.AllDirectories));
    }
}
