using AIVideoStudio.Core.Batch;

namespace AIVideoStudio.Tests.Batch;

public class PhotoBatchTests
{
    [Fact]
    public void ABatchFolderGivesOneUnitPerSubfolderOrPerImage()
    {
        var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "aivideo-batch-tests", Guid.NewGuid().ToString("N"))).FullName;
        foreach (var file in new[] { "黑色阔腿裤/2.png", "黑色阔腿裤/1.JPG", "黑色阔腿裤/notes.txt", "米白针织套装/front.webp", "空/readme.txt", "flat.png" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, file))!);
            File.WriteAllBytes(Path.Combine(root, file), [1]);
        }

        var units = PhotoBatchDirectory.Scan(root);
        Assert.Equal(["米白针织套装", "黑色阔腿裤"], units.Select(unit => unit.Name).Order(StringComparer.Ordinal));
        Assert.Equal(["1.JPG", "2.png"], units.Single(unit => unit.Name == "黑色阔腿裤").Paths.Select(Path.GetFileName));

        var flat = PhotoBatchDirectory.Scan(root, flat: true);
        Assert.Equal("flat", flat.Single().Name);
    }

    [Fact]
    public async Task AFailedUnitIsCountedAndTheOthersStillQueue()
    {
        var failedAt = new List<int>();
        var progress = new List<(int Done, int Total)>();

        var result = await PhotoBatchPreparationLoop.RunAsync(["a", "b", "c"],
            (index, item) => item == "b" ? Task.FromException(new InvalidOperationException("素材缺失")) : Task.CompletedTask,
            (done, total) => { lock (progress) progress.Add((done, total)); }, null,
            (index, error) => { lock (failedAt) failedAt.Add(index); }, null, default, 2);

        Assert.Equal(new PhotoBatchPreparationLoop.Result(2, 1), result);
        Assert.Equal([1], failedAt);
        Assert.Equal(3, progress.Max(entry => entry.Done));
    }
}
