/*
 * Tests client-side shoot specs without a server. It checks how input groups are built when the
 * style reference is hidden or shown, and how target paths are restored from a saved spec. It also
 * checks how an aspect ratio is chosen from the job, the shot or a picture. The last test covers
 * ordered concurrent loading of materials, where a missing file fails the whole set. Picture
 * writes white PNGs of a given size into a temp folder that Dispose removes.
 */
using AIVideoStudio.Core.Services;
using SkiaSharp;

namespace AIVideoStudio.Tests.Shoot;

public sealed class ClientShootSpecTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-shoot-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void HiddenStyleShowsOnlyItsPublicPreviewAmongTheInputs()
    {
        // "work/style-masked.jpg" is in the references but is not given as a target, style or
        // model, so when the style is shown it falls into the trailing "其他参考" group.
        string[] references = ["target.jpg", "style.jpg", "work/style-masked.jpg", "model.jpg"];
        // The local function changes only the hide flag, so the two results differ by that flag
        // alone.
        List<ClientShootInputGroup> Groups(bool hide) => ClientShootJobSpec.BuildInputGroupsFromReferences(
            references, ["target.jpg", "unused-target.jpg"], ["style.jpg"], "model.jpg", null, "风格参考", "preview.jpg",
            hide, null, null, null, null, null, null);

        var hidden = Groups(true);
        Assert.Equal(["商品图", "风格参考", "模特"], hidden.Select(group => group.Label));
        Assert.Equal(["preview.jpg"], hidden[1].Paths);
        // Matching on "style" covers both style.jpg and its masked work copy, so hiding the style
        // drops both and leaves only the public preview.
        Assert.DoesNotContain(hidden.SelectMany(group => group.Paths), path => path.Contains("style"));

        var shown = Groups(false);
        // "unused-target.jpg" is a target missing from the references, so the product group keeps
        // only target.jpg.
        Assert.Equal(["target.jpg"], shown[0].Paths);
        Assert.Equal(["style.jpg"], shown[1].Paths);
        Assert.Equal(("其他参考", "work/style-masked.jpg"), (shown[^1].Label, shown[^1].Paths.Single()));
    }

    [Fact]
    public void RestoredTargetsComeFromTheRecordElseFromItsProductGroup()
    {
        // This spec has input groups but no TargetPaths, so ResolveTargetPaths falls back to the
        // product group's a.jpg and b.jpg.
        var older = new ClientShootJobSpec
        {
            InputGroups = ClientShootJobSpec.BuildInputGroups(["a.jpg", "b.jpg"], ["style.jpg"], "model.jpg", null, null, "风格参考", null, null),
        };
        Assert.Equal(["a.jpg", "b.jpg"], older.ResolveTargetPaths());
        // Once TargetPaths is set, it wins over the group.
        older.TargetPaths = ["c.jpg"];
        Assert.Equal(["c.jpg"], older.ResolveTargetPaths());
        // An empty spec resolves to an empty list, without throwing.
        Assert.Empty(new ClientShootJobSpec().ResolveTargetPaths());
    }

    [Fact]
    public void AspectFollowsTheJobThenTheShotThenThePicture()
    {
        // The job's "1:1" is used when given. "7:5" is not taken, so the shot's "9:16" is used
        // instead, and with neither value the Default applies.
        Assert.Equal("1:1", ClientShootAspect.ForShot("1:1", "9:16"));
        Assert.Equal("9:16", ClientShootAspect.ForShot("7:5", "9:16"));
        Assert.Equal(ClientShootAspect.Default, ClientShootAspect.ForShot(null, null));
        // A 1200×1650 picture (ratio ≈ 0.73) maps to "3:4", and a 1920×1000 picture (≈ 1.92) maps
        // to "16:9". A file that does not exist gives null instead of an exception.
        Assert.Equal("3:4", ClientShootAspect.FromReference(Picture(1200, 1650), null, "商品图"));
        Assert.Equal("16:9", ClientShootAspect.FromReference(Picture(1920, 1000), null, "背景"));
        Assert.Null(ClientShootAspect.FromReference(Path.Combine(_folder, "missing.jpg"), null, "背景"));
    }

    [Fact]
    public async Task MaterialsComeBackInTheirOrderAndAMissingFileFailsTheSet()
    {
        var files = Enumerable.Range(0, 5).Select(index => Picture(10 + index, 10)).ToArray();
        var progress = new System.Collections.Concurrent.ConcurrentQueue<(int, int)>();
        var paths = await WorkspaceMaterialPreparation.LoadOrderedAsync(files, async (file, token) =>
        {
            // The delay is 50 − 10 × index ms (50, 40, 30, 20, 10), so later files finish first,
            // yet the result must keep the input order.
            await Task.Delay(50 - files.ToList().IndexOf(file) * 10, token);
            return file;
        }, (done, total) => progress.Enqueue((done, total)), CancellationToken.None);

        Assert.Equal(files, paths);
        // The progress callbacks go into a ConcurrentQueue because they can arrive from concurrent
        // loads. The largest tuple must be the final (5, 5).
        Assert.Equal((5, 5), progress.Max());
        // The loader returns a path that was never written, and the whole set then fails with
        // FileNotFoundException.
        await Assert.ThrowsAsync<FileNotFoundException>(() => WorkspaceMaterialPreparation.LoadOrderedAsync(
            files, (_, _) => Task.FromResult(Path.Combine(_folder, "gone.jpg")), null, CancellationToken.None));
    }

    private string Picture(int width, int height)
    {
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(SKColors.White);
        var path = Path.Combine(_folder, $"{Guid.NewGuid():N}.png");
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }
}
