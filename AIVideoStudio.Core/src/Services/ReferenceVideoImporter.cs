using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>Brings a picked reference video into an accepted form, keeping the original untouched.</summary>
public static class ReferenceVideoImporter
{
    /// <summary>The file to use: the picked one when its form is accepted, else a normalized copy.</summary>
    public static async Task<string> NormalizeAsync(string path, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var prepared = await ReferenceVideoPreparation.PrepareAsync(path, Path.Combine(AppPaths.TempDir, "reference-import"),
            0, VideoTimestampRepairMode.None, null);
        return prepared.Path;
    }
}
