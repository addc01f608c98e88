namespace AIVideoStudio.Core.Models;

/// <summary>Whether a reference video's timestamps are rewritten while it is prepared.</summary>
public enum VideoTimestampRepairMode
{
    None = 0,
    Off = None,
    /// <summary>Timestamps are regenerated, which mends clips whose audio and video drift or start below zero.</summary>
    Auto = 1,
    AutomaticRepair = Auto,
}
