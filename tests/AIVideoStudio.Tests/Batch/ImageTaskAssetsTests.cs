/*
 * Checks that importing a batch unit's photos into a job copies each existing file once into the
 * job's inputs folder, numbered by the order they are kept in. Files that don't exist are left
 * out, and an import in which none of the photos exist throws.
 */
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Batch;

public class ImageTaskAssetsTests
{
    [Fact]
    public void ABatchUnitsPhotosAreCopiedIntoTheJobAndMissingOnesLeftOut()
    {
        var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "aivideo-image-assets", Guid.NewGuid().ToString("N"))).FullName;
        // Writes a one-byte file under the test root and returns its path.
        string File(string name) { var path = Path.Combine(root, name); System.IO.File.WriteAllBytes(path, [1]); return path; }
        var front = File("front.png");
        var back = File("back.jpg");
        var reference = File("ref.webp");
        var record = new JobRecord { WorkDirectory = Path.Combine(root, "job") };

        // The photo list holds a missing file and front twice. Front becomes 01.png as the main
        // image, back becomes 02.jpg as the only extra, and the style reference becomes 03.webp;
        // each keeps its own extension. That makes three inputs, so the missing file and the
        // duplicate are both dropped.
        ImageTaskAssets.Import(record, [front, Path.Combine(root, "gone.png"), back, front], [reference], [], null, null, 4, null, "4K", null);

        Assert.Equal(Path.Combine(record.WorkDirectory, "inputs", "01.png"), record.ImagePath);
        Assert.Equal([Path.Combine(record.WorkDirectory, "inputs", "02.jpg")], record.ExtraImagePaths);
        Assert.Equal(Path.Combine(record.WorkDirectory, "inputs", "03.webp"), record.StyleToneTargetPath);
        Assert.Equal(3, record.Inputs.Count);
        Assert.True(record.Inputs.All(input => System.IO.File.Exists(input.LocalPath)));
        Assert.Equal((4, "4K"), (record.ImageGenerationCount, record.ImageResolution));
        // When every photo is missing, the import throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => ImageTaskAssets.Import(new JobRecord { WorkDirectory = record.WorkDirectory },
            [Path.Combine(root, "gone.png")], [], [], null, null, 1, null, null, null));
    }
}
