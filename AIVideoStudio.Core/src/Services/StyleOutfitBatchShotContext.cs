using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>One unit of a multi-unit photo batch: its place, the batch's framing plan and this unit's, and the batch's shot ledger.</summary>
public sealed class StyleOutfitBatchShotContext
{
    public int UnitIndex { get; init; }
    public int UnitCount { get; init; }
    public IReadOnlyList<PhotoFraming> BaseFramingPlan { get; init; } = [];
    public IReadOnlyList<PhotoFraming> FramingPlan { get; init; } = [];
    public StyleOutfitBatchShotLedger? Ledger { get; init; }
}
