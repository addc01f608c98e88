/*
 * Adds a pose image to PhotoWhiteModelStore and checks that PhotoFixedActionCatalog resolves its
 * id to the stored name and path, and stops resolving it after deletion. Each test instance has
 * its own temporary folder, removed on Dispose.
 */
using AIVideoStudio.Core.Services;
using SkiaSharp;

namespace AIVideoStudio.Tests.Photo;

public sealed class PhotoFixedActionCatalogTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-action-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void AFixedActionResolvesToItsWhiteModelUntilItIsDeleted()
    {
        // The store chooses the target path, and its directory is created before the copy.
        var image = PhotoWhiteModelStore.NewImagePath();
        Directory.CreateDirectory(Path.GetDirectoryName(image)!);
        File.Copy(Pictures.Png(_folder, "pose.png", SKColors.Gray), image);
        var entry = PhotoWhiteModelStore.Add("抬手", image, "我的", "我的");

        Assert.True(PhotoFixedActionCatalog.TryResolve(entry.Id, out var name, out var path));
        Assert.Equal(("抬手", image), (name, path));
        PhotoWhiteModelStore.Delete(entry.Id);
        Assert.False(PhotoFixedActionCatalog.TryResolve(entry.Id, out _, out _));
    }
}
