namespace AIVideoStudio.Core.Services;

/// <summary>Copies material picked later into a product's supplemental folder, which is read together with the product folder.</summary>
public static class DetailProductionSupplementalStore
{
    /// <summary>A file already there with the same content is not copied again; a different file of the same name gets a numbered name.</summary>
    public static async Task ImportAsync(IEnumerable<string> paths, string directory, CancellationToken token)
    {
        Directory.CreateDirectory(directory);
        foreach (var source in paths)
        {
            token.ThrowIfCancellationRequested();
            var hash = FileFingerprint.Sha256(source);
            if (Directory.EnumerateFiles(directory).Any(existing => FileFingerprint.Sha256(existing) == hash)) continue;
            var name = Path.GetFileNameWithoutExtension(source);
            var extension = Path.GetExtension(source);
            var target = Path.Combine(directory, name + extension);
            for (var copy = 2; File.Exists(target); copy++) target = Path.Combine(directory, $"{name}-{copy}{extension}");
            await using var input = File.OpenRead(source);
            await using var output = new FileStream(target, FileMode.CreateNew);
            await input.CopyToAsync(output, token);
        }
    }
}
