/*
 * Checks ReferenceBackgroundFaceCache.ClassifyWithFaces. It returns the backgrounds in which the
 * detector finds a face and keeps its results in a cache folder. Its out value reports how many
 * images it had to run the detector on again.
 */
using AIVideoStudio.Core.Services;
using SkiaSharp;

namespace AIVideoStudio.Tests.Photo;

public sealed class ReferenceBackgroundFaceCacheTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-bgface-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void BackgroundsWithPeopleAreFoundAndEachImageIsDetectedAgainOnlyOnceChanged()
    {
        var crowd = Pictures.Png(_folder, "crowd.png", SKColors.Peru);
        var empty = Pictures.Png(_folder, "empty.png", SKColors.SkyBlue);
        var cache = Path.Combine(_folder, "cache");
        var asked = new List<string>();
        IReadOnlyList<FaceBox> Detect(string path)
        {
            asked.Add(path);
            return path == crowd ? [new FaceBox(1, 1, 9, 9)] : [];
        }

        Assert.Equal([crowd], ReferenceBackgroundFaceCache.ClassifyWithFaces(Detect, cache, [crowd, empty], out var first));
        Assert.Equal([crowd], ReferenceBackgroundFaceCache.ClassifyWithFaces(Detect, cache, [crowd, empty], out var second));
        // Moving the last-write time forward marks only the empty picture as changed, so the third
        // pass runs the detector on that picture alone.
        File.SetLastWriteTimeUtc(empty, DateTime.UtcNow.AddMinutes(1));
        ReferenceBackgroundFaceCache.ClassifyWithFaces(Detect, cache, [crowd, empty], out var third);

        // The counts match the detector calls recorded in asked: both pictures at first, none
        // while nothing changed, one after the touch.
        Assert.Equal((2, 0, 1), (first, second, third));
        Assert.Equal([crowd, empty, empty], asked);
    }
}
