namespace AIVideoStudio.Core.Services;

/// <summary>The photo finish (后期) pass applied to generated photos, charged per photo while enabled.</summary>
public sealed class PhotoFinishSettings
{
    public bool Enabled { get; set; }

    /// <summary>A copy for a job, so later changes to the settings do not alter queued jobs.</summary>
    public PhotoFinishSettings Snapshot() => new() { Enabled = Enabled };
}
