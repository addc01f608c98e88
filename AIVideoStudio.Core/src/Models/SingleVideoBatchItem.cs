using AIVideoStudio.Core.Batch;

namespace AIVideoStudio.Core.Models;

/// <summary>One video of a batch: a unit's images with one reference video, or none for a self-directed video.</summary>
public sealed record SingleVideoBatchItem(PhotoBatchUnit Unit, int UnitIndex, string? VideoPath, string? VideoId);
