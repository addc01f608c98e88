namespace AIVideoStudio.Core.Services;

/// <summary>
/// Where a blank-garment import stands. The folder import (its shared session) goes Idle, Scanned,
/// Analyzing, Ready, Importing, Complete, ending in Failed or Cancelled when a run fails or is
/// stopped. An import started from a scanned plan goes Idle, ReviewingPrint, Uploading, Completed,
/// ending in PrintFailed or Stopped.
/// </summary>
public enum BlankImportPhase
{
    Idle,
    Scanned,
    Analyzing,
    Ready,
    Importing,
    Complete,
    Failed,
    Cancelled,
    ReviewingPrint,
    Uploading,
    Completed,
    PrintFailed,
    Stopped,
}
