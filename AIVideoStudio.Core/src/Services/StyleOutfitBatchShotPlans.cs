using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>Framing plans of the units of a multi-unit photo batch.</summary>
public static class StyleOutfitBatchShotPlans
{
    /// <summary>
    /// The unit's plan: the batch plan read from the unit's own place onwards, wrapping around, for
    /// <paramref name="shotCount"/> shots, so neighbouring units open on different framings. For
    /// example [FullBody, HalfBody, CloseUp] gives unit 1 [HalfBody, CloseUp, FullBody].
    /// </summary>
    public static IReadOnlyList<PhotoFraming> ForUnit(IReadOnlyList<PhotoFraming> baseFramingPlan, int unitIndex, int shotCount)
    {
        if (baseFramingPlan.Count == 0) return Enumerable.Repeat(PhotoFraming.Auto, shotCount).ToArray();
        return Enumerable.Range(0, shotCount)
            .Select(shot => baseFramingPlan[(int)((uint)(unitIndex + shot) % (uint)baseFramingPlan.Count)]).ToArray();
    }
}
