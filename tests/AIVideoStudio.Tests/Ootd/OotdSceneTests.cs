/*
 * Checks that one look of an outfit recipe becomes a scene image file on disk. It uses the shared
 * OotdSite fixture, whose StandIn must be running, and pictures drawn with SkiaSharp into a
 * per-test temporary folder.
 */
using System.Text.Json.Nodes;
using AIVideoStudio.App.Platform;
using SkiaSharp;

namespace AIVideoStudio.Tests.Ootd;

/// <summary>
/// xUnit does not run tests of one collection in parallel, so this class never overlaps the other
/// "DataFolder" classes.
/// </summary>
[Collection("DataFolder")]
public sealed class OotdSceneTests(OotdSite site) : IClassFixture<OotdSite>, IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-ootd-scene-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private string Picture(string name)
    {
        var path = Path.Combine(_folder, name);
        // A plain 300×400 beige PNG is enough to serve as either the identity or the product
        // picture.
        using var bitmap = new SKBitmap(300, 400);
        bitmap.Erase(SKColors.Beige);
        using (var file = File.Create(path)) bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
        return path;
    }

    [Fact]
    public async Task ALooksSceneImageIsMadeOnTheImageLineAsItsLookFile()
    {
        Assert.NotNull(site.StandIn);
        var recipe = new JsonObject { ["looks"] = new JsonArray(new JsonObject { ["persona"] = "P02 通勤女生" }) };

        var result = await OotdSceneGenerator.GenerateLookAsync(recipe, 1, Picture("identity.png"), [Picture("sku.png")],
            Path.Combine(_folder, "scenes"), _ => { }, CancellationToken.None);

        // The result must carry the requested index 1 and the persona of the recipe's single look.
        Assert.Equal((1, "P02 通勤女生"), (result.LookIndex, result.Persona));
        Assert.True(File.Exists(result.Path));
    }
}
